/*
 * An interaural delay in microseconds, 500 by default; both ITD strategies that use it scale it by
 * 1e-6.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Time Delay", 500.0, 0.0, 100000.0, "μs")]
    public class FixedTimeDelay : SimpleValueStore<double>, ITimeDelay
    {
        double ITimeDelay.GetDelay() => Value;
    }
}
