/*
 * Holds the settings of a four-interval, two-alternative task and hands them to the engine through
 * two interfaces. ITaskConfiguration names the task type and the algorithm.
 * IIntervalTaskParameters supplies the timings and the same algorithm object. Timing fields are
 * edited in milliseconds and scaled to seconds on the way out, while the intertrial interval comes
 * from whichever interval object is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.Progressive;
using RALNOFEN.Parameters.Algorithms.Scripted;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.StagedStaircase;

namespace Stimuli.Tasks
{
    [PropertyChoiceTitle("QAAQ (4 Intervals, 2 Alternatives)", "QAAQ")]
    [EnumDropdownDisplay(nameof(IntervalStyle), "Interval Style", 0, nameof(GetIntervalStyles))]
    [DoubleFieldDisplay(nameof(InterStimulusInterval), "InterStimulus Interval", 500.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay(nameof(MinimumStimulusInterval), "Minimum Stimulus Interval", 500.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay(nameof(FeedbackDuration), "Feedback Duration", 500.0, 0.0, 10000.0, "ms")]
    public class QAAQTask : StimulusPropertyGroup, ITaskConfiguration, IIntervalTaskParameters
    {
        /// <summary>
        /// Each DisplayInputField ties its property to the display attribute with the same nameof
        /// key above, so renaming a property through refactoring updates the key on both sides.
        /// </summary>
        [DisplayInputField(nameof(IntervalStyle))]
        public IntervalStyle IntervalStyle { get; set; } = IntervalStyle.Sterile;

        [DisplayInputField(nameof(InterStimulusInterval))]
        public double InterStimulusInterval { get; set; } = 500.0;

        [DisplayInputField(nameof(MinimumStimulusInterval))]
        public double MinimumStimulusInterval { get; set; } = 500.0;

        [DisplayInputField(nameof(FeedbackDuration))]
        public double FeedbackDuration { get; set; } = 500.0;

        /// <summary>
        /// This stays null until one of the two listed interval types is chosen; InterTrialInterval
        /// below calls GetDuration on it and passes the result through unscaled.
        /// </summary>
        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; } = default;

        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; } = default;

        public static List<ValueNamePair> GetIntervalStyles()
        {
            // Lists every IntervalStyle member except MAX as value/name pairs, for the dropdown
            // that the class attribute names by GetIntervalStyles.
            return Enum.GetValues(typeof(IntervalStyle)).Cast<IntervalStyle>().Where(x => x != IntervalStyle.MAX)
                .Select(x => new ValueNamePair((int)x, x.ToString())).ToList();
        }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType._4I2A;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        // The engine counts in seconds; the configuration holds milliseconds.
        double IIntervalTaskParameters.InterStimulusInterval => 0.001 * InterStimulusInterval;
        double IIntervalTaskParameters.MinimumStimulusInterval => 0.001 * MinimumStimulusInterval;
        /// <summary>
        /// Unlike the three millisecond fields, this value gets no 0.001 factor here; it is
        /// whatever the selected interval object returns.
        /// </summary>
        double IIntervalTaskParameters.InterTrialInterval => IntertrialInterval.GetDuration();
        double IIntervalTaskParameters.FeedbackDuration => 0.001 * FeedbackDuration;
        IBinaryOutcomeAlgorithm IIntervalTaskParameters.GetAlgorithm()
        {
            return Algorithm;
        }
    }
}
