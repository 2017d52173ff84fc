namespace Stimuli.DigitSequence
{
    // Parameter group that returns the interdigit interval
    [RALNOFEN.Parameters.PropertyGroupTitle("InterDigit Interval Duration", "")]
    public interface IInterDigitInterval : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the interdigit interval
        double GetDuration();
    }
}
