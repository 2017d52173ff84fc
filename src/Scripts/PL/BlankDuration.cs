/*
 * Provides four interchangeable ways to supply the blank interval length through IBlankDuration:
 * disabled, fixed, roving and controlled. Each variant keeps its settings in milliseconds, as its
 * field displays declare. Each GetDuration multiplies by 0.001, so callers get seconds.
 */
using RALNOFEN.Parameters;

namespace Stimuli.PL
{
    [PropertyChoiceTitle("Disabled")]
    public class DisabledBlankDuration : StimulusPropertyGroup, IBlankDuration
    {
        /// <summary>
        /// Returns zero seconds; this variant stores no settings.
        /// </summary>
        double IBlankDuration.GetDuration() { return 0; }
    }

    [DoubleFieldDisplay("Value", "Duration", 100, 0, 10000, "ms")]
    public class FixedBlankDuration : SimpleValueStore<double>, IBlankDuration
    {
        /// <summary>
        /// Converts the stored milliseconds to seconds, so a Value of 100 yields 0.1.
        /// </summary>
        double IBlankDuration.GetDuration() { return 0.001 * Value; }
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 85, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 115, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Duration Central Value", 100, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 15, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingBlankDuration : RandomizingDoubleProperty, IBlankDuration
    {
        /// <summary>
        /// Scales DoubleValue, the value held by the randomizing base class, from ms to seconds.
        /// </summary>
        double IBlankDuration.GetDuration() { return 0.001 * DoubleValue; }
    }

    [DoubleFieldDisplay("BaseValue", "Base Duration", 100, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Duration", 1000, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Duration", 100, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 10000, "ms")]
    public class ControlledBlankDuration : ControlledSimpleDoubleProperty, IBlankDuration
    {
        /// <summary>
        /// Converts the controlled base class's current GetValue() result from ms to seconds, so
        /// 250 becomes 0.25.
        /// </summary>
        double IBlankDuration.GetDuration() { return 0.001 * GetValue(); }
    }
}
