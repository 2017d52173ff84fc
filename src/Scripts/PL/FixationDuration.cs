/*
 * Supplies the fixation interval length through IFixationDuration as a fixed, roving or controlled
 * value. Unlike the blank and feedback durations, it has no disabled form. Fields are in
 * milliseconds and GetDuration returns seconds.
 */
using RALNOFEN.Parameters;

namespace Stimuli.PL
{
    [DoubleFieldDisplay("Value", "Duration", 500, 0, 10000, "ms")]
    public class FixedFixationDuration : SimpleValueStore<double>, IFixationDuration
    {
        /// <summary>
        /// Converts ms to seconds, so a Value of 500 gives 0.5.
        /// </summary>
        double IFixationDuration.GetDuration() { return 0.001 * Value; }
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 850, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 1150, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Duration Central Value", 1000, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 150, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingFixationDuration : RandomizingDoubleProperty, IFixationDuration
    {
        /// <summary>
        /// Scales DoubleValue from the randomizing base class to seconds, so a value of 1000 ms
        /// gives 1.0.
        /// </summary>
        double IFixationDuration.GetDuration() { return 0.001 * DoubleValue; }
    }

    [DoubleFieldDisplay("BaseValue", "Base Duration", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Duration", 1500, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 50, 0, 10000, "ms")]
    public class ControlledFixationDuration : ControlledSimpleDoubleProperty, IFixationDuration
    {
        /// <summary>
        /// Scales the controlled base class's GetValue() result to seconds, so 1500 ms gives 1.5.
        /// </summary>
        double IFixationDuration.GetDuration() { return 0.001 * GetValue(); }
    }
}
