namespace Stimuli.PL
{
    // Gabor phase parameter group
    [RALNOFEN.Parameters.PropertyGroupTitle("Gabor Phase", "")]
    [RALNOFEN.Parameters.PropertyGroupInfo("Gabor cycle phase. A phase of 0 π corresponds to a contrast crossing in the center. A phase of 0.5 π corresponds to a white peak in the center. A phase of 1.5 π corresponds to a dark peak in the center.")]
    public interface IGaborPhase : RALNOFEN.Parameters.IPropertyGroup
    {
        // Return the phase
        double GetPhase();
    }
}
