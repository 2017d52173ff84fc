namespace Stimuli.PL
{
    /// <summary>
    /// The types of auditory feedback
    /// </summary>
    public enum AuditoryFeedbackType
    {
        None = 0, // no sound
        Counting = 1, // Sequence of target dB levels
        TwoTone = 2, // Hi and low pitches for +/-
        /// <summary>
        /// The values run from None at 0 to TwoTone at 2, so MAX is 3.
        /// </summary>
        MAX // MAX of Auditory feedback
    }
}
