/*
 * Runs a digit-sequence listening assessment inside a mode panel. BeginTask prepares the
 * assessment, the stimulus builder, the digit renderer, the adaptive algorithm and the trial log,
 * then requests the ITI state. Each Update advances a small state machine: ITI, then
 * AwaitingStimulus or Stimulus, then AwaitingResponse. State changes are requested through
 * newTaskState and applied by HandleTaskTransition. The button handlers collect digits, and Submit
 * logs the trial, passes correctness to the algorithm and returns to ITI. When the algorithm
 * reports done, outputs are logged and the battery advances; a confirmed quit aborts the battery
 * instead.
 */
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Localization;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using Stimuli.DigitSequence;
using Stimuli.PreBuiltNoise;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Parameters;

/// <summary>
/// Before BeginTask, taskState holds the enum default Menu and newTaskState is MAX, so Update does
/// nothing and the null assessment fields are never touched.
/// </summary>
public class DigitSequenceEngine : ModePanel
{
    #region inspector

    [Header("Engine References")]
    [SerializeField] RALNOFENClipPlayer clipPlayer;

    [Header("Task Buttons")]
    [SerializeField] Button[] numberButtons = default;
    [SerializeField] Button deleteButton = default;

    [Header("Task Displays")]
    [SerializeField] Text inputDisplay = default;
    [SerializeField] Text parameterDisplay = default;
    [SerializeField] Text feedbackText = default;

    [Header("Control Elements")]
    [SerializeField] Button quitButton = default;
    [SerializeField] Button submitButton = default;

    #endregion

    #region runtimedata

    /// <summary>
    /// Set by ConfirmQuit. It makes the next Update route through HandleTaskTransition, which
    /// forces Menu and aborts the battery.
    /// </summary>
    private bool quitting = false;
    private bool showParams = false;
    private bool showFeedback = false;
    /// <summary>
    /// When true, the digit buttons and the input display turn on as soon as playback starts, not
    /// after it ends.
    /// </summary>
    private bool interruptible = false;

    /// <summary>
    /// Holds every key press in order with no length cap, and a delete is stored as -1. inputTimes
    /// is kept parallel to it, with one Epoch.Time per entry.
    /// </summary>
    private readonly List<int> allInput = new List<int>();
    private readonly List<double> inputTimes = new List<double>();
    /// <summary>
    /// Stays -1 until the first stimulus is presented; UpdateDisplay treats -1 as nothing to show.
    /// </summary>
    private int sequenceLength = -1;
    /// <summary>
    /// The edited response, capped at sequenceLength; this is what gets verified and logged as
    /// Responses.
    /// </summary>
    private readonly List<int> input = new List<int>();
    /// <summary>
    /// The same single-element array is passed to every BuildSet call.
    /// </summary>
    private bool[] trialSet = new bool[] { true };

    private double taskStartTime = -1;
    private double presentationTime = -1;
    private string assessmentName = "";

    #endregion

    #region statemachine

    /// <summary>
    /// MAX is not a real state; newTaskState uses it to mean no transition is pending.
    /// </summary>
    public enum TaskState
    {
        Menu, ITI, AwaitingStimulus, Stimulus, AwaitingResponse, MAX
    }
    TaskState newTaskState = TaskState.MAX;

    #endregion

    #region assessment data

    private DigitSequenceEngine.ConfigurationOptions configurationOptions = null;

    private AssessmentInfo assessment = null;
    private IDigitSequenceTask digitSequenceTask = null;
    private IBinaryOutcomeAlgorithm algorithm = null;
    private StimulusCollectionRenderer stim = null;
    private DigitSequenceRenderer digitSequenceRenderer = null;

    private GlobalRuntimeContext scriptContext = null;

    private IBGCStream stimulus = null;

    #endregion

    #region logging

    private GeneralPartLog trialLog = null;

    private int trialNum = 0;

    #endregion

