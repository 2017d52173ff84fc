/*
 * Provides fixed and roving inter-chord interval settings, entered in milliseconds and returned in
 * seconds through a factor of 0.001; for example, 20 ms gives 0.02 s and a negative entry stays
 * negative. Each one also reports a limit: the fixed value, or the roving setting's upper limit.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "InterChord Interval", 0.0, -1000.0, 10000.0, "ms")]
    public class FixedInterChordInterval : SimpleValueStore<double>, IInterChordInterval
    {
        /// <summary>
        /// Unlike the chord settings, this getter takes no target flag.
        /// </summary>
        double IInterChordInterval.GetInterChordInterval()
        {
            return 0.001 * Value;
        }

        /// <summary>
        /// With a fixed interval, the limit is the interval itself.
        /// </summary>
        double IInterChordInterval.GetInterChordIntervalLimit()
        {
            return 0.001 * Value;
        }
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "InterChord Interval Lower Bound", 0.0, -1000.0, 10000.0, "ms")]
    [DoubleFieldDisplay("UpperBound", "InterChord Interval Upper Bound", 40.0, -1000.0, 10000.0, "ms")]
    [DoubleFieldDisplay("CentralValue", "InterChord Interval Central Value", 20.0, -1000.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadius", "InterChord Interval Roving Radius", 20.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "InterChord Interval Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingInterChordInterval : RandomizingDoubleProperty, IInterChordInterval
    {
        double IInterChordInterval.GetInterChordInterval()
        {
            return 0.001 * DoubleValue;
        }

        /// <summary>
        /// Reports the base's upper limit, not the value currently drawn.
        /// </summary>
        double IInterChordInterval.GetInterChordIntervalLimit()
        {
            return 0.001 * GetUpperLimit();
        }
    }
}
