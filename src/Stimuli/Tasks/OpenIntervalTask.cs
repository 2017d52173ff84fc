/*
 * Configures the open-interval task: the instructions, the random wait before each stimulus, the
 * response window, the feedback and error-text settings, how many false alarms are forgiven, and
 * the binary-outcome algorithm. The task screen reads these through IOpenIntervalTask, with the
 * durations turned from milliseconds into seconds. GetPreStimulusInterval gives a new random wait
 * on each call. NotifyStats takes back the trial count, the average response time and the
 * false-alarm count, which the stage publishes under the user-chosen output keys.
 */
using System;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.ModifiedHughsonWestlake;
using RALNOFEN.Parameters.Algorithms.Progressive;
using RALNOFEN.Parameters.Algorithms.Scripted;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.StagedStaircase;

namespace Stimuli.Tasks
{
    [PropertyChoiceTitle("Open Interval", "OpenInterval")]
    [StringFieldDisplay("Instructions", "Instructions", "Press the button whenever you hear a sound.")]
    [DoubleFieldDisplay("PreStimulusIntervalMin", "Minimum PreStimulus Interval", 1000d, 0, 100000.0, "ms")]
    [DoubleFieldDisplay("PreStimulusIntervalMax", "Maximum PreStimulus Interval", 3000d, 0, 100000.0, "ms")]
    [DoubleFieldDisplay("ResponseTimeInterval", "Response Window", 1500d, 0, 100000.0, "ms")]
    [DoubleFieldDisplay("FeedbackDuration", "Feedback Duration", 250d, 0, 100000.0, "ms")]
    [IntFieldDisplay("FalseAlarmsForgiven", "False Alarms Forgiven", 3, 0, 1000)]
    [StringFieldDisplay("ErrorText", "Error Text", "Only press the button when you hear a sound.")]
    [DoubleFieldDisplay("ErrorTextDuration", "Error Text Duration", 2000d, 0, 100000.0, "ms")]
    [StringFieldDisplay("TrialCount", "Trial Count Output", "")]
    [StringFieldDisplay("AverageResponseTime", "Average Response Time Output", "")]
    [StringFieldDisplay("FalseAlarmCount", "False Alarm Count Output", "")]
    public class OpenIntervalTask : StimulusPropertyGroup, ITaskConfiguration, IOpenIntervalTask
    {
        /// <summary>
        /// The generator is seeded once from CustomRandom when the instance is created, so every
        /// wait this instance draws comes from that single sequence.
        /// </summary>
        private Random intervalRandomizer = new Random(CustomRandom.Next());

        [DisplayInputField("Instructions")]
        public string InstructionsText { get; set; }

        [DisplayInputField("PreStimulusIntervalMin")]
        public double PreStimulusIntervalMin { get; set; }

        [DisplayInputField("PreStimulusIntervalMax")]
        public double PreStimulusIntervalMax { get; set; }

        [DisplayInputField("ResponseTimeInterval")]
        public double ResponseTimeInterval { get; set; }

        [DisplayInputField("FeedbackDuration")]
        public double FeedbackDuration { get; set; }

        [DisplayInputField("FalseAlarmsForgiven")]
        public int FalseAlarmsForgiven { get; set; }

        [DisplayInputField("ErrorText")]
        public string ErrorText { get; set; }

        [DisplayInputField("ErrorTextDuration")]
        public double ErrorTextDuration { get; set; }

        [DisplayOutputFieldKey("TrialCount")]
        public string TrialCountKey { get; set; }

        [OutputField("TrialCount")]
        public int TrialCount { get; set; }

        [DisplayOutputFieldKey("AverageResponseTime")]
        public string AverageResponseTimeKey { get; set; }

        [OutputField("AverageResponseTime")]
        public double AverageResponseTime { get; set; }

        [DisplayOutputFieldKey("FalseAlarmCount")]
        public string FalseAlarmCountKey { get; set; }

        [OutputField("FalseAlarmCount")]
        public int FalseAlarmCount { get; set; }

        /// <summary>
        /// Unlike the other binary-outcome tasks here, this one also offers the modified
        /// Hughson-Westlake algorithm, and lists it first.
        /// </summary>
        [OverrideDefaultOrdering(20)]
        [AppendSelection(typeof(ModifiedHughsonWestlakeAlgorithm), typeof(SimpleStaircaseAlgorithm),
            typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm),
            typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        #region IOpenIntervalTask

        // The engine counts in seconds; the stage holds milliseconds.
        double IOpenIntervalTask.ResponseTimeInterval => 0.001 * ResponseTimeInterval;

        /// <summary>
        /// For example, the default 250 ms feedback reads as 0.25 s, and the default 2000 ms error
        /// text reads as 2 s.
        /// </summary>
        double IOpenIntervalTask.FeedbackDuration => 0.001 * FeedbackDuration;

        double IOpenIntervalTask.ErrorTextDuration => 0.001 * ErrorTextDuration;

        /// <summary>
        /// A fresh wait before the next stimulus, in seconds, uniform between the minimum and maximum intervals.
        /// </summary>
        public double GetPreStimulusInterval()
        {
            // Ordering the two bounds first means a minimum set above the maximum still gives a
            // valid range. For example, a minimum of 3000 and a maximum of 1000 become the range
            // 1000 to 3000.
            double min = Math.Min(PreStimulusIntervalMin, PreStimulusIntervalMax);
            double max = Math.Max(PreStimulusIntervalMin, PreStimulusIntervalMax);
            // Multiplying by 0.001 turns the drawn milliseconds into seconds, so the defaults of
            // 1000 and 3000 give a wait between 1 and 3 s.
            return 0.001 * intervalRandomizer.NextDouble(min, max);
        }

        public int GetFalseAlarmsForgiven()
        {
            return FalseAlarmsForgiven;
        }

        /// <summary>
        /// All three outputs are overwritten together, so the latest report replaces earlier values
        /// rather than adding to them.
        /// </summary>
        public void NotifyStats(int trialCount, double averageResponseTime, int falseAlarmCount)
        {
            TrialCount = trialCount;
            AverageResponseTime = averageResponseTime;
            FalseAlarmCount = falseAlarmCount;
        }

        IBinaryOutcomeAlgorithm IOpenIntervalTask.GetAlgorithm()
        {
            return Algorithm;
        }

        #endregion IOpenIntervalTask

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.OpenInterval;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }
    }
}
