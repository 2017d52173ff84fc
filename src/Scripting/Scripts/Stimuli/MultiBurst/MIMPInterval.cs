namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Describe the mirroring behavior during an interval
    /// </summary>
    public enum IntervalMirroring
    {
        None = 0, // The maskers do not apply to the target in anyway
        TargetExclusion = 1, // Targets are never included in the masker set
        MaskerSelection = 2, // Maskers are selected from the target set
        Randomized = 3, // Each interval draws its own targets (in target stimuli) and maskers
        /// <summary>
        /// The values run from None at 0 to Randomized at 3, so MAX is 4, the option count.
        /// </summary>
        MAX
    }
}
