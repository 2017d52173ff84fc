namespace RALNOFEN.Audio
{
    /// <summary>
    /// How the magnitude of each carrier tone is drawn (see <see cref="AmplitudeDistributionExtensions.GetFactor"/>).
    /// </summary>
    public enum AmplitudeDistribution
    {
        // Every tone has magnitude 1
        Unitary = 0,
        // Magnitudes uniform in [0, 1)
        FlatRandom,
        // Rayleigh magnitudes (scale 1): with random phases the tones add up to Gaussian noise
        Rayleigh
    }
}
