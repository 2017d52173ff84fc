/*
 * Holds the settings of the timed trail making stage and the three results it reports. Attributes
 * on the class declare each editor field with its label and starting value. DisplayInputField or
 * OutputField on a property ties that property to the field of the same name. Each *Key string
 * pairs with a field and holds the variable key for it. The run writes its final time, error count
 * and completion flag into the output properties through NotifyStats.
 */
using RALNOFEN.Parameters;

namespace ACT.TrailMaking
{
    [PropertyChoiceTitle("ACT: Trail Making Task", "TrailMakingTask")]
    [PropertyChoiceInfo("Run the trail making task.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Trail Making Task")]
    [BoolDisplay("ShowCompletionTime", "Show Completion Timer", true)]
    [BoolDisplay("PracticeMode", "Practice Mode")]
    [IntFieldDisplay("DemonstrateCount", "Demonstrate Circle Count", 0, int.MinValue, int.MaxValue, "")]
    [BoolDisplay("DemonstrateAllAtStart", "Demonstrate All At Start")]
    [IntFieldDisplay("HelpOnErrorThreshold", "Help On Error Threshold", 1, 0, int.MaxValue, "errors")]
    [IntFieldDisplay("SoftContinueTime", "Soft Continue Time", 30, 0, int.MaxValue, "s")]
    [StringFieldDisplay("TimeCompleted", "Time Completed Output", "")]
    [StringFieldDisplay("NumberOfErrors", "Number Of Errors Output", "")]
    [StringFieldDisplay("HasCompleted", "Has Completed Output", "")]
    public class TrailMakingTaskStageInfo : TrailMakingGridStageInfo
    {
        [DisplayInputField("ShowCompletionTime")]
        public bool ShowCompletionTime { get; set; }

        [DisplayInputFieldKey("PracticeMode")]
        public string PracticeModeKey { get; set; }

        [DisplayInputFieldKey("DemonstrateCount")]
        public string DemonstrateCountKey { get; set; }

        [DisplayInputFieldKey("DemonstrateAllAtStart")]
        public string DemonstrateAllAtStartKey { get; set; }

        [DisplayInputFieldKey("HelpOnErrorThreshold")]
        public string HelpOnErrorThresholdKey { get; set; }

        [DisplayInputFieldKey("SoftContinueTime")]
        public string SoftContinueTimeKey { get; set; }

        [DisplayOutputFieldKey("TimeCompleted")]
        public string TimeCompletedKey { get; set; }

        [DisplayOutputFieldKey("NumberOfErrors")]
        public string NumberOfErrorsKey { get; set; }

        [DisplayOutputFieldKey("HasCompleted")]
        public string HasCompletedKey { get; set; }

        /// <summary>
        /// Chooses the error policy from the two listed types. TrailMakingErrorBehaviorIgnore never
        /// ends the run, while TrailMakingErrorBehaviorStop can end it on an error count or a time
        /// limit.
        /// </summary>
        [AppendSelection(typeof(TrailMakingErrorBehaviorIgnore),
                         typeof(TrailMakingErrorBehaviorStop))]
        public ITrailMakingErrorBehavior TrailMakingErrorBehavior { get; set; }

        [DisplayInputField("PracticeMode")]
        public bool PracticeMode { get; set; } = false;

        [DisplayInputField("DemonstrateCount")]
        public int DemonstrateCount { get; set; } = 0;

        [DisplayInputField("DemonstrateAllAtStart")]
        public bool DemonstrateAllAtStart { get; set; } = false;

        /// <summary>
        /// No initializer here; the class attribute declares the editor value of 1 error, with 0 as
        /// the lowest allowed, and the soft continue time below likewise starts at 30 s.
        /// </summary>
        [DisplayInputField("HelpOnErrorThreshold")]
        public int HelpOnErrorThreshold { get; set; }

        [DisplayInputField("SoftContinueTime")]
        public int SoftContinueTime { get; set; }

        [OutputField("TimeCompleted")]
        public double TimeCompleted { get; set; } = 0;

        [OutputField("NumberOfErrors")]
        public int NumberOfErrors { get; set; } = 0;

        [OutputField("HasCompleted")]
        public bool HasCompleted { get; set; } = false;

        /// <summary>
        /// Overwrites all three outputs at once, so a later call replaces earlier values rather
        /// than adding to them.
        /// </summary>
        public void NotifyStats(double timeCompleted, int numberOfErrors, bool hasCompleted)
        {
            TimeCompleted = timeCompleted;
            NumberOfErrors = numberOfErrors;
            HasCompleted = hasCompleted;
        }

        public override string DisplayStageTypeText => "Trail Making Task";
    }
}
