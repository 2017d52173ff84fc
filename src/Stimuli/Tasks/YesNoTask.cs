/*
 * Holds the settings of a yes/no stage and also collects its results. The engine reads texts,
 * timings in seconds, timeout and catch-trial choices, and the algorithm through IYesNoTask. It
 * asks GetNextCatchTrial for a random catch-trial spacing. It writes summary numbers back through
 * NotifyStats into output properties, whose display keys are the string fields paired with them.
 * ITaskConfiguration reports the task type and the same algorithm object.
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
    [PropertyChoiceTitle("Yes/No", "YesNo")]
    [StringFieldDisplay("PresentationText", "Presentation Text", "Listen")]
    [StringFieldDisplay("ResponseText", "Response Text", "Did you hear it?")]
    [BoolDisplay("HideButtons", "Hide Buttons Outside Responses", false)]
    [DoubleFieldDisplay("InterTrialInterval", "InterTrial Interval", 1000d, 0, 100000.0, "ms")]
    [DoubleFieldDisplay("Timeout", "Response Timeout (0: none)", 0d, 0, 100000.0, "ms")]
    [StringFieldDisplay("TimeoutText", "Timeout Text", "Please answer sooner.")]
    [DoubleFieldDisplay("TimeoutTextDuration", "Timeout Text Duration", 2000d, 0, 100000.0, "ms")]
    [IntFieldDisplay("CatchTrialMinSpacing", "Catch Trial Minimum Spacing", 0, 0, 1000, "trials")]
    [IntFieldDisplay("CatchTrialMaxSpacing", "Catch Trial Maximum Spacing (0: no catch trials)", 0, 0, 1000, "trials")]
    [IntFieldDisplay("FalseAlarmsForgiven", "False Alarms Forgiven", 0, 0, 1000)]
    [StringFieldDisplay("ErrorText", "Error Text", "There was no sound that time.")]
    [DoubleFieldDisplay("ErrorTextDuration", "Error Text Duration", 2000d, 0, 100000.0, "ms")]
    [StringFieldDisplay("TrialCount", "Trial Count Output", "")]
    [StringFieldDisplay("AverageResponseTime", "Average Response Time Output", "")]
    [StringFieldDisplay("TimeoutCount", "Timeout Count Output", "")]
    [StringFieldDisplay("CatchTrialCount", "Catch Trial Count Output", "")]
    [StringFieldDisplay("FalseAlarmCount", "False Alarm Count Output", "")]
    public class YesNoTask : StimulusPropertyGroup, ITaskConfiguration, IYesNoTask
    {
        // Seeded once per instance from CustomRandom, so each task draws its own sequence of
        // catch-trial gaps.
        private Random catchTrialRandomizer = new Random(CustomRandom.Next());

        // These properties carry no initializers; the starting values appear only in the class
        // attributes, e.g. a 1000 ms intertrial interval and a 0 ms timeout.
        [DisplayInputField("PresentationText")]
        public string PresentationText { get; set; }

        [DisplayInputField("ResponseText")]
        public string ResponseText { get; set; }

        [DisplayInputField("HideButtons")]
        public bool HideButtons { get; set; }

        [DisplayInputField("InterTrialInterval")]
        public double InterTrialInterval { get; set; }

        // Milliseconds; 0 means no timeout, which HasTimeout reports as false.
        [DisplayInputField("Timeout")]
        public double Timeout { get; set; }

        [DisplayInputField("TimeoutText")]
        public string TimeoutText { get; set; }

        [DisplayInputField("TimeoutTextDuration")]
        public double TimeoutTextDuration { get; set; }

        // Gaps counted in regular trials between catch trials.
        [DisplayInputField("CatchTrialMinSpacing")]
        public int CatchTrialMinSpacing { get; set; }

        [DisplayInputField("CatchTrialMaxSpacing")]
        public int CatchTrialMaxSpacing { get; set; }

        [DisplayInputField("FalseAlarmsForgiven")]
        public int FalseAlarmsForgiven { get; set; }

        [DisplayInputField("ErrorText")]
        public string ErrorText { get; set; }

        [DisplayInputField("ErrorTextDuration")]
        public double ErrorTextDuration { get; set; }

        // Each Key string and the output value after it share a field name; the key is edited like
        // an input, while NotifyStats writes the value.
        [DisplayOutputFieldKey("TrialCount")]
        public string TrialCountKey { get; set; }

        [OutputField("TrialCount")]
        public int TrialCount { get; set; }

        [DisplayOutputFieldKey("AverageResponseTime")]
        public string AverageResponseTimeKey { get; set; }

        [OutputField("AverageResponseTime")]
        public double AverageResponseTime { get; set; }

        [DisplayOutputFieldKey("TimeoutCount")]
        public string TimeoutCountKey { get; set; }

        [OutputField("TimeoutCount")]
        public int TimeoutCount { get; set; }

        [DisplayOutputFieldKey("CatchTrialCount")]
        public string CatchTrialCountKey { get; set; }

        [OutputField("CatchTrialCount")]
        public int CatchTrialCount { get; set; }

        [DisplayOutputFieldKey("FalseAlarmCount")]
        public string FalseAlarmCountKey { get; set; }

        [OutputField("FalseAlarmCount")]
        public int FalseAlarmCount { get; set; }

        // The selectable algorithms here add ModifiedHughsonWestlakeAlgorithm ahead of the list
        // the other tasks offer; the property has no initializer and so starts null.
        [OverrideDefaultOrdering(20)]
        [AppendSelection(typeof(ModifiedHughsonWestlakeAlgorithm), typeof(SimpleStaircaseAlgorithm),
            typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm),
            typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        #region IYesNoTask

        // The engine counts in seconds; the stage holds milliseconds.
        double IYesNoTask.InterTrialInterval => 0.001 * InterTrialInterval;

        // Example: a 1500 ms timeout reaches the engine as 1.5 s, and 0 stays 0, which matches
        // HasTimeout's test.
        double IYesNoTask.Timeout => 0.001 * Timeout;

        double IYesNoTask.TimeoutTextDuration => 0.001 * TimeoutTextDuration;

        double IYesNoTask.ErrorTextDuration => 0.001 * ErrorTextDuration;

        public bool HasTimeout()
        {
            // Compares the millisecond value, so any positive timeout counts.
            return Timeout > 0.0;
        }

        public bool HasCatchTrials()
        {
            // Only the maximum decides: a minimum above 0 with a maximum of 0 still means no catch
            // trials.
            return CatchTrialMaxSpacing > 0;
        }

        /// <summary>
        /// The number of regular trials before the next catch trial (0: the next trial is a catch trial),
        /// or -1 when the stage has no catch trials.
        /// </summary>
        public int GetNextCatchTrial()
        {
            if (!HasCatchTrials())
            {
                return -1;
            }

            // A minimum larger than the maximum is lowered to it, so Random.Next never gets a
            // lower bound above its upper one; e.g. min 8 and max 5 always gives 5.
            int min = Math.Min(CatchTrialMinSpacing, CatchTrialMaxSpacing);
            // The upper bound is exclusive, hence the +1: min 2 and max 4 yield 2, 3 or 4 with
            // equal chance.
            return catchTrialRandomizer.Next(min, CatchTrialMaxSpacing + 1);
        }

        public int GetFalseAlarmsForgiven()
        {
            return FalseAlarmsForgiven;
        }

        public void NotifyStats(int trialCount, double averageResponseTime, int timeoutCount, int catchTrialCount, int falseAlarmCount)
        {
            // Overwrites every output with the latest totals; nothing accumulates here.
            TrialCount = trialCount;
            AverageResponseTime = averageResponseTime;
            TimeoutCount = timeoutCount;
            CatchTrialCount = catchTrialCount;
            FalseAlarmCount = falseAlarmCount;
        }

        IBinaryOutcomeAlgorithm IYesNoTask.GetAlgorithm()
        {
            return Algorithm;
        }

        #endregion IYesNoTask

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.YesNo;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }
    }
}
