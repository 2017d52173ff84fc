namespace Stimuli.MultiBurst
{
    /// <summary>
    /// The type of decoherence pattern to use
    /// </summary>
    public enum DecoherencePattern
    {
        Rectangular = 0, // Rectangular pattern
        Diminishing = 1, // Diminishing pattern
        MAX // Number of options
    }

    // Parameter group that gets the temporal decoherence property
    [RALNOFEN.Parameters.PropertyGroupTitle("Masking Tone Decoherence", "")]
    public interface IMaskerDecoherence : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// These are the same three getters as ITargetProtectiveDecoherence, applied to the masking
        /// tones instead of the targets.
        /// </summary>
        DecoherencePattern GetDecoherencePattern();
        int GetTemporalDecoherence();
        int GetSpectralDecoherence();
    }
}
