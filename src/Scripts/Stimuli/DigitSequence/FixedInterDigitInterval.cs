/*
 * Holds a fixed gap entered in milliseconds (default 500) and returns it in seconds, so 500
 * becomes 0.5.
 */
using RALNOFEN.Parameters;

namespace Stimuli.DigitSequence
{
    [DoubleFieldDisplay(nameof(Value), "Duration", 500.0, 0.0, 10000.0, "ms")]
    public class FixedInterDigitInterval : SimpleValueStore<double>, IInterDigitInterval
    {
        double IInterDigitInterval.GetDuration()
        {
            return 0.001 * Value;
        }
    }
}