    /// <summary>
    /// Wires all buttons once; the handlers depend on the runtime lists and sequenceLength that
    /// BeginTask and the stimulus transition set.
    /// </summary>
    void Awake()
    {
        quitButton.onClick.AddListener(QuitButtonPressed);
        submitButton.onClick.AddListener(SubmitButtonPressed);
        deleteButton.onClick.AddListener(DeleteButtonPressed);
        for (var i = 0; i < this.numberButtons.Length; i++)
        {
            // Each lambda captures its own copy. Capturing the loop variable i would give every
            // button the final value, numberButtons.Length.
            var closureDigit = i;
            this.numberButtons[i].onClick.AddListener(() => NumberButtonPressed(closureDigit));
        }
        // In locked mode the quit button is hidden, so ConfirmQuit can then only come from a
        // stimulus error.
        if (PlayerData.GlobalData.IsLocked) this.quitButton.gameObject.SetActive(false);
    }
    private TaskState taskState;
    /// <summary>
    /// Deadline in Time.time seconds at which the inter-trial interval ends.
    /// </summary>
    private float stateTimer = 0;
    void Update()
    {
        // A pending transition or a quit is applied first, and the frame ends, so no state logic
        // runs on a stale state.
        if (this.quitting || this.newTaskState != TaskState.MAX)
        {
            this.HandleTaskTransition();
            return;
        }
        switch(this.taskState)
        {
            case TaskState.ITI:
                // After the timer, one of three things happens: the assessment ends, the stimulus
                // starts, or the state moves to AwaitingStimulus while the build finishes.
                if (Time.time > this.stateTimer)
                {
                    // Check if algorithm is done
                    if (this.algorithm.IsDone())
                    {
                        // The algorithm is checked only here, after a full ITI, so the last
                        // submitted trial still gets its interval and feedback time.
                        var outputs = this.assessment.PopulateOutputs(this.scriptContext);
                        LogManager.LogAssessment(this.assessmentName, this.taskStartTime, outputs, this.scriptContext.Serialize(), null);
                        PlayerData.Save();
                        this.newTaskState = TaskState.Menu;
                        ContinuousClipPlayer.Stop();
                    }
                    else if (this.stim.AllSoundsReady)
                    {
                        // A build error quits the task and shows the report. Clearing errorReport
                        // keeps the dialog from reappearing on a later frame.
                        if (!string.IsNullOrEmpty(this.stim.errorReport))
                        {
                            this.ConfirmQuit();
                            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", this.stim.errorReport);
                            this.stim.errorReport = null;
                            return;
                        }
                        else if (this.stim.cachedExceptions.Count > 0) return;
                        
                        // Only the first clip of the built set is played.
                        this.stimulus = this.stim.GetClips().First();
                        this.newTaskState = TaskState.Stimulus;
                    }
                    else
                        this.newTaskState = TaskState.AwaitingStimulus;
                }
                break;
            // Repeats the readiness and error checks of the ITI branch, with no timer.
            case TaskState.AwaitingStimulus:
                if (this.stim.AllSoundsReady)
                {
                    if (!string.IsNullOrEmpty(this.stim.errorReport))
                    {
                        this.ConfirmQuit();
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", this.stim.errorReport);
                        this.stim.errorReport = null;
                        return;
                    }
                    else if (this.stim.cachedExceptions.Count > 0) return;

                    this.stimulus = this.stim.GetClips().First();
                    this.newTaskState = TaskState.Stimulus;
                }
                break;
            case TaskState.Stimulus:
                // Playback ending is the only way into AwaitingResponse.
                if (!this.clipPlayer.IsPlaying)
                    this.newTaskState = TaskState.AwaitingResponse;
                break;
            case TaskState.Menu:
                break;// Menu is directly manipulated and is a transient state. 
            case TaskState.AwaitingResponse:
                break;// Nothing to do while waiting for a response because inputs are processed from the buttons.
            default:
                Debug.LogError($"Unexpected {nameof(TaskState)}: {this.taskState}");
                break;
        }
        // A transition requested in this frame is applied at once rather than on the next frame.
        if (this.newTaskState != TaskState.MAX)
            this.HandleTaskTransition();
    }

