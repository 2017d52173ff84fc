namespace Stimuli.LetterNumber
{
    /// <summary>
    /// Gender for Letter-Number NoDL RGS
    /// </summary>
    public enum LetterNumberGender
    {
        Male,
        Female,
        /// <summary>
        /// None has no explicit value and follows Male at 0 and Female at 1, so it is 2.
        /// </summary>
        None
    }
}
