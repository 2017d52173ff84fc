/*
 * Provides fixed and roving chord-duration settings, entered in milliseconds and returned in
 * seconds through a factor of 0.001, so 60 ms gives 0.06 s. Each one also reports a limit: the
 * fixed value itself, or the roving setting's upper limit, converted the same way.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Chord Duration", 60.0, 0.0, 10000.0, "ms")]
    public class FixedChordDuration : SimpleValueStore<double>, IChordDuration
    {
        double IChordDuration.GetChordDuration(bool target)
        {
            return 0.001 * Value;
        }

        /// <summary>
        /// With a fixed duration, the limit is the duration itself.
        /// </summary>
        double IChordDuration.GetChordDurationLimit()
        {
            return 0.001 * Value;
        }
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
    [DoubleFieldDisplay("LowerBound", "Chord Duration Lower Bound", 40.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("UpperBound", "Chord Duration Upper Bound", 80.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("CentralValue", "Chord Duration Central Value", 60.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Chord Duration Roving Radius", 20.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Chord Duration Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingChordDuration : RandomizingDoubleProperty, IChordDuration
    {
        /// <summary>
        /// The target flag is ignored, and the current drawn value is returned.
        /// </summary>
        double IChordDuration.GetChordDuration(bool target)
        {
            return 0.001 * DoubleValue;
        }

        /// <summary>
        /// Uses the base's upper limit rather than the current value.
        /// </summary>
        double IChordDuration.GetChordDurationLimit()
        {
            return 0.001 * GetUpperLimit();
        }
    }
}
