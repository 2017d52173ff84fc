/*
 * Defines the Pod custom selection stage: editable instructions, four button labels and two
 * millisecond timings, plus an output field that receives an average response. The task reads the
 * stage through ICustomSelectionTask, which converts the timings to seconds and stores the result
 * through SubmitAverageResponse. All three GetAlgorithm paths return the chosen
 * response-collection algorithm, and copies are made by serializing and then deserializing.
 */
namespace Stimuli.Pod
{
    using RALNOFEN.Parameters;
    using RALNOFEN.Parameters.Algorithms;
    using RALNOFEN.Parameters.Algorithms.FixedCollection;

    /// <summary>
    /// StageLabel is displayed here but declared on a base class, and the display overrides below
    /// read it.
    /// </summary>
    [PropertyChoiceTitle("Pod Custom Selection Task", "PodCustomSelectionTask")]
    [PropertyChoiceInfo("Pod version of the Custom Selection Task")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Pod Custom Selection Task")]
    [StringFieldDisplay("Instructions", "Instructions", "")]
    [StringFieldDisplay("Button1Text", "Button 1 Text", "")]
    [StringFieldDisplay("Button2Text", "Button 2 Text", "")]
    [StringFieldDisplay("Button3Text", "Button 3 Text", "")]
    [StringFieldDisplay("Button4Text", "Button 4 Text", "")]
    [StringFieldDisplay("Response", "Response", "")]
    [DoubleFieldDisplay("InterTrialDuration", "InterTrial Duration", 500d, 0, 100000.0, "ms")]
    [DoubleFieldDisplay("InterStimulusDelay", "InterStimulus Delay", 250d, 0, 100000.0, "ms")]
    [StringFieldDisplay("AverageResponse", "Average Response", "")]
    public class PodCustomSelectionStageInfo : PodStageInfo, ITaskConfiguration, ICustomSelectionTask
    {
        #region ProtocolStageInfo

        [DisplayInputField("Instructions")]
        public string InstructionsText { get; set; }

        [DisplayInputField("Button1Text")]
        public string Button1Text { get; set; }

        [DisplayInputField("Button2Text")]
        public string Button2Text { get; set; }

        [DisplayInputField("Button3Text")]
        public string Button3Text { get; set; }

        [DisplayInputField("Button4Text")]
        public string Button4Text { get; set; }

        [DisplayInputField("InterTrialDuration")]
        public double InterTrialDuration { get; set; }

        [DisplayInputField("InterStimulusDelay")]
        public double InterStimulusDelay { get; set; }

        /// <summary>
        /// DisplayOutputFieldKey binds this string to the AverageResponse output, while the double
        /// below carries the value itself.
        /// </summary>
        [DisplayOutputFieldKey("AverageResponse")]
        public string AverageResponseKey { get; set; }

        [OutputField("AverageResponse")]
        public double AverageResponse { get; set; }

        #endregion ProtocolStageInfo

        #region IResponseStage

        /// <summary>
        /// Ordering 20 overrides the default display position of the algorithm selection.
        /// </summary>
        [OverrideDefaultOrdering(20)]
        [AppendSelection(typeof(FixedCollectionAlgorithm), typeof(ExpandingCollectionAlgorithm), typeof(ScriptedCollectionAlgorithm))]
        public IResponseCollectionAlgorithm Algorithm { get; set; }

        #endregion IResponseStage

        #region ProtocolStageInfo Members

        /// <summary>
        /// Text, name and label all come from StageLabel, which defaults to Pod Custom Selection
        /// Task.
        /// </summary>
        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        public override string DisplayStageTypeText => "Pod Custom Selection Task";

        #endregion ProtocolStageInfo Members

        #region ICustomSelectionTask

        /// <summary>
        /// Editor values are in milliseconds, and scaling by 0.001 gives seconds, so the default of
        /// 500 ms reads as 0.5 and 250 ms as 0.25.
        /// </summary>
        double ICustomSelectionTask.InterTrialDuration => 0.001 * InterTrialDuration;

        double ICustomSelectionTask.InterStimulusDelay => 0.001 * InterStimulusDelay;

        string ICustomSelectionTask.InstructionsText => InstructionsText;

        string ICustomSelectionTask.Button1Text => Button1Text;

        string ICustomSelectionTask.Button2Text => Button2Text;

        string ICustomSelectionTask.Button3Text => Button3Text;

        string ICustomSelectionTask.Button4Text => Button4Text;

        /// <summary>
        /// Stores the value the interface caller reports in the AverageResponse output field.
        /// </summary>
        void ICustomSelectionTask.SubmitAverageResponse(double responseValue)
        {
            AverageResponse = responseValue;
        }

        #endregion ICustomSelectionTask

        IResponseCollectionAlgorithm ICustomSelectionTask.GetAlgorithm()
        {
            return Algorithm;
        }

        #region Constructors

        /// <summary>
        /// Leaves every property at its C# default: null strings, zero timings and no algorithm.
        /// </summary>
        public PodCustomSelectionStageInfo()
        {
        }

        /// <summary>
        /// Builds the stage from serialized JSON, and both Clone and ConstructFromJson go through
        /// here.
        /// </summary>
        public PodCustomSelectionStageInfo(LightJson.JsonObject data)
        {
            Deserialize(data);
        }

        #endregion Constructors

        /// <summary>
        /// Copies the stage through a JSON round trip, so only the state that Serialize captures
        /// carries over into the copy.
        /// </summary>
        public PodCustomSelectionStageInfo Clone()
        {
            return new PodCustomSelectionStageInfo(Serialize());
        }

        /// <summary>
        /// Lets the base class rebuild this concrete type from JSON.
        /// </summary>
        protected override ControlledStageInfo ConstructFromJson(LightJson.JsonObject serialized)
        {
            return new PodCustomSelectionStageInfo(serialized);
        }

        public override IAlgorithm GetAlgorithm()
        {
            return Algorithm;
        }

        /// <summary>
        /// Reports the stage as a custom selection task to callers that hold ITaskConfiguration.
        /// </summary>
        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.CustomSelection;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }
    }
}
