namespace Stimuli.Glide
{
    /// <summary>
    /// Which direction to glide in
    /// </summary>
    public enum GlideDirection
    {
        /// <summary>
        /// Up is 0 and Down is 1, explicitly, so MAX is 2 and can bound a pick of direction.
        /// </summary>
        Up = 0,
        Down = 1,
        MAX // Useful for bounds of the direction. Not an actual value.
    }

    // Parameter group that allows for retrieving the final target frequency
    [RALNOFEN.Parameters.PropertyGroupTitle("Frequency Change", "")]
    public interface IFrequencyChange : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the final frequency
        double GetFinalFrequency(double frequency, bool target, GlideDirection direction);
    }

    // Property group that collects frequency change information
    [RALNOFEN.Parameters.PropertyGroupTitle("Frequency Change (Delta)", "FrequencyChangeDelta")]
    public interface IFrequencyChangeDelta : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// This is per stimulus, so target and non-target can glide by different amounts.
        /// </summary>
        double GetFrequencyChangeDelta(bool target);
    }

    // Property group that collects Frequency Change Factor information
    [RALNOFEN.Parameters.PropertyGroupTitle("Frequency Change Factor", "FrequencyChangeFactor")]
    public interface IFrequencyChangeFactor : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// This is per stimulus, like the delta, so the two stimuli can use different factors.
        /// </summary>
        double GetFrequencyChangeFactor(bool target);
    }

    // Parameter group that obtains the glide direction for one target or the other
    [RALNOFEN.Parameters.PropertyGroupTitle("Glide Direction", "")]
    public interface IGlideDirection : RALNOFEN.Parameters.IPropertyGroup
    {
        GlideDirection GetGlideDirection(bool target);
    }

    // Parameter group that determines how glide samples are generated
    [RALNOFEN.Parameters.PropertyGroupTitle("Glide Function", "")]
    public interface IGlideFunction : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// Returns nothing, so the result lands in the caller's samples array, whose length the
        /// caller chooses.
        /// </summary>
        void PopulateSamples(float[] samples, RALNOFEN.Audio.ComplexCarrierTone tone, double finalFrequency);
    }
}
