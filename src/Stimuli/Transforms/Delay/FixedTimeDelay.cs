/*
 * A delay in milliseconds kept as one value; TimeShiftDelayStrategy converts it to samples.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Delay
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Time Delay", 10.0, 0.0, 100000.0, "ms")]
    public class FixedTimeDelay : SimpleValueStore<double>, ITimeDelay
    {
        double ITimeDelay.GetDelay() => Value;
    }
}
