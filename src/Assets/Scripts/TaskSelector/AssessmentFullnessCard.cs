namespace AssessmentFullnessMode
{
    /// <summary>
    /// Enumeration for what mode this instance of a assessment is being run in
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// Shares the name Mode with D2.Mode; qualify by namespace when both are imported.
        /// </summary>
        Full,
        Basic,
        MAX
    }
}
