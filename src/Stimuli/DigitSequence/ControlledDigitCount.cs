/*
 * Supplies a digit count from the ControlledSimpleIntProperty base through GetValue. The base
 * count is shown as 3, within limits of 1 to 20.
 */
using RALNOFEN.Parameters;

namespace Stimuli.DigitSequence
{
    [IntFieldDisplay("BaseValue", "Base Digit Count", 3, 1, 20, "digits")]
    [IntFieldDisplay("Min", "Minimum Digit Count", 1, 1, 20, "digits")]
    [IntFieldDisplay("Max", "Maximum Digit Count", 20, 1, 20, "digits")]
    public class ControlledDigitCount : ControlledSimpleIntProperty, IDigitCount
    {
        int IDigitCount.GetDigitCount()
        {
            return GetValue();
        }
    }
}
