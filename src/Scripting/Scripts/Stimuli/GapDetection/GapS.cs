namespace Stimuli.GapDetection
{
    // Parameter group that filters the stimulus samples
    [RALNOFEN.Parameters.PropertyGroupTitle("Stimulus Filter", "")]
    public interface IGapStimulusFilter : RALNOFEN.Parameters.IPropertyGroup
    {
        // Given a sample set, applies the filter to the incoming set
        void ApplyFilter(float[] samples);
    }
}