    /// <summary>
    /// Runs the entry actions for the requested state, then commits it and resets newTaskState to
    /// MAX. For example, ITI requested by Submit disables submit, starts building the next stimulus
    /// and arms the timer.
    /// </summary>
    public void HandleTaskTransition()
    {
        // A quit overrides whatever transition was pending.
        if (this.quitting) this.newTaskState = TaskState.Menu;
        switch (this.newTaskState)
        {
            case TaskState.Menu:
                // The Menu case commits the state itself because it returns before the shared
                // commit at the end.
                this.taskState = this.newTaskState;
                this.newTaskState = TaskState.MAX;
                if (this.quitting)
                {
                    this.quitting = false;
                    BatteryManager.AbortBattery();
                    return;
                }
                else { BatteryManager.AdvanceBatteryStage(); return; }// Stop all reprocessing.

            case TaskState.ITI:
                this.submitButton.interactable = false;
                // Starts the asynchronous build of the next stimulus during the interval, so it
                // may be ready when the timer expires.
                this.stim.BuildSet(this.trialSet);
                // Example: with an interval of 1.5 at Time.time 10, stateTimer becomes 11.5.
                this.stateTimer = Time.time + (float)this.digitSequenceTask.InterTrialInterval;
                if (this.showParams) this.parameterDisplay.text = this.assessment.GetControlledParameterDisplay();
                break;
            case TaskState.Stimulus:
                this.feedbackText.gameObject.SetActive(false);
                this.presentationTime = Epoch.Time;
                // The length is read fresh for each trial, so the input cap and submit enabling
                // follow the current sequence.
                this.sequenceLength = this.digitSequenceRenderer.GetSequenceLength();
                if (this.interruptible) this.SetTaskButtonsInteractable(true);
                this.UpdateDisplay(this.interruptible);
                // The second argument is false here and in the Stop(false) calls; its meaning is
                // not shown.
                this.clipPlayer.PlayStream(this.stimulus, false);
                break;
            case TaskState.AwaitingResponse:
                // In interruptible mode the buttons and display were already enabled on entering
                // Stimulus.
                if (this.interruptible) break; // If interruptible we already handled this transition.
                this.SetTaskButtonsInteractable(true);
                this.UpdateDisplay(true);
                break;
            // No entry action; Update polls stim.AllSoundsReady until the build completes.
            case TaskState.AwaitingStimulus: break;// Because a stimulus build is involved and asynchronous, once the proper state is set we can wait for that to complete.
            default:
                Debug.LogError($"Unexpected {nameof(TaskState)}: {this.newTaskState}");
                break;
        }
        this.taskState = this.newTaskState;
        this.newTaskState = TaskState.MAX;
    }

    /// <summary>
    /// Must be called before the panel's Update has real work. It fills every field the state
    /// machine and the handlers read.
    /// </summary>
    public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;

