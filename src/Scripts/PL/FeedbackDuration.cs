/*
 * Supplies the feedback interval length through IFeedbackDuration in three forms: disabled, fixed
 * or roving. Settings are in milliseconds and each GetDuration returns seconds.
 */
using RALNOFEN.Parameters;

namespace Stimuli.PL
{
    [PropertyChoiceTitle("Disabled")]
    public class DisabledFeedbackDuration : StimulusPropertyGroup, IFeedbackDuration
    {
        /// <summary>
        /// Always zero, whatever else is configured.
        /// </summary>
        double IFeedbackDuration.GetDuration() { return 0; }
    }

    [DoubleFieldDisplay("Value", "Duration", 500, 0, 10000, "ms")]
    public class FixedFeedbackDuration : SimpleValueStore<double>, IFeedbackDuration
    {
        /// <summary>
        /// A Value of 500 ms comes back as 0.5 seconds.
        /// </summary>
        double IFeedbackDuration.GetDuration() { return 0.001 * Value; }
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 85, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 115, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Duration Central Value", 100, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 15, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingFeedbackDuration : RandomizingDoubleProperty, IFeedbackDuration
    {
        /// <summary>
        /// Scales the randomizing base class's DoubleValue from ms to seconds.
        /// </summary>
        double IFeedbackDuration.GetDuration() { return 0.001 * DoubleValue; }
    }
}
