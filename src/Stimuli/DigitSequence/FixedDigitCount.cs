/*
 * Holds a fixed number of digits per sequence, entered as 1–20 with a default of 3.
 */
using RALNOFEN.Parameters;

namespace Stimuli.DigitSequence
{
    [IntFieldDisplay(nameof(Value), "Digit Count", 3, 1, 20, "digits")]
    public class FixedDigitCount : SimpleValueStore<int>, IDigitCount
    {
        int IDigitCount.GetDigitCount()
        {
            return Value;
        }
    }
}
