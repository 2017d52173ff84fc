namespace Stimuli.FM
{
    // Where to present in relation to reference tone
    public enum FMOtherEar
    {
        // Other ear gets the same as the reference tone
        Reference = 0,
        // Other ear gets only the reference tone
        Silence = 1,
        // MAX of others
        MAX
    }

    // How to present in a double displacement situation
    public enum FMBothEarsModulation
    {
        // Frequency fluctuation are in-phase
        Diotic = 0,
        // Frequency fluctuations are out-of-phase
        Inverted = 1,
        // MAX of others
        MAX
    }

    /// <summary>
    /// The types of modulation that usually apply in a PureTone Task
    /// </summary>
    public enum FMBehavior { Silence = 0, Reference = 1, Modulated = 2, InverseModulated = 3, MAX = 4 }

    // Frequency modulation range property group
    [RALNOFEN.Parameters.PropertyGroupTitle("Frequency Modulation Range", "FMRange")]
    public interface IFrequencyModulationRange: RALNOFEN.Parameters.IPropertyGroup
    {
        // Gets the frequency range previously set
        double GetFrequencyModulationRange(bool target);
    }

    // Frequency modulation rate property group
    [RALNOFEN.Parameters.PropertyGroupTitle("Frequency Modulation Rate", "FMRate")]
    public interface IFrequencyModulationRate : RALNOFEN.Parameters.IPropertyGroup
    {
        // Gets the frequency rate previously set
        double GetFrequencyModulationRate(bool target);
    }

    // What part of the dual form should the PureTone Task mirror?
    [RALNOFEN.Parameters.PropertyGroupTitle("Modulation Presentation", "")]
    public interface IModulationPresentation : RALNOFEN.Parameters.IPropertyGroup
    {
        // Gives the value previously chosen
        FMBehavior[] GetBehavior();
    }

}