        // Works on the object returned by Clone, not on assessmentInfo itself.
        this.assessment = assessmentInfo.Clone();
        this.assessment.InitializeParameters(scriptContext);
        this.digitSequenceTask = this.assessment.TaskConfiguration as IDigitSequenceTask;
        // Runs before the type check, so the localized texts are applied even when the task type
        // is rejected.
        this.ApplyConfiguration();
        if (this.digitSequenceTask == null)
        {
            // With the wrong task type, the dialog's callback advances the battery and
            // newTaskState stays MAX, so Update stays idle.
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.OK, 
                "Unknown Failure", 
                $"{nameof(DigitSequenceEngine)} received inappropriate Stimulus type.  Report to developer.", 
                (_) => BatteryManager.AdvanceBatteryStage()
            );
            return;
        }

        this.stim = this.assessment.StimulusCollection.ConstructSound(1);
        // The renderer supplies each trial's sequence, its length and the correctness check.
        this.digitSequenceRenderer = this.stim.GetDigitSequenceRenderer();
        this.digitSequenceRenderer.digitLanguage = this.digitSequenceTask.DigitLanguage;

        this.assessment.InitializeScripts(scriptContext);
        this.algorithm = this.digitSequenceTask.GetAlgorithm();
        // The algorithm is initialized with this fixed value before any SubmitTrialResult call.
        this.algorithm.Initialize(0.002976190476190476);

        this.assessment.InitializeAssessment();
        this.trialNum = 0;
        this.taskStartTime = Epoch.Time;
        this.assessmentName = this.assessment.Name;
        // Example: with no name and stimulus titles A and B, the name becomes Custom_A_B before
        // being sanitized for use as a file name.
        if (string.IsNullOrEmpty(this.assessmentName))
            this.assessmentName = "Custom_" + string.Join("_", this.assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
        this.assessmentName = FilePath.SanitizeForFilename(this.assessmentName, ' ', "CustomAssessment");
        // The log is created once per assessment; SubmitButtonPressed appends one JSON object per
        // trial.
        this.trialLog = LogManager.CreateNewAssessmentLogFile(this.assessmentName, TaskType.DigitSequence, this.assessment, this.scriptContext.Serialize());

        // Begin in non-task state, inter-trial-interval, awaiting first stimulus
        this.newTaskState = TaskState.ITI;

        // Configure UI
        this.showParams = this.assessment.TestingFeatures.GetDisplayParameters();
        // Controls whether SubmitButtonPressed shows the configured correct or incorrect text.
        this.showFeedback = this.assessment.TestingFeatures.GetDisplayFeedback();
        this.parameterDisplay.gameObject.SetActive(this.showParams);
        if (this.showParams) this.parameterDisplay.text = this.assessment.GetControlledParameterDisplay();
        this.interruptible = this.digitSequenceTask.Interruptible;
        this.inputDisplay.text = "";
        this.feedbackText.gameObject.SetActive(false);
        // Buttons stay disabled until the first stimulus starts or ends.
        this.SetTaskButtonsInteractable(false);

        // Arm
        this.stim.BuildSet(this.trialSet);
    }

    /// <summary>
    /// Quitting only happens on OK; CANCEL leaves the task running untouched.
    /// </summary>
    private void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_CANCEL, "Confirm Quit", "Are you sure you want to quit the current battery?", (response) => 
        { 
            switch (response)
            {
                case ModalDialog.Response.OK:     this.ConfirmQuit(); break;
                case ModalDialog.Response.CANCEL: break;
                default:
                    Debug.LogError($"Unexpected {nameof(ModalDialog.Response)}: {response}");
                    break;
            }
        });
    }

    /// <summary>
    /// Stops audio at once and only raises the flag; the abort itself happens on the next Update.
    /// </summary>
    private void ConfirmQuit()
    {
        this.clipPlayer.Stop(false);
        ContinuousClipPlayer.Stop();
        this.quitting = true;
    }

    /// <summary>
    /// Delete needs at least one digit, and submit needs exactly sequenceLength digits. For
    /// example, length 4 with 3 entered leaves submit disabled.
    /// </summary>
    private void SetTaskButtonsInteractable(bool interactable)
    {
        for (var i = 0; i < this.numberButtons.Length; i++)
            this.numberButtons[i].interactable = interactable;
        this.deleteButton.interactable = interactable && this.input.Count > 0;
        this.submitButton.interactable = interactable && this.input.Count == this.sequenceLength;
    }

    /// <summary>
    /// Disables submit first, so a second press cannot log the same trial twice.
    /// </summary>
    private void SubmitButtonPressed()
    {
        this.submitButton.interactable = false;
        var correct = this.digitSequenceRenderer.VerifyTarget(this.input);

        // Targets, the edited response, the raw key history and its times are all logged, so
        // corrections can be reconstructed from the log.
        var jsonTarget = new JsonArray(this.digitSequenceRenderer.GetSequence().Select(x => new JsonValue(x)));
        var jsonResponse = new JsonArray(this.input.Select(x => new JsonValue(x)));
        var jsonAllInput = new JsonArray(this.allInput.Select(x => new JsonValue(x)));
        var jsonInputTimes = new JsonArray(this.inputTimes.Select(x => new JsonValue(x)));

        this.trialLog.LogJsonObject(new JsonObject
        {
            { "Trial", this.trialNum },
            { "Targets", jsonTarget },
            { "Responses", jsonResponse },
            { "AllInputs", jsonAllInput },
            { "CorrectResponse", correct },
            { "PresentationTime", this.presentationTime },
            { "InputTimes", jsonInputTimes },
            { "Parameters", this.assessment.GetLoggedParameters() },
        });

        if (this.showFeedback)
        {
            this.feedbackText.gameObject.SetActive(true);
            // configurationOptions is set in BeginTask through ApplyConfiguration, so it is
            // available here.
            this.feedbackText.text = correct ? this.configurationOptions.FeedbackCorrectText : this.configurationOptions.FeedbackIncorrectText;
        }

        // Inter trial interval
        this.clipPlayer.Stop(false);// Cut off the sound early if interruptible.
        // The lists are cleared only after logging, since the log reads them.
        this.input.Clear();
        this.allInput.Clear();
        this.inputTimes.Clear();
        // The result is reported after logging; IsDone is next checked when the following ITI
        // timer expires.
        this.algorithm.SubmitTrialResult(correct);
        this.trialNum++;
        this.SetTaskButtonsInteractable(false);
        // The ITI transition also rebuilds the stimulus and disables submit.
        this.newTaskState = TaskState.ITI;
    }

    /// <summary>
    /// Shows the entered digits plus underscores for the remaining slots. For example, input 3, 7
    /// with length 4 shows "3 7 _ _". It shows an empty string when not interactive or before the
    /// length is known.
    /// </summary>
    private void UpdateDisplay(bool interactable)
    {
        if (interactable && this.sequenceLength != -1)
            this.inputDisplay.text = string.Join(" ", this.input.Select(x => x.ToString()).Concat(Enumerable.Repeat("_", this.sequenceLength - this.input.Count)));
        else
            this.inputDisplay.text = "";
    }

    private void NumberButtonPressed(int number)
    {
        // Digits past the sequence length are dropped from the response but still recorded in
        // allInput and inputTimes.
        if (this.input.Count < this.sequenceLength) this.input.Add(number);
        this.allInput.Add(number);
        this.inputTimes.Add(Epoch.Time);
        this.UpdateDisplay(true);
        this.deleteButton.interactable = this.input.Count > 0;
        this.submitButton.interactable = this.input.Count == this.sequenceLength;
    }
    private void DeleteButtonPressed()
    {
        // Delete is recorded as -1 even when there is nothing to remove.
        this.allInput.Add(-1);
        this.inputTimes.Add(Epoch.Time);
        if (this.input.Count > 0) this.input.RemoveAt(this.input.Count - 1);
        this.UpdateDisplay(true);
        this.deleteButton.interactable = this.input.Count > 0;
        this.submitButton.interactable = this.input.Count == this.sequenceLength;
    }

    public override void FocusAcquired()
    {
    }

    /// <summary>
    /// Clears per-run data and drops references, so BeginTask must run again before the panel can
    /// be used. It calls Cleanup on assessment, which BeginTask sets.
    /// </summary>
    public override void FocusLost()
    {
        this.input.Clear();
        this.allInput.Clear();
        this.inputTimes.Clear();
        this.clipPlayer.Clear();
        ContinuousClipPlayer.Clear();
        this.assessment.Cleanup();
        this.trialLog = null;
        this.stimulus = null;
        this.stim = null;
        this.assessment = null;
        this.algorithm = null;
        this.digitSequenceTask = null;
    }

    private void ApplyConfiguration()
    {
        // Loads the text settings for this stage; the texts are applied to the localized
        // components on the parameter display, submit and quit.
        this.configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();
        this.parameterDisplay.GetComponent<LocalizedText>().SetText(this.configurationOptions.ParameterDisplayText);
        this.submitButton.GetComponent<LocalizedButton>().SetText(this.configurationOptions.SubmitButtonText);
        this.quitButton.GetComponent<LocalizedButton>().SetText(this.configurationOptions.QuitButtonText);
    }

    /// <summary>
    /// Each string option is declared with a display title and a default text.
    /// </summary>
    [PropertyChoiceTitle("Digit Sequence Options", "DigitSequenceOptions")]
    [StringFieldDisplay(nameof(ParameterDisplayText), "Parameter Display Text", "Parameters")]
    [StringFieldDisplay(nameof(FeedbackCorrectText), "Feedback Correct Text", "Correct")]
    [StringFieldDisplay(nameof(FeedbackIncorrectText), "Feedback Incorrect Text", "Incorrect")]
    [StringFieldDisplay(nameof(SubmitButtonText), "Submit Button Text", "Submit")]
    [StringFieldDisplay(nameof(QuitButtonText), "Quit Button Text", "Quit")]
    public class ConfigurationOptions : CommonPropertyGroup, Stimuli.IBatteryStageConfiguration
    {
        /// <summary>
        /// A fixed stage name that this configuration reports to its interface.
        /// </summary>
        public string BatteryStageName => "Digit Sequence";
        [DisplayInputField(nameof(ParameterDisplayText))]
        public string ParameterDisplayText { get; set; }
        [DisplayInputField(nameof(FeedbackCorrectText))]
        public string FeedbackCorrectText { get; set; }
        [DisplayInputField(nameof(FeedbackIncorrectText))]
        public string FeedbackIncorrectText { get; set; }
        [DisplayInputField(nameof(SubmitButtonText))]
        public string SubmitButtonText { get; set; }
        [DisplayInputField(nameof(QuitButtonText))]
        public string QuitButtonText { get; set; }
    }
}
