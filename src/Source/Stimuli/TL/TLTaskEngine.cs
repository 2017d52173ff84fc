/*
 * Runs one timed two-choice visual task inside a battery panel. It builds a ring of peripheral
 * stimulus slots, then per trial fills each slot with a color, offset and rotation, with one slot
 * chosen as the target. BeginTask sets everything up and queues the ITI state. From there, Update
 * walks a state machine through fixation, presentation, masking, a response window, feedback and
 * the inter-trial interval. Each trial is logged and its correctness is fed to the adaptive
 * algorithm. When the algorithm reports done, or the user confirms quit, control returns to the
 * BatteryManager and FocusLost destroys the objects built for the assessment.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using TMPro;

using DG.Tweening;

using LightJson;
using LightJson.Serialization;

using RALNOFEN.Extensions;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Panels;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Stimuli.PL;
using Stimuli.PL.TL;

using PL;
using PL.Periphery;
using static PL.TL.TLTaskEngine;

namespace PL.TL
{
    /// <summary>
    /// Acts as a panel driven by the battery. Every task-specific object is rebuilt in BeginTask
    /// and torn down in FocusLost, apart from the two response-button stimuli created once in
    /// Awake.
    /// </summary>
    public class TLTaskEngine : LinearModePanel
    {
        // Enums
        private enum PickModifier
        {
            /// <summary>
            /// Each slot's color and offset are derived from one per-trial starting pair by
            /// applying one of these modifiers. MAX is not a modifier; it is used as the count of
            /// real values when filling the selection bag.
            /// </summary>
            Preserve,
            FlipBoth,
            FlipOffset,
            FlipColor,
            MAX
        }
        /// <summary>
        /// Declaration order is the trial order, because Update and ResponseClicked advance with
        /// taskState + 1, so reordering members changes the flow. MAX doubles as the "no pending
        /// transition" marker for newTaskState.
        /// </summary>
        public enum TaskState
        {
            Menu,
            InitialFixation,
            Presentation,
            PostPresentationBlank,
            Mask,
            PostMaskBlank,
            ResponseWindow,
            PostResponseBlank,
            Feedback,
            ITI,
            /// <summary>
            /// Never held as taskState: its transition handler always jumps on to InitialFixation
            /// or Menu in the same call.
            /// </summary>
            Loopback,
            MAX
        }

       // Unity Boilerplate
        #region Unity Boilerplate
        
        // Engine References
        [Header("Engine References")]
        [SerializeField]
        private RALNOFENClipPlayer clipPlayer;

        // Task Displays
        [Header("Task Displays")]
        [SerializeField]
        private Text parameterDisplay;
        [SerializeField]
        private RectTransform stimulusContainer;

        // Fixation Images
        [Header("Fixation Images")]
        [SerializeField]
        private GameObject fixationCross;
        [SerializeField]
        private GameObject fixationBullseye;
        [SerializeField]
        private GameObject fixationPoint;
        [SerializeField]
        private GameObject fixationTarget;

        // Feedback Images
        [Header("Feedback Images")]
        [SerializeField]
        private UnityEngine.UI.Image happyEmoticon;
        [SerializeField]
        private Image sadEmoticon;
        [SerializeField]
        private Image solidCircle;
        [SerializeField]
        private RectTransform feedbackGaborZone;

        // Control Elements
        [Header("Control Elements")]
        [SerializeField]
        private Button quitButton;

        [SerializeField]
        private Button leftButton;
        [SerializeField]
        private Button rightButton;

        [SerializeField]
        private Button leftStimButton;
        [SerializeField]
        private Button rightStimButton;

        [SerializeField]
        private Text leftButtonText;
        [SerializeField]
        private Text rightButtonText;

        /// <summary>
        /// Registers each text button together with its matching stimulus button and a pair of
        /// keys, so both routes call ResponseClicked with the same position.
        /// </summary>
        ButtonModifier mod;

        // Prefabs
        [Header("Prefabs")]
        [SerializeField]
        private GameObject circlePrefab;
        [SerializeField]
        private GameObject tlStimulusTemplate;
        [SerializeField]
        private GameObject tlMaskerTemplate;
        
        #endregion

        // Private Fields
        #region Private Fields

        // Trial configuration
        private FixationType fixationType = FixationType.MAX;
        /// <summary>
        /// MAX marks "not configured yet"; BeginTask replaces these four with the values from the
        /// task parameters.
        /// </summary>
        private ResponseType responseType = ResponseType.MAX;
        private VisualFeedbackType visualFeedback = VisualFeedbackType.MAX;
        private AuditoryFeedbackType auditoryFeedback = AuditoryFeedbackType.MAX;

        /// <summary>
        /// Set by ConfirmQuit. It makes the next Update force a transition to Menu and abort the
        /// battery instead of advancing it.
        /// </summary>
        private bool quitting = false;

        /// <summary>
        /// When true, the response buttons for the configured response type stay visible all the
        /// time, and only their interactability follows the response window.
        /// </summary>
        private bool alwaysShowResponseButtons;

        // Logging
        private GeneralPartLog trialLog;
        /// <summary>
        /// Timestamps come from Epoch.Time and are written into each trial's log entry; -1 means
        /// the moment has not been recorded.
        /// </summary>
        private double taskStartTime = -1;
        private double fixationTime = -1;
        private double presentationTime = -1;
        private double hiddenTime = -1;
        private double maskTime = -1;
        private double maskHiddenTime = -1;
        private double responseTime = -1;
        /// <summary>
        /// 0 for the left choice, 1 for the right; set by PopulateStimulusSet from the task's
        /// expected response.
        /// </summary>
        private int targetResponse = -1;
        /// <summary>
        /// Index into stimuli and stimulusSet of the slot holding the target for the current trial.
        /// </summary>
        private int targetPosition = -1;
        /// <summary>
        /// Stays -1 when the response window times out without a click. Because lastTrialCorrect is
        /// reset to false in ITI, a timed-out trial is logged and submitted as incorrect.
        /// </summary>
        private int response = -1;
        private bool lastTrialCorrect;
        /// <summary>
        /// Counts correct trials in Counting auditory feedback to pick the next tone; reset in
        /// BeginTask.
        /// </summary>
        private int hitCount;

        private string assessmentName = "";

        //Parameters
        private bool showParams;

        private PLAssessmentInfo assessment;
        /// <summary>
        /// The task configuration cast out of the cloned assessment; null after FocusLost.
        /// </summary>
        private ITLTask tlTaskParameters;
        /// <summary>
        /// Adaptive procedure that receives one correct/incorrect result per trial in Feedback and
        /// decides in Loopback whether the assessment is done.
        /// </summary>
        private IBinaryOutcomeAlgorithm algorithm;
        private GlobalRuntimeContext scriptContext;

        // Trial setup
        private PeripheryCircle[] stimulusCircles;
        private TLStimulus[] stimuli;
        private TLMaskStimulus[] maskers;
        /// <summary>
        /// Holds one modifier per slot, cycling through the four real values by slot index; it is
        /// reset and drawn from once per slot on every trial.
        /// </summary>
        private DepletableBag<PickModifier> selectionBag;
        /// <summary>
        /// Per slot: Item1 is the offset, Item2 the rotation in degrees, Item3 the color (0 or 1).
        /// The same array feeds ShowStimuli and SerializeStimuli.
        /// </summary>
        private (float, float, float)[] stimulusSet;
        private PeripheryCircle centerCircle;
        /// <summary>
        /// Copy of the target shown in the feedback zone when visual feedback is Stimulus.
        /// </summary>
        private TLStimulus feedbackStim;
        /// <summary>
        /// Shows color 1 inside the left stimulus button and is paired with response 0;
        /// rightStimulus shows color 0 and pairs with response 1.
        /// </summary>
        private TLStimulus leftStimulus;
        private TLStimulus rightStimulus;

        private int trialNum;
        /// <summary>
        /// The state whose timer is currently running.
        /// </summary>
        private TaskState taskState;
        /// <summary>
        /// Pending transition, consumed and reset to MAX by HandleTaskTransition.
        /// </summary>
        private TaskState newTaskState;
        /// <summary>
        /// Absolute Time.time deadline for the current state; Update advances once Time.time passes
        /// it.
        /// </summary>
        private float stateTimer;

        #endregion

        #region Unity Methods

        /// <summary>
        /// Runs once per panel instance. It wires the controls and builds the two response-button
        /// stimuli that persist across assessments, since SetUpStimuli only updates their features.
        /// </summary>
        private void Awake()
        {
            // Setup initial state
            taskState = TaskState.Menu;
            newTaskState = TaskState.MAX;
            trialNum = 0;

            quitButton.onClick.AddListener(QuitButtonPressed);

            // Remove quit button if participant is locked
            if (PlayerData.GlobalData.IsLocked)
            {
                quitButton.gameObject.SetActive(false);
            }

            // Make sure various fixation images are disabled
            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);

            // Positions are 0 for left and 1 for right, matching the targetResponse encoding.
            leftButton.onClick.AddListener(() => ResponseClicked(0));
            leftStimButton.onClick.AddListener(() => ResponseClicked(0));
            rightButton.onClick.AddListener(() => ResponseClicked(1));
            rightStimButton.onClick.AddListener(() => ResponseClicked(1));

            // Setup initial response stimuli
            leftStimulus = GameObject.Instantiate(tlStimulusTemplate, leftStimButton.transform, false).GetComponent<TLStimulus>();
            // Zero sizeDelta with anchors 0.2 to 0.8 makes each button stimulus fill the middle
            // 60% of its button in both directions.
            leftStimulus.RectTransform.sizeDelta = new Vector2(0, 0);
            leftStimulus.RectTransform.anchorMin = new Vector2(0.2f, 0.2f);
            leftStimulus.RectTransform.anchorMax = new Vector2(0.8f, 0.8f);
            leftStimulus.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            leftStimulus.RectTransform.localPosition = Vector2.zero;
            // Arguments are color, offset, rotation and bar width, the same order used for
            // feedbackStim. The width of 5 is replaced by the configured line thickness in
            // SetUpStimuli.
            leftStimulus.SetFeatures(1, 0, 0, 5);

            rightStimulus = GameObject.Instantiate(tlStimulusTemplate, rightStimButton.transform, false).GetComponent<TLStimulus>();
            rightStimulus.RectTransform.sizeDelta = new Vector2(0, 0);
            rightStimulus.RectTransform.anchorMin = new Vector2(0.2f, 0.2f);
            rightStimulus.RectTransform.anchorMax = new Vector2(0.8f, 0.8f);
            rightStimulus.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            rightStimulus.RectTransform.localPosition = Vector2.zero;
            rightStimulus.SetFeatures(0, 0, 0, 5);

            if (PlayerData.GlobalData.IsLocked)
            {
                quitButton.gameObject.SetActive(false);
            }

            // Added at runtime, so each Awake creates a fresh ButtonModifier on this GameObject.
            mod = gameObject.AddComponent<ButtonModifier>();

            mod.MakeButton(
                leftButton,
                leftStimButton,
                () => ResponseClicked(0), new KeyCode[] { KeyCode.LeftArrow, KeyCode.A });

            mod.MakeButton(
                rightButton, 
                rightStimButton, 
                () => ResponseClicked(1), new KeyCode[] { KeyCode.RightArrow, KeyCode.D });
        }

        /// <summary>
        /// Transitions are applied one step per call. A pending transition, from a click, BeginTask
        /// or quitting, is handled before any timer is checked, so a state's timer is never
        /// evaluated on the frame its transition is still queued.
        /// </summary>
        private void Update()
        {
            // Short circuit if we are transitioning to a new task state
            if (quitting || newTaskState != TaskState.MAX)
            {
                // Returning here skips the timer check, so a click during ResponseWindow is
                // processed before the window's own deadline could also fire.
                HandleTaskTransition();
                return;
            }

            // State Machine
            switch (taskState)
            {
                // Every timed state advances to the next enum member when its deadline passes.
                // ResponseWindow takes this path on timeout, leaving response at -1.
                case TaskState.InitialFixation:
                case TaskState.Presentation:
                case TaskState.PostPresentationBlank:
                case TaskState.Mask:
                case TaskState.PostMaskBlank:
                case TaskState.ResponseWindow:
                case TaskState.PostResponseBlank:
                case TaskState.Feedback:
                case TaskState.ITI:
                    // Timers to incrementally advance the task
                    if (Time.time > stateTimer)
                    {
                        // Depends on TaskState declaration order. From ITI this yields Loopback,
                        // which then redirects to InitialFixation or Menu.
                        newTaskState = taskState + 1;
                    }
                    break;

                // Nothing to do while waiting in the menu
                case TaskState.Menu:
                    break;

                default:
                    Debug.LogError($"Unexpected TaskState: {taskState}");
                    break;
            }

            // Applies a transition produced by a timer in the same frame rather than waiting a
            // frame.
            if (newTaskState != TaskState.MAX)
            {
                HandleTaskTransition();
            }
        }

        /// <summary>
        /// Enters newTaskState by running its entry actions and arming stateTimer. A state with a
        /// zero duration jumps with goto straight into the next state's entry code, so several
        /// states can be passed in one call. For example, with PostPresentationBlankDuration 0 and
        /// MaskDuration 0, leaving Presentation runs PostPresentationBlank, Mask and PostMaskBlank
        /// in one call, and taskState ends as PostMaskBlank.
        /// </summary>
        public void HandleTaskTransition()
        {
            // If Quitting, always transition to the Menu State
            if (quitting)
            {
                // Quitting overrides whatever transition was pending, including one raised
                // mid-trial.
                newTaskState = TaskState.Menu;
            }

            switch (newTaskState)
            {
                // Tell the BatteryManager that this task is done
                case TaskState.Menu:

                    // Menu returns early, so it commits the state itself rather than through the
                    // assignments at the end of the method.
                    taskState = newTaskState;
                    newTaskState = TaskState.MAX;

                    // Quitting is cleared here so that a later BeginTask on this panel starts
                    // without an immediate abort.
                    if (quitting)
                    {
                        quitting = false;
                        BatteryManager.AbortBattery();
                    }
                    else
                    {
                        BatteryManager.AdvanceBatteryStage();
                    }
                    
                    return;

                // Prep for a new trial
                case TaskState.InitialFixation:
                    // Prepare the next trial
                    assessment.PrepareTrial();

                    // Timer setup
                    float fixationDuration = (float)tlTaskParameters.InitialFixationDuration;
                    // InitialFixation also prepares the trial: the assessment is prepared first,
                    // then fixation is shown and the stimulus set is generated while stimuli stay
                    // hidden.
                    stateTimer = Time.time + fixationDuration;

                    // Show fixation
                    fixationTime = Epoch.Time;
                    ShowFixation(true);

                    // Set up and show stimuli
                    PopulateStimulusSet();

                    // With no fixation time, presentation starts in the same call, so the fixation
                    // image and the stimuli appear together.
                    if (fixationDuration == 0)
                    {
                        newTaskState = TaskState.Presentation;
                        goto case TaskState.Presentation;
                    }

                    break;

                // Stimuli prresentation
                case TaskState.Presentation:
                    // Presentation has no zero-duration shortcut. A duration of 0 sets the
                    // deadline to the current Time.time, and because Update compares with a strict
                    // greater-than, the stimuli stay up until the next frame.
                    presentationTime = Epoch.Time;
                    stateTimer = Time.time + (float)tlTaskParameters.PresentationDuration;
                    ShowStimuli(true);

                    break;

                // Mask presentation
                case TaskState.Mask:
                    float maskDuration = (float)tlTaskParameters.MaskDuration;
                    stateTimer = Time.time + maskDuration;
                    ShowMasks(true);
                    maskTime = Epoch.Time;

                    // With no mask time the masks are shown and hidden again within this call, so
                    // they never render, but maskTime and maskHiddenTime are still recorded.
                    if (maskDuration == 0)
                    {
                        newTaskState = TaskState.PostMaskBlank;
                        goto case TaskState.PostMaskBlank;
                    }

                    break;

                case TaskState.PostMaskBlank:
                    float postMaskDuration = (float)tlTaskParameters.PostMaskDuration;
                    stateTimer = Time.time + postMaskDuration;
                    // Fixation is hidden together with the masks, so the response window that
                    // follows has no fixation image.
                    ShowFixation(false);
                    ShowMasks(false);
                    maskHiddenTime = Epoch.Time;

                    if (postMaskDuration == 0)
                    {
                        newTaskState = TaskState.ResponseWindow;
                        goto case TaskState.ResponseWindow;
                    }

                    break;

                case TaskState.PostPresentationBlank:
                    // Recorded before the skip check, so hiddenTime is logged even when the blank
                    // lasts zero seconds.
                    hiddenTime = Epoch.Time;
                    float postPresentationDuration = (float)tlTaskParameters.PostPresentationBlankDuration;
                    stateTimer = Time.time + postPresentationDuration;
                    ShowStimuli(false);

                    if (postPresentationDuration == 0)
                    {
                        newTaskState = TaskState.Mask;
                        goto case TaskState.Mask;
                    }

                    break;

                // Wait for response input
                case TaskState.ResponseWindow:
                    // Buttons become interactable here and are disabled again either by
                    // ResponseClicked or by ShowResponses(false) on entering PostResponseBlank.
                    stateTimer = Time.time + (float)tlTaskParameters.ResponseWindowDuration;
                    ShowResponses(true);

                    break;

                // Response made; logic has been processed whereever the response was made
                case TaskState.PostResponseBlank:
                    ShowResponses(false);

                    float postResponseBlankDuration = (float)tlTaskParameters.PostResponseBlankDuration;

                    // The deadline is set only after the zero check, because on a skip the
                    // Feedback case arms its own timer.
                    if (postResponseBlankDuration == 0)
                    {
                        newTaskState = TaskState.Feedback;
                        goto case TaskState.Feedback;
                    }

                    stateTimer = Time.time + postResponseBlankDuration;

                    break;

                // Feedback
                case TaskState.Feedback:
                    // Log trial
                    trialLog.LogJsonObject(
                        new JsonObject()
                            .Add("Trial", trialNum)
                            .Add("TargetPosition", targetPosition)
                            .Add("TargetResponse", targetResponse)
                            .Add("Response", response)
                            .Add("Correct", lastTrialCorrect)
                            .Add("FixationTime", fixationTime)
                            .Add("PresentationTime", presentationTime)
                            .Add("HiddenTime", hiddenTime)
                            .Add("MaskTime", maskTime)
                            .Add("MaskHiddenTime", maskHiddenTime)
                            .Add("ResponseTime", responseTime)
                            .Add("FeedbackTime", Epoch.Time)
                            .Add("Stimuli", SerializeStimuli())
                            .Add("Parameters", assessment.GetLoggedParameters()));

                    // The trial is logged before trialNum is incremented, so the first trial is
                    // written as Trial 0. The result is then submitted to the algorithm after
                    // logging, and feedback is shown using lastTrialCorrect, which was set by
                    // ResponseClicked or left false on a timeout.
                    ++trialNum;

                    // Update parameters
                    algorithm.SubmitTrialResult(lastTrialCorrect);

                    // Timer setup
                    stateTimer = Time.time + (float)tlTaskParameters.FeedbackDuration;

                    // Show feedback
                    ShowFeedback(true);

                    break;

                // Inter-Trial Interval
                case TaskState.ITI:
                    // ITI is also the first state after BeginTask. This is why BeginTask must run
                    // SetUpStimuli first: hiding Stimulus-type feedback touches feedbackStim.
                    ShowFeedback(false);
                    stateTimer = Time.time + (float)tlTaskParameters.InterTrialInterval;
                    // The per-trial response fields are reset here, so a timeout on the next trial
                    // is logged as -1 and counted as incorrect. The other timestamps are
                    // overwritten when their states run.
                    response = -1; // Reset response to avoid carryover effect
                    responseTime = -1;
                    lastTrialCorrect = false; // Reset to avoid carryover

                    if (showParams)
                    {
                        parameterDisplay.text = assessment.GetControlledParameterDisplay();
                    }

                    break;

                // Check to see if the assessment is over, if so -> Menu, else -> InitialFixation
                case TaskState.Loopback:
                    // Checked once per trial, after feedback, so the last submitted result decides
                    // whether another trial starts.
                    if (algorithm.IsDone())
                    {
                        // Log assessment as complete
                        LogManager.LogPLAssessment(assessmentName, PLTaskType.TLTask, taskStartTime, assessment.PopulateOutputs(scriptContext), scriptContext.Serialize());

                        // Save the global participant data
                        PlayerData.Save();

                        // Finishing takes the same Menu path as quitting but with quitting false,
                        // so the battery advances instead of aborting.
                        newTaskState = TaskState.Menu;
                        goto case TaskState.Menu;
                    }
                    else
                    {
                        // Go back to the beginning of the task cycle
                        newTaskState = TaskState.InitialFixation;
                        // Starting the next trial from here means the ITI deadline is the only
                        // wait between feedback and the next fixation.
                        goto case TaskState.InitialFixation;
                    }

                default:
                    Debug.LogError($"Unexpected TaskState: {newTaskState}");
                    break;
            }

            // Shared exit for every case that breaks. States reached by goto are committed here as
            // the final state of the chain, not the one originally requested.
            taskState = newTaskState;
            newTaskState = TaskState.MAX; // We need the Handle...() call to be idempotent - this has no longer state to move on to until it is set again
        }

        #endregion

        #region Battery API

        // This is how the BatteryPanelManager tells us to get started
        public void BeginTask(PLAssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
        {
            // Entry point called by the battery. The order matters: parameters are initialized
            // before the cast, scripts before the algorithm, and SetUpStimuli last, so the
            // geometry uses the final configuration. Nothing advances until the next Update picks
            // up the queued ITI state.
            this.scriptContext = scriptContext;

            // We hold a reference to an InitializedPLAssessmentInfo created by BeginPLDriver, this method
            // only appears to TLTaskEngine to receive predefined Task Parameters, but is technically receiving
            // a copy of all properties that were set in the INI if they pertain to the TLTask.
            // 
            // It is a _copy_, so we will work on a copy here. This copy will also be initialized as TLTask requires,
            // but that would cause it impact the validity of the stored, original copy in BeginPLDriver, so we work
            // on a copy.
            this.assessment = assessmentInfo.Clone();

            // Initializes the clone, not the caller's instance, so the stored assessment is
            // untouched.
            assessment.InitializeParameters(scriptContext);

            //Gets passed as object, cast the types back.
            tlTaskParameters =
                assessment.PLTaskConfiguration as ITLTask;

            // Make sure we got what we expected
            if (tlTaskParameters == null)
            {
                // On a wrong configuration type nothing else is set up. Dismissing the dialog
                // moves the battery on without any trial running.
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Unknown Failure", "TLTask received inappropriate Task Parameters type.  Report to developer.",
                    response => BatteryManager.AdvanceBatteryStage());

                return;
            }

            // Initialize scripts
            assessment.InitializeScripts(scriptContext);

            //Initialize the algorithm
            // 50% chance is the default baseline
            algorithm = tlTaskParameters.GetAlgorithm();
            // The algorithm starts from a 0.5 baseline, matching a two-choice guess rate.
            algorithm.Initialize(0.5);


            // Initialize assessment levels
            assessment.InitializeAssessment();

            // Counters are reset here rather than in Awake, because the same panel runs several
            // assessments.
            trialNum = 0;
            hitCount = 0;
            taskStartTime = Epoch.Time;
            assessmentName = assessment.Name;

            // An empty name falls back to "CustomTLTask", and sanitizing also uses that fallback,
            // so the log file always has a usable name.
            if (string.IsNullOrEmpty(assessmentName)) assessmentName = "CustomTLTask";

            assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomTLTask");

            // Create log file
            trialLog = LogManager.CreateNewAssessmentLogFile(assessmentName, PLTaskType.TLTask, assessment, scriptContext.Serialize());

            // Queued rather than entered directly. Update handles it on the next frame, showing
            // the parameter display and arming the ITI timer before the first trial.
            newTaskState = TaskState.ITI;  // Initializes any ITI-related diagnostics, then starts the assessment (see: Update)

            showParams = assessment.PLTestingFeatures.GetDisplayParameters(); // Keep track of this for later
            fixationType = tlTaskParameters.FixationType;
            responseType = tlTaskParameters.ResponseType;
            visualFeedback = tlTaskParameters.VisualFeedbackType;
            auditoryFeedback = tlTaskParameters.AuditoryFeedbackType;
            alwaysShowResponseButtons = tlTaskParameters.AlwaysShowResponseButtons;

            // Do initial state setup in case display configuration has changed since last assessment
            parameterDisplay.gameObject.SetActive(showParams);

            if (showParams)
            {
                parameterDisplay.text = assessment.GetControlledParameterDisplay();
            }

            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);

            // Turn off response objects
            leftButton.interactable = false;
            rightButton.interactable = false;
            leftStimButton.interactable = false;
            rightStimButton.interactable = false;

            // Example: with AlwaysShowResponseButtons true and ResponseType Line, the text buttons
            // are shown but their labels are hidden. With Gabor, only the stimulus buttons appear.
            // With AlwaysShowResponseButtons false, all are hidden until the response window.
            var showResponseText = alwaysShowResponseButtons && (responseType == ResponseType.Line || responseType == ResponseType.Text);
            var showResponseGabors = alwaysShowResponseButtons && responseType == ResponseType.Gabor;

            leftButton.gameObject.SetActive(showResponseText);
            rightButton.gameObject.SetActive(showResponseText);
            leftStimButton.gameObject.SetActive(showResponseGabors);
            rightStimButton.gameObject.SetActive(showResponseGabors);

            // Labels follow the response type only; their parent buttons decide whether they are
            // actually seen.
            leftButtonText.gameObject.SetActive(responseType == ResponseType.Text);
            rightButtonText.gameObject.SetActive(responseType == ResponseType.Text);

            // Dynamically creates the stimulus mapping, populates objects in the containers so they are ready when needed
            SetUpStimuli();
        }


        /// <summary>
        /// Only a Yes answer starts quitting; the task keeps running while the dialog is open.
        /// </summary>
        private void QuitButtonPressed()
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?",
                response =>
                {
                    switch (response)
                    {
                        case ModalDialog.Response.Yes:
                            ConfirmQuit();
                            break;
                        case ModalDialog.Response.No:
                            break;
                        default:
                            Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                            break;
                    }
                });
        }

        /// <summary>
        /// Quitting is acted on in the next Update, which routes through HandleTaskTransition to
        /// Menu and BatteryManager.AbortBattery.
        /// </summary>
        private void ConfirmQuit()
        {
            clipPlayer.Stop();
            quitting = true;
        }

        #endregion

        #region Input Handling
        /// <summary>
        /// Handles both the on-screen buttons and the keys registered through mod. The result is
        /// stored, and the state is then advanced one step past the current one, which from
        /// ResponseWindow is PostResponseBlank.
        /// </summary>
        public void ResponseClicked(int position)
        {
            clipPlayer.Stop();

            // Disable the buttons until the next responseWindow
            mod.DisableAllButtons();

            // Set response and time and check whether correct
            // Get input pressed
            response = position;
            responseTime = Epoch.Time;
            // Correct only when the clicked side matches targetResponse, which was fixed by
            // PopulateStimulusSet for this trial.
            lastTrialCorrect = position == targetResponse;

            //Move to the next task state immediately
            newTaskState = taskState + 1;
        }
        #endregion

        #region TLTask Logic

        #region Stimulus Display

        // Show or hide the configured fixation type
        private void ShowFixation(bool show)
        {
            // Only the configured fixation image is touched; the others stay as BeginTask or
            // FocusAcquired left them.
            switch (fixationType)
            {
                case FixationType.Cross:
                    fixationCross.SetActive(show);
                    break;
                case FixationType.Bullseye:
                    fixationBullseye.SetActive(show);
                    break;
                case FixationType.Point:
                    fixationPoint.SetActive(show);
                    break;
                case FixationType.Target:
                    fixationTarget.SetActive(show);
                    break;
                case FixationType.None:
                    break;
                default:
                    Debug.LogError($"Unexpected FixationType: {fixationType}");
                    break;
            }
        }

        /// <summary>
        /// Masks reuse the slot objects, so showing them also sets slot-circle visibility, and
        /// hiding them hides every slot circle regardless of configuration.
        /// </summary>
        private void ShowMasks(bool show)
        {
            if (show)
            {
                // The Overlayed masker is built from the same offset, target and distractor
                // rotations and flip setting as the stimuli.
                var maskerConfig = tlTaskParameters.MaskerConfiguration;
                switch (maskerConfig)
                {
                    case MaskerConfiguration.Box:
                        for (int i = 0; i < stimuli.Length; ++i)
                        {
                            maskers[i].SetBoxFeatures((float)tlTaskParameters.LineThickness);
                            maskers[i].gameObject.SetActive(true);
                            stimulusCircles[i].CircleVisible = tlTaskParameters.ShowStimulusCircles;
                        }
                        break;
                    case MaskerConfiguration.Overlayed:
                        for (int i = 0; i < stimuli.Length; ++i)
                        {
                            maskers[i].SetOverlayedFeatures((float)tlTaskParameters.TOffset, (float)tlTaskParameters.GetRotation(true), (float)tlTaskParameters.GetRotation(false), tlTaskParameters.DistractorsFlipped, (float)tlTaskParameters.LineThickness);
                            maskers[i].gameObject.SetActive(true);
                            stimulusCircles[i].CircleVisible = tlTaskParameters.ShowStimulusCircles;
                        }
                        break;
                    case MaskerConfiguration.None:
                        for (int i = 0; i < stimuli.Length; ++i)
                        {
                            maskers[i].gameObject.SetActive(false);
                            stimulusCircles[i].CircleVisible = tlTaskParameters.ShowStimulusCircles;
                        }
                        break;
                    default:
                        Debug.LogError($"Unexpected MaskerConfiguration: {tlTaskParameters.MaskerConfiguration}");
                        // An unknown configuration is logged and then drawn as Box.
                        goto case MaskerConfiguration.Box;
                }
            }
            else
            {
                // This runs when entering PostMaskBlank, so the slot circles stay off through the
                // response window and the rest of the trial until the next presentation.
                for (int i = 0; i < stimuli.Length; ++i)
                {
                    maskers[i].gameObject.SetActive(false);
                    stimulusCircles[i].CircleVisible = false;
                }
            }
        }

        // Show or hide the Gabors and masks
        private void ShowStimuli(bool show)
        {
            // Stimuli read the values generated in InitialFixation, so PopulateStimulusSet must
            // have run for this trial first.
            if (show)
            {
                // Populate this trial's features and activate objects
                for (int i = 0; i < stimuli.Length; ++i)
                {
                    // Populate features
                    stimuli[i].SetFeatures(stimulusSet[i].Item3, stimulusSet[i].Item1, stimulusSet[i].Item2, (float)tlTaskParameters.LineThickness);
                    stimuli[i].gameObject.SetActive(true);

                    //Rendering of stimulus circles
                    stimulusCircles[i].CircleVisible = tlTaskParameters.ShowStimulusCircles;
                }
            }
            else
            {
                // Only the stimuli are hidden; the slot circles stay as set, so they remain
                // through the blank until masks are handled.
                for (int i = 0; i < stimuli.Length; ++i)
                {
                    stimuli[i].gameObject.SetActive(false);
                }
            }
        }

        // Show or hide the Gabors and masks and configure button interactability
        private void ShowResponses(bool show)
        {
            // Interactability always follows show, even when the buttons themselves stay visible
            // because of alwaysShowResponseButtons.
            leftButton.interactable = show;
            rightButton.interactable = show;
            leftStimButton.interactable = show;
            rightStimButton.interactable = show;

            switch (responseType)
            {
                case ResponseType.Text:
                case ResponseType.Line:
                    // Hiding happens only when both flags are false, so always-shown buttons are
                    // left on screen but inert outside the response window.
                    leftButton.gameObject.SetActive(alwaysShowResponseButtons || show);
                    rightButton.gameObject.SetActive(alwaysShowResponseButtons || show);
                    break;
                case ResponseType.Gabor:
                    leftStimButton.gameObject.SetActive(alwaysShowResponseButtons || show);
                    rightStimButton.gameObject.SetActive(alwaysShowResponseButtons || show);
                    break;
                default:
                    Debug.LogError($"Unexpected ResponseType: {responseType}");
                    // An unknown response type is logged and handled as Text.
                    goto case ResponseType.Text;
            }
        }

        /// <summary>
        /// Called with true on entering Feedback and with false on entering ITI. The visual part
        /// hides what it showed; the auditory part plays only when showing.
        /// </summary>
        private void ShowFeedback(bool show)
        {
            // Visual Feedback
            switch (visualFeedback)
            {
                case VisualFeedbackType.Stimulus:
                    if (show)
                    {
                        // Copies the target slot's current features, so the feedback image matches
                        // what was presented this trial.
                        TLStimulus targetStim = stimuli[targetPosition];
                        feedbackStim.SetFeatures(targetStim.Color, targetStim.Offset, targetStim.Rotation, targetStim.BarWidth);
                    }
                    feedbackStim.gameObject.SetActive(show);
                    break;
                case VisualFeedbackType.Color:
                    if (show)
                    {
                        // Green for a correct trial and red otherwise, including timeouts.
                        solidCircle.color = lastTrialCorrect ? Color.green : Color.red;
                    }
                    solidCircle.gameObject.SetActive(show);
                    break;
                case VisualFeedbackType.Emoticon:
                    if (!show)
                    {
                        happyEmoticon.gameObject.SetActive(false);
                        sadEmoticon.gameObject.SetActive(false);
                    }
                    else
                    {
                        if (lastTrialCorrect)
                        {
                            happyEmoticon.gameObject.SetActive(show);
                        }
                        else
                        {
                            sadEmoticon.gameObject.SetActive(show);
                        }
                    }
                    break;
                case VisualFeedbackType.None:
                    break;
                default:
                    Debug.LogError($"Unexpected FeedbackType: {visualFeedback}");
                    break;
            }

            // Auditory Feedback
            if (show)
            {
                switch (auditoryFeedback)
                {
                    case AuditoryFeedbackType.Counting:
                        if (lastTrialCorrect)
                        {
                            // Only correct trials advance hitCount, so the tone chosen depends on
                            // how many hits this assessment has had so far.
                            var tones = new HarmonicComplex(GeneralMath.PingPong(hitCount++, 21), NoteProgression.Scale, 1, 3, .2);
                            clipPlayer.PlayStream(tones.stream);
                        }
                        else
                        {
                            // Incorrect and timed-out trials play the same failure sound in both
                            // Counting and TwoTone modes.
                            var harm = TwoTone.TwoToneFailure();
                            clipPlayer.PlayStream(harm.stream);
                        }
                        break;
                    case AuditoryFeedbackType.TwoTone:
                        if (lastTrialCorrect)
                        {
                            var harm = TwoTone.TwoToneSuccess();
                            clipPlayer.PlayStream(harm.stream);
                        }
                        else
                        {
                            var harm = TwoTone.TwoToneFailure();
                            clipPlayer.PlayStream(harm.stream);
                        }
                        break;
                    case AuditoryFeedbackType.None:
                        break;
                    default:
                        Debug.LogError($"Unexpected AuditoryFeedbackType: {auditoryFeedback}");
                        break;
                }
            }
        }

        #endregion

        #region Trial Setup
        /// <summary>
        /// Builds the slot ring and sizes the shared feedback images from the container's shorter
        /// side. It allocates all per-slot arrays with one entry per peripheral location and fills
        /// the selection bag.
        /// </summary>
        public void SetUpStimuli()
        {
            float containerLength = Math.Min(stimulusContainer.rect.width, stimulusContainer.rect.height);
            // Every size derives from this box. For a box of 700: circleRadius = (4 − √2)/7 × 700
            // ≈ 258.6, used as each slot's distance from the centre. stimRadius = (2√2 − 1)/7 ×
            // 700 ≈ 182.8, used as each slot's width and height. stimulusSize = (√2/2) × (182.8 −
            // 10) ≈ 122.2, the side of a square inscribed in a circle of diameter stimRadius − 10.
            float peripheryBoxSize = (float)tlTaskParameters.GetPeripheralBoxSize(containerLength);

            // Stores the diameter of the circle needed to fit one of the circle stimuli
            float circleRadius = (float)((4 - Math.Sqrt(2)) / 7) * peripheryBoxSize;

            // Stores the length of the side of a square that would fit nicely into one of the circ()s situated in the periphery
            float stimRadius = (float)((-1 + 2 * Math.Sqrt(2)) / 7) * peripheryBoxSize; // Length of a circle's radius squared, used to calculate side of square

            // Calculate how much to scale the circle stimuli inputs due to the offset added above
            float stimulusSize = (float)(.5 * Math.Sqrt(2) * (stimRadius - 10));

            //Randomizing option modifiers. These are the 4 combinations in the TLTask
            // We build a slot mapping, iterate over it, and pull of the selection bag.
            stimulusCircles = new PeripheryCircle[tlTaskParameters.PeripheralTargetLocations];
            stimuli = new TLStimulus[tlTaskParameters.PeripheralTargetLocations];
            stimulusSet = new (float, float, float)[tlTaskParameters.PeripheralTargetLocations];
            selectionBag = new DepletableBag<PickModifier>();

            maskers = new TLMaskStimulus[tlTaskParameters.PeripheralTargetLocations];

            for (var i = 0; i < stimuli.Length; ++i)
            {
                // Slot i gets modifier i mod 4. With 6 locations that gives Preserve, FlipBoth,
                // FlipOffset, FlipColor, Preserve, FlipBoth; with 8, each modifier appears twice.
                selectionBag.Add((PickModifier)(i % (int)PickModifier.MAX));
            }


            // Calculate the position of the box to put the stimulus in
            float radialOffset = (float)(tlTaskParameters.FirstStimulusSlotAngle * 180);
            // FirstStimulusSlotAngle is scaled by 180, so 0.5 gives 90. stepSize spaces the slots
            // evenly, for example 45 for 8 locations.
            float stepSize = 360f / tlTaskParameters.PeripheralTargetLocations;
            // The first slot is placed at circleRadius along the x axis, rotated by radialOffset;
            // each later slot is the previous one rotated by stepSize.
            Vector2 slotPosition = new Vector2(circleRadius, 0).Rotate(radialOffset);

            // Make some circles
            for (var i = 0; i < stimulusCircles.Length; ++i)
            {
                // Slot objects are created fresh for every assessment; FocusLost destroys them.
                PeripheryCircle circle = GameObject.Instantiate(circlePrefab, stimulusContainer, false).GetComponent<PeripheryCircle>();
                circle.name = $"Slot {i}";

                RectTransform rt = circle.GetComponent<RectTransform>();
                rt.anchorMin = new Vector2(.5f, .5f);
                rt.anchorMax = new Vector2(.5f, .5f);
                rt.sizeDelta = new Vector2(stimRadius, stimRadius);
                rt.pivot = new Vector2(.5f, .5f);
                rt.anchoredPosition = slotPosition;
                // The rotation is applied after placing slot i, so the next slot is one step
                // further around the ring.
                slotPosition = slotPosition.Rotate(stepSize);

                circle.DotVisible = false;
                circle.CircleVisible = tlTaskParameters.ShowStimulusCircles;
                circle.NoiseVisible = false;

                // Stimulus and mask share the slot's StimulusZone and the same size, so the mask
                // sits exactly over the stimulus.
                TLStimulus stim = GameObject.Instantiate(tlStimulusTemplate, circle.StimulusZone, false).GetComponent<TLStimulus>();
                stim.RectTransform.sizeDelta = new Vector2(stimulusSize, stimulusSize);
                stim.RectTransform.pivot = new Vector2(.5f, .5f);
                stim.RectTransform.localPosition = Vector2.zero;

                // Initialize is called once per mask here; its per-trial features are set later in
                // ShowMasks.
                TLMaskStimulus mask = GameObject.Instantiate(tlMaskerTemplate, circle.StimulusZone, false).GetComponent<TLMaskStimulus>();
                mask.RectTransform.sizeDelta = new Vector2(stimulusSize, stimulusSize);
                mask.RectTransform.pivot = new Vector2(.5f, .5f);
                mask.RectTransform.localPosition = Vector2.zero;
                mask.Initialize();

                // Our stimuli create their own black base now
                circle.StimulusVisible = true;

                // Both start hidden; presentation and mask states switch them on.
                stim.gameObject.SetActive(false);
                mask.gameObject.SetActive(false);

                // Add everything to our lists and collections
                stimulusCircles[i] = circle;
                stimuli[i] = stim;
                maskers[i] = mask;
            }

            // Add center stimulus
            centerCircle = GameObject.Instantiate(circlePrefab, stimulusContainer, false).GetComponent<PeripheryCircle>();
            // The centre circle is sized like a slot but with its dot, circle and noise all off,
            // so nothing of it is visible.
            RectTransform ct = centerCircle.GetComponent<RectTransform>();
            ct.anchorMin = new Vector2(.5f, .5f);
            ct.anchorMax = new Vector2(.5f, .5f);
            ct.sizeDelta = new Vector2(stimRadius, stimRadius);
            ct.pivot = new Vector2(.5f, .5f);
            ct.anchoredPosition = Vector2.zero;
            centerCircle.DotVisible = false;
            centerCircle.CircleVisible = false;
            centerCircle.NoiseVisible = false;

            // Prepare feedback stimulus
            feedbackStim = GameObject.Instantiate(tlStimulusTemplate, feedbackGaborZone, false).GetComponent<TLStimulus>();
            // The feedback stimulus and all three feedback images share stimulusSize and are
            // centred, so whichever is shown occupies the same spot.
            feedbackStim.RectTransform.anchorMin = new Vector2(.5f, .5f);
            feedbackStim.RectTransform.anchorMax = new Vector2(.5f, .5f);
            feedbackStim.RectTransform.sizeDelta = new Vector2(stimulusSize, stimulusSize);
            feedbackStim.RectTransform.pivot = new Vector2(.5f, .5f);
            feedbackStim.RectTransform.anchoredPosition = Vector2.zero;
            feedbackStim.gameObject.SetActive(false);

            // Set up the emoticons and solid circle for feedback
            var happyTransform = happyEmoticon.GetComponent<RectTransform>();
            happyTransform.anchorMin = new Vector2(.5f, .5f);
            happyTransform.anchorMax = new Vector2(.5f, .5f);
            happyTransform.sizeDelta = new Vector2(stimulusSize, stimulusSize);
            happyTransform.pivot = new Vector2(.5f, .5f);
            happyTransform.anchoredPosition = Vector2.zero;

            var sadTransform = sadEmoticon.GetComponent<RectTransform>();
            sadTransform.anchorMin = new Vector2(.5f, .5f);
            sadTransform.anchorMax = new Vector2(.5f, .5f);
            sadTransform.sizeDelta = new Vector2(stimulusSize, stimulusSize);
            sadTransform.pivot = new Vector2(.5f, .5f);
            sadTransform.anchoredPosition = Vector2.zero;

            var solidTransform = solidCircle.GetComponent<RectTransform>();
            solidTransform.anchorMin = new Vector2(.5f, .5f);
            solidTransform.anchorMax = new Vector2(.5f, .5f);
            solidTransform.sizeDelta = new Vector2(stimulusSize, stimulusSize);
            solidTransform.pivot = new Vector2(.5f, .5f);
            solidTransform.anchoredPosition = Vector2.zero;

            // Gabors in response buttons
            leftStimulus.SetFeatures(1, 0, 0, (float)tlTaskParameters.LineThickness);
            // Updates the persistent button stimuli to the configured line thickness while keeping
            // colors 1 and 0 for left and right.
            rightStimulus.SetFeatures(0, 0, 0, (float)tlTaskParameters.LineThickness);
        }

        /// <summary>
        /// Generates one trial's features. It draws a random starting color and offset sign,
        /// applies each slot's modifier, optionally forces all offsets positive, and chooses the
        /// target slot. The target's offset is then zeroed, and every slot gets a random rotation
        /// within the configured range plus an optional 180-degree flip for distractors.
        /// </summary>
        private void PopulateStimulusSet()
        {
            // Calculate appropriate response for this trial
            bool targetResponseBoolean = tlTaskParameters.GetResponse;
            // true maps to 0 (left) and false to 1 (right); the left button stimulus shows color
            // 1.
            targetResponse = targetResponseBoolean ? 0 : 1;

            // Get the target position and fill in the range data appropriately
            targetPosition = UnityEngine.Random.Range(0, stimulusCircles.Length);

            // Get the random values we will reuse 
            bool startingColor = UnityEngine.Random.value < .5f;
            // Both values are shared by all slots. The modifiers produce the variety: Preserve
            // keeps both, FlipBoth inverts both, FlipOffset and FlipColor invert one.
            bool startingOffsetDirection = UnityEngine.Random.value < .5f;

            //Randomizing option modifiers
            selectionBag.Reset();

            for (var i = 0; i < stimulusSet.Length; ++i)
            {
                // Declared locally, so inside this loop mod is the modifier, not the
                // ButtonModifier field.
                var mod = selectionBag.PopNext();

                // The offset starts as +TOffset or −TOffset for every slot before the modifier is
                // applied.
                float tempToffset = startingOffsetDirection ? (float)tlTaskParameters.TOffset : -(float)tlTaskParameters.TOffset;
                var tempColor = startingColor;
                switch (mod)
                {
                    case PickModifier.FlipBoth:
                        tempToffset = -tempToffset;
                        tempColor = !tempColor;
                        break;
                    case PickModifier.FlipOffset:
                        tempToffset = -tempToffset;
                        break;
                    case PickModifier.FlipColor:
                        tempColor = !tempColor;
                        break;
                    case PickModifier.Preserve:
                        // Nop
                        break;
                    default:
                        Debug.LogError($"Unexpected PickModifier: {mod}");
                        break;
                }
                // Rotation is written as 0 here and filled in by the final loop.
                stimulusSet[i] = (tempToffset, 0, tempColor ? 1 : 0);
            }

            // Unless 50% of this assessment has the distraction feature, additional bias will need to be added
            if (!tlTaskParameters.RandomizedBias)
            {
                for (var i = 0; i < stimulusSet.Length; ++i)
                {
                    // Without randomized bias every offset becomes positive, so distractors differ
                    // from one another only in color and rotation.
                    stimulusSet[i].Item1 = Math.Abs(stimulusSet[i].Item1);
                }
            }

            // Correct color/offset tuple for the ones we chose
            for (var i = 0; i < stimulusSet.Length; ++i)
            {
                // Searches from the random start position around the ring for the first slot whose
                // color (1 when Item3 is at least 0.5) matches the expected response. Example:
                // with 4 slots colored 1,0,1,0, a start of 2 and an expected response of false, i
                // = 1 selects slot 3. If no slot matches, as can happen with one slot,
                // targetPosition keeps its random value.
                if (stimulusSet[(targetPosition + i) % stimulusSet.Length].Item3 >= .5f == targetResponseBoolean)
                {
                    // The chosen slot must keep the color that goes with targetResponse; only its
                    // offset is changed below.
                    targetPosition = (targetPosition + i) % stimulusSet.Length;
                    break;
                }
            }

            // We want to guarantee that the correct answer was attached to the right circle
            stimulusSet[targetPosition].Item1 = 0;

            // Prepare rotation and distractorsFlipped. Rotation may be randomized by applying it here.
            for (var i = 0; i < stimulusSet.Length; ++i)
            {
                // (1 − 2 × Random.value) is uniform in [−1, 1], so the rotation falls within ±
                // GetRotation. Example: range 30 and a draw of 0.25 give 15. The target and
                // distractors can use different ranges through the boolean argument.
                float offsetDirection = (1 - 2 * UnityEngine.Random.value) * (float)tlTaskParameters.GetRotation(i == targetPosition);

                // Need to set the correct STATE of the base rotation (rotation should be between 90 and 0 degrees, this
                // is the case at this point), and then flip it if needed.
                // configuration says to. We are forcing our values between +90 and -90 degrees, and we do so from fromRotation.
                float inversionRotation = (tlTaskParameters.DistractorsFlipped && i != targetPosition) ? 180 /* degrees */ : 0 /* degrees */;

                // Map things to the appropriate value per trial
                stimulusSet[i].Item2 = offsetDirection + inversionRotation;
            }
        }

        /// <summary>
        /// Writes one entry per slot in slot order, so each entry's index matches TargetPosition in
        /// the same log record.
        /// </summary>
        private JsonArray SerializeStimuli()
        {
            JsonArray serializer = new JsonArray();
            foreach (var info in stimulusSet)
            {
                // Tuple order is offset, rotation, color, matching how stimulusSet is filled.
                var (offset, rotation, color) = info;
                serializer.Add(new JsonObject()
                    .Add("Offset", offset)
                    .Add("Rotation", rotation)
                    .Add("Color", color));
            }
            return serializer;
        }

        #endregion

        #region Task Boilerplate

        /// <summary>
        /// Base activation comes first so the hides below are not undone by the panel re-enabling
        /// its children.
        /// </summary>
        public override void FocusAcquired()
        {
            base.FocusAcquired();   // This makes sure everything is activated first!

            happyEmoticon.gameObject.SetActive(false);
            sadEmoticon.gameObject.SetActive(false);
            solidCircle.gameObject.SetActive(false);

            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);
        }

        // Upon leaving, clean up any messes we have made
        public override void FocusLost()
        {
            // Stops any feedback sound before the assessment it belongs to is released.
            clipPlayer.Clear();

            // Clean up the assessment, since we are done with it!
            assessment.Cleanup();

            // Clearing these makes the panel depend on the next BeginTask for all task state.
            trialLog = null;
            assessment = null;
            algorithm = null;
            tlTaskParameters = null;

            // Clean up setup stuffs - origins set these parameters to null.
            // GameObjects still exist and are a bit silly, so we get rid of those too.

            foreach (var circle in stimulusCircles)
            {
                // Only the slot circles are destroyed here; the stimuli and maskers were
                // instantiated under each circle's StimulusZone.
                GameObject.Destroy(circle.gameObject);
            }

            // The arrays are dropped after their objects are destroyed; stimulusSet and
            // selectionBag are left and are replaced by the next SetUpStimuli.
            stimulusCircles = null;
            maskers = null;
            stimuli = null;

            // The centre circle and feedback stimulus are rebuilt by SetUpStimuli, so they are
            // destroyed here to avoid duplicates on the next assessment.
            GameObject.Destroy(centerCircle.gameObject);
            centerCircle = null;

            GameObject.Destroy(feedbackStim.gameObject);
            feedbackStim = null;

            happyEmoticon.gameObject.SetActive(false);
            sadEmoticon.gameObject.SetActive(false);
            solidCircle.gameObject.SetActive(false);

            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);

            // Base teardown runs last, after this panel's own objects are gone.
            base.FocusLost();
        }

        #endregion

        #endregion
    }
}
