namespace Stimuli.MultiBurst
{
    /// <summary>
    /// The options for how to space frequencies along the ERBN spectrum
    /// </summary>
    public enum ToneDistribution
    {
        Linear = 0, // A linear distribution
        Exponential = 1, // An exponential distribution
        /// <summary>
        /// Linear is 0 and Exponential is 1, so MAX is 2.
        /// </summary>
        MAX // MAX states
    }
}
