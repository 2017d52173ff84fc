namespace RALNOFEN.Audio
{
    /// <summary>
    /// How the carrier tones of a band are spaced between its lower and upper frequency.
    /// </summary>
    public enum FrequencyDistribution
    {
        // Equal frequency ratios between neighbouring tones (even spacing in octaves)
        Exponential = 0,
        // Equal frequency differences between neighbouring tones (even spacing in Hz)
        Linear
    }
}
