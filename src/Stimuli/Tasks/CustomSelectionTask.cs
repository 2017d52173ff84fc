/*
 * Configures the custom selection task: the instruction text, up to four button labels, the pauses
 * between trials and between stimuli, and a response-collection algorithm. The attributes make
 * these editable with their defaults and ranges, and they bind the AverageResponse output to a
 * user-chosen key. The task screen reads the settings through ICustomSelectionTask, which converts
 * the pauses from milliseconds to seconds. The screen writes the average response back the same
 * way, and the stage then exposes it as its output.
 */
namespace Stimuli.Tasks
{
    using RALNOFEN.Parameters;
    using RALNOFEN.Parameters.Algorithms;
    using RALNOFEN.Parameters.Algorithms.FixedCollection;

    [PropertyChoiceTitle("Custom Selection", "CustomSelection")]
    [StringFieldDisplay("Instructions", "Instructions", "")]
    [StringFieldDisplay("Button1Text", "Button 1 Text", "")]
    [StringFieldDisplay("Button2Text", "Button 2 Text", "")]
    [StringFieldDisplay("Button3Text", "Button 3 Text", "")]
    [StringFieldDisplay("Button4Text", "Button 4 Text", "")]
    [DoubleFieldDisplay("InterTrialDuration", "InterTrial Duration", 500d, 0, 100000.0, "ms")]
    [DoubleFieldDisplay("InterStimulusDelay", "InterStimulus Delay", 250d, 0, 100000.0, "ms")]
    [StringFieldDisplay("AverageResponse", "Average Response", "")]
    public class CustomSelectionTask : StimulusPropertyGroup, ITaskConfiguration, ICustomSelectionTask
    {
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
        /// This is the key under which the output below is published. The two are paired by the
        /// shared "AverageResponse" name in their attributes.
        /// </summary>
        [DisplayOutputFieldKey("AverageResponse")]
        public string AverageResponseKey { get; set; }

        [OutputField("AverageResponse")]
        public double AverageResponse { get; set; }

        #region IResponseStage

        /// <summary>
        /// Both GetAlgorithm methods below return this same instance, so the general task interface
        /// and the selection interface always agree.
        /// </summary>
        [OverrideDefaultOrdering(20)]
        [AppendSelection(typeof(FixedCollectionAlgorithm), typeof(ExpandingCollectionAlgorithm), typeof(ScriptedCollectionAlgorithm))]
        public IResponseCollectionAlgorithm Algorithm { get; set; }

        #endregion IResponseStage

        #region ICustomSelectionTask

        /// <summary>
        /// For example, the default 500 ms reads as 0.5 s here, and the default 250 ms stimulus
        /// delay reads as 0.25 s.
        /// </summary>
        double ICustomSelectionTask.InterTrialDuration => 0.001 * InterTrialDuration;

        double ICustomSelectionTask.InterStimulusDelay => 0.001 * InterStimulusDelay;

        string ICustomSelectionTask.InstructionsText => InstructionsText;

        string ICustomSelectionTask.Button1Text => Button1Text;

        string ICustomSelectionTask.Button2Text => Button2Text;

        string ICustomSelectionTask.Button3Text => Button3Text;

        string ICustomSelectionTask.Button4Text => Button4Text;

        /// <summary>
        /// This only stores the value. It reaches the stage's outputs through the OutputField
        /// attribute on AverageResponse.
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
