namespace Stimuli.DigitSequence
{
    /// <summary>
    /// How many digits to present
    /// </summary>
    [RALNOFEN.Parameters.PropertyGroupTitle("Digit Count", "")]
    public interface IDigitCount : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// Takes no target flag, unlike many groups here.
        /// </summary>
        int GetDigitCount();
    }
}
