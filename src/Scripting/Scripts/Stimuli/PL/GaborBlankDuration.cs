namespace Stimuli.PL
{
    // Gabor blank duration
    [RALNOFEN.Parameters.PropertyGroupTitle("Blank Duration", "")]
    public interface IBlankDuration : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the duration
        double GetDuration();
    }
}
