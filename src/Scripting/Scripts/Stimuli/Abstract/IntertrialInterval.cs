/*
 * Two intertrial interval choices, fixed or roving, both configured in milliseconds and both
 * reporting their duration in seconds through GetDuration.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Duration", 1000.0, 0.0, 10000.0, "ms")]
    public class FixedIntertrialInterval : SimpleValueStore<double>, IIntertrialInterval
    {
        double IIntertrialInterval.GetDuration()
        {
            // Milliseconds to seconds: the default 1000 ms gives 1.0.
            return 0.001 * Value;
        }
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 850.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 1150.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("CentralValue", "Duration Central Value", 1000.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 150.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingIntertrialInterval : RandomizingDoubleProperty, IIntertrialInterval
    {
        double IIntertrialInterval.GetDuration()
        {
            // Same conversion on the roved value: 925 ms gives 0.925.
            return 0.001 * DoubleValue;
        }
    }
}
