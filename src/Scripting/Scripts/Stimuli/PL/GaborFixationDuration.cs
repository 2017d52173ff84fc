namespace Stimuli.PL
{
    // Gabor fixation duration
    [RALNOFEN.Parameters.PropertyGroupTitle("Fixation Duration", "")]
    public interface IFixationDuration : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the duration
        double GetDuration();
    }
}
