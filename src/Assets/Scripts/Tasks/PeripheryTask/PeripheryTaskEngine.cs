/*
 * Runs a peripheral orientation-discrimination task as a Unity panel. BeginTask clones an
 * assessment, builds its algorithm, trial log, a ring of stimulus slots and a center slot, then
 * queues the ITI state. Update drives a timed state machine through fixation, cue, blanks, Gabor
 * presentation, response window, feedback and inter-trial interval. Each state's entry work runs
 * in HandleTaskTransition, and a state advances when stateTimer passes or a response is clicked.
 * Each trial is logged as JSON and handed to the algorithm; when the algorithm reports done,
 * outputs are logged, Save runs and the battery advances, while quitting aborts the battery
 * instead.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Extensions;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.UI.Dialogs;
using LightJson;
using UnityEngine;
using UnityEngine.UI;

using static RALNOFEN.IO.FilePath;
using static RALNOFEN.Users.PlayerData;
using static Stimuli.PL.PLTaskType;
using static UnityEngine.KeyCode;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Audio.Windowing;
using RALNOFEN.Scripting;
using RALNOFEN.Utility;
using Stimuli.PL;
using Stimuli.PL.Periphery;

namespace PL.Periphery {
    /// <summary>
    /// Controller for peripheral sensitivity testing.
    /// </summary>
    public class PeripheryTaskEngine : LinearModePanel {
        //--------------------------------------------------------------------------------
        // Constants
        //
        private static readonly IReadOnlyList<double> CueToneSet = new List<double> { 1000, 1250, 1500, 2000, 2500 };
        
        //--------------------------------------------------------------------------------
        // Private Members
        
        // State Machine
        public enum TaskState {
            /// <summary>
            /// States run in declaration order because Update and ResponseClicked advance with
            /// taskState + 1, so inserting or reordering members changes the trial sequence. ITI +
            /// 1 is Loopback, which HandleTaskTransition always redirects elsewhere. MAX in
            /// newTaskState means no transition is pending.
            /// </summary>
            Menu, 
            InitialFixation, Cue, PostCueHidden, PostFixationHidden, Presentation, PostPresentationBlank, 
            ResponseWindow, PostResponseBlank, Feedback, ITI, Loopback,
            MAX
        }
        
        // Header for Engine References
        [Header("Engine References")]
        [SerializeField] private RALNOFENClipPlayer clipPlayer;
        
        // Header for Task Displays
        [Header("Task Displays")] 
        [SerializeField] private Text parameterDisplay;
        [SerializeField] private RectTransform stimulusContainer;
        [SerializeField] private Text cueText;
        
        // Header for Fixation Images
        [Header("Fixation Images")] 
        [SerializeField] private GameObject fixationCross;
        [SerializeField] private GameObject fixationBullseye;
        [SerializeField] private GameObject fixationPoint;
        [SerializeField] private GameObject fixationTarget;
        
        // Header for Feedback Images
        [Header("Feedback Images")] 
        [SerializeField] private Image happyEmoticon;
        [SerializeField] private Image sadEmoticon;
        [SerializeField] private Image solidCircle;
        [SerializeField] private RectTransform feedbackGaborZone;
        
        // Header for Control Elements
        [Header("Control Elements")]
        [SerializeField] private Button quitButton;
        [SerializeField] private Button leftButton;
        [SerializeField] private Button rightButton;
        [SerializeField] private Button leftGaborButton;
        [SerializeField] private Button rightGaborButton;
        [SerializeField] private Text leftButtonText;
        [SerializeField] private Text rightButtonText;
        [SerializeField] private GameObject leftButtonLine;
        [SerializeField] private GameObject rightButtonLine;
        /// <summary>
        /// Created in Awake, where each side's button pair, callback and two keys are passed to it;
        /// its buttons are all disabled as soon as a response is taken.
        /// </summary>
        private ButtonModifier mod;
        
        // Header for Prefabs
        [Header("Prefabs")]
        [SerializeField] private GameObject circlePrefab;
        [SerializeField] private GameObject gaborTemplate;

        // Task Control Variables
        private bool quitting;
        /// <summary>
        /// When true, the response buttons for the chosen response type stay visible outside the
        /// response window, though ShowResponses makes them non-interactable there.
        /// </summary>
        private bool alwaysShowResponseButtons;

        // Tracking Variables
        private GeneralPartLog trialLog;
        /// <summary>
        /// True only after a click whose position matched targetOrientation. It is reset to false
        /// at ITI, so a trial with no click is logged and submitted as incorrect.
        /// </summary>
        private bool lastTrialCorrect;
        /// <summary>
        /// Only advanced by correct trials under Counting auditory feedback, where its value before
        /// the increment picks the tone passed to HarmonicComplex.
        /// </summary>
        private int hitCount;

        /// <summary>
        /// The state whose entry work has already run; newTaskState holds the requested next state,
        /// or MAX when nothing is pending.
        /// </summary>
        private TaskState taskState;
        private TaskState newTaskState;
        /// <summary>
        /// Time.time deadline for the current state; Update requests the next state once Time.time
        /// passes it.
        /// </summary>
        private float stateTimer;

        /// <summary>
        /// Latches true on the first trial whose computed Gabor size differs from initialGaborSize.
        /// From then on, every trial resizes its target Gabor without re-checking.
        /// </summary>
        private bool gaborSizeChanges;
        private const double BaseFreq = 1000;
        /// <summary>
        /// Counts logged trials; it is written into each trial record and incremented right after
        /// logging.
        /// </summary>
        private int trialNum;
        
        // Debugging
        private bool showParams;
        
        // Runtime Information
        private FixationType fixationType = FixationType.MAX;
        private ResponseType responseType = ResponseType.MAX;
        private VisualFeedbackType visualFeedback = VisualFeedbackType.MAX;
        private AuditoryFeedbackType auditoryFeedback = AuditoryFeedbackType.MAX;

        // Logging Variables                                    // Logged For...
        private PLAssessmentInfo assessment;
        /// <summary>
        /// The clone's task configuration cast to IPeripheryTask; every per-trial duration and
        /// stimulus value is read from it.
        /// </summary>
        private IPeripheryTask peripheryTaskParameters;
        /// <summary>
        /// Created per run in BeginTask. It receives one SubmitTrialResult per trial and, through
        /// IsDone in the Loopback state, decides when the task ends.
        /// </summary>
        private IBinaryOutcomeAlgorithm algorithm;
        /// <summary>
        /// Epoch time at BeginTask, passed on when the assessment summary is logged at the end. The
        /// -1 defaults on the timing fields below mark values not yet recorded.
        /// </summary>
        private double taskStartTime = -1;                      // Session

        private VisualCueType visualCueType = VisualCueType.MAX; // Trial
        private AuditoryCueType auditoryCueType = AuditoryCueType.MAX;
        private double fixationTime = -1;                       // Trial
        private double cueTime = -1;                            // Trial
        private double cueHiddenTime = -1;                      // Trial
        private double fixationHiddenTime = -1;                 // Trial
        private double presentationTime = -1;                   // Trial
        private double responseTime = -1;                       // Trial
        /// <summary>
        /// Set to 0 or 1 from GetResponse and compared with the clicked position, where 0 is the
        /// left pair of buttons and 1 the right. It also picks the sign of OrientationDelta.
        /// </summary>
        private int targetOrientation = -1;                     // Trial
        /// <summary>
        /// Slot index into stimulusCircles and stimuli, or -1 for the center slot.
        /// </summary>
        private int targetPosition = -1;                        // Trial
        private double cueDuration = -1;                        // Trial
        /// <summary>
        /// 0 for left and 1 for right, as passed by ResponseClicked. It stays -1, as does
        /// responseTime, when the window times out without a click, and both are reset at ITI.
        /// </summary>
        private int responseOrientation = -1;                   // Trial
        /// <summary>
        /// Side of the square that fits inside a slot circle. It is set once in SetUpStimuli and
        /// passed to GetGaborSize on each trial.
        /// </summary>
        private float maxGaborSize = -1;                        // Startup
        /// <summary>
        /// Task spatial frequency and Gabor size at setup; each trial compares against these to
        /// tell whether a resize is needed.
        /// </summary>
        private double initialSpatialFrequency = -1;            // Startup
        private float initialGaborSize = -1;                    // Startup

        // Logged from Task Defaults
        private double spatialFrequency = -1;                   // Trial
        private double contrast = -1;                           // Trial
        private double noise = -1;                              // Trial
        private double dither = -1;                             // Trial
        private double phase = -1;                              // Trial
        private double orientation = -1;                        // Trial
        
        // These fields are for scripting
        private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;
        private string assessmentName = "";
        /// <summary>
        /// One circle and one Gabor per peripheral slot, at the same index in both arrays. They are
        /// built in SetUpStimuli and dropped in FocusLost.
        /// </summary>
        private PeripheryCircle[] stimulusCircles;
        private Gabor[] stimuli;
        private PeripheryCircle centerCircle;
        /// <summary>
        /// Drawn in the feedback zone with the target Gabor's orientation, offset and frequency
        /// when the visual feedback type is Stimulus.
        /// </summary>
        private Gabor feedbackGabor;
        private Gabor centerGabor;

        //--------------------------------------------------------------------------------
        // Unity Lifecycle
        private void Awake() {
            // Starts idle in Menu with no pending transition, so Update does nothing until
            // BeginTask queues a state.
            taskState = TaskState.Menu;
            newTaskState = TaskState.MAX;
            trialNum = 0;
            quitButton.onClick.AddListener(QuitButtonPressed);
            if (GlobalData.IsLocked) { quitButton.gameObject.SetActive(false); }
            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);
            
            // Each button reports a response position: the left pair reports 0 and the right pair
            // 1, matching the targetOrientation values.
            leftButton.onClick.AddListener(() => {
                ResponseClicked(0);
            });
            leftGaborButton.onClick.AddListener(() => {
                ResponseClicked(0);
            });
            rightButton.onClick.AddListener(() => {
                ResponseClicked(1);
            });
            rightGaborButton.onClick.AddListener(() => {
                ResponseClicked(1);
            });

            // Spawn the test Gabors
            {
                // Decorative Gabors on the Gabor response buttons. A zero sizeDelta with anchors
                // at .2 and .8 makes each one fill the middle 60 percent of its button. The
                // arguments follow the order used in ShowStimulus, so the left Gabor gets
                // orientation .25 and the right -.25, both with phase 0 and frequency 5.
                Gabor left = Instantiate(gaborTemplate, leftGaborButton.transform, false).GetComponent<Gabor>();
                left.RectTransform.sizeDelta = new Vector2(0, 0);
                left.RectTransform.anchorMin = new Vector2(.2f, .2f);
                left.RectTransform.anchorMax = new Vector2(.8f, .8f);
                left.RectTransform.pivot = new Vector2(0.5f, 0.5f);
                left.RectTransform.localPosition = Vector2.zero;
                left.SetFeatures(1f, 1f, .25f, 0f, 5f);

                Gabor right = Instantiate(gaborTemplate, rightGaborButton.transform, false).GetComponent<Gabor>();
                right.RectTransform.sizeDelta = new Vector2(0, 0);
                right.RectTransform.anchorMin = new Vector2(.2f, .2f);
                right.RectTransform.anchorMax = new Vector2(.8f, .8f);
                right.RectTransform.pivot = new Vector2(0.5f, 0.5f);
                right.RectTransform.localPosition = Vector2.zero;
                right.SetFeatures(1f, 1f, -.25f, 0f, 5f);

            }

            if (GlobalData.IsLocked) { quitButton.gameObject.SetActive(false); }
            // Each side's button pair, its callback and two keys (LeftArrow and A, RightArrow and
            // D) are handed to ButtonModifier.
            mod = gameObject.AddComponent<ButtonModifier>();
            mod.MakeButton(leftButton, leftGaborButton, () => ResponseClicked(0), LeftArrow, A );
            mod.MakeButton(rightButton, rightGaborButton, () => ResponseClicked(1), RightArrow, D );
        }

        private void Update() {
            // A pending quit or transition is handled before any timer check, so a click or a quit
            // takes effect on the next frame.
            if (quitting || newTaskState != TaskState.MAX) {
                HandleTaskTransition();
            } else {
                switch (taskState) {
                    case TaskState.InitialFixation:
                    case TaskState.Cue:
                    case TaskState.PostCueHidden:
                    case TaskState.PostFixationHidden:
                    case TaskState.Presentation:
                    case TaskState.PostPresentationBlank:
                    case TaskState.ResponseWindow:
                    case TaskState.PostResponseBlank:
                    case TaskState.Feedback:
                    case TaskState.ITI:
                        // Timed states advance to the next enum member once the deadline passes,
                        // and the transition then runs in this same frame below.
                        if (Time.time > stateTimer) { newTaskState = taskState + 1; }
                        break;
                    case TaskState.Menu: break;
                    // Loopback is never left as taskState, because its transition always jumps on
                    // to InitialFixation or Menu; reaching it here is therefore logged as an
                    // error.
                    case TaskState.Loopback:
                    case TaskState.MAX:
                    default:
                        Debug.LogError(
                            $"Unexpected {nameof(TaskState)}: {taskState}" );
                        break;
                }

                if (newTaskState != TaskState.MAX) { HandleTaskTransition(); }
            }
        }

        //--------------------------------------------------------------------------------
        // Main Task Procedure
        public void HandleTaskTransition() {
            // Quitting overrides any pending state and sends the task to Menu from whatever point
            // it has reached.
            if (quitting) { newTaskState = TaskState.Menu; }
            switch (newTaskState) {
                // Menu sets the state itself and returns early, skipping the shared assignment at
                // the end. A quit aborts the battery, while a normal finish advances it.
                case TaskState.Menu:
                    taskState = newTaskState;
                    newTaskState = TaskState.MAX;
                    if (quitting) {
                        quitting = false;
                        BatteryManager.AbortBattery();
                    } else { BatteryManager.AdvanceBatteryStage(); }
                    return;

                case TaskState.InitialFixation:
                    // Do the setup for a new trial
                    assessment.PrepareTrial();
                    
                    // Grab the stimulus parameters
                    float initialFixationTime = (float) peripheryTaskParameters.InitialFixationDuration;
                    // The deadline is set before the zero check; with a zero duration, the chain
                    // below enters Cue on the same frame.
                    stateTimer = Time.time + initialFixationTime;
                    // Epoch.Time stamps are the trial times that get logged, while Time.time
                    // drives only the deadlines.
                    fixationTime = Epoch.Time;
                    // Show the fixation image
                    ShowFixation(true);

                    // random orientation and target
                    targetOrientation = peripheryTaskParameters.GetResponse ? 0 : 1;
                    // With foveal stimuli, -1 is passed as the first argument instead of 0; -1 is
                    // the index that GetGabor and GetCircle map to the center slot.
                    if (peripheryTaskParameters.IncludeFovealStimuli) {
                        targetPosition = peripheryTaskParameters.GetStimulusPosition(-1, stimulusCircles.Length );
                    } else {
                        targetPosition = peripheryTaskParameters.GetStimulusPosition(0, stimulusCircles.Length );
                    }

                    // defaults from the task
                    spatialFrequency = peripheryTaskParameters.SpatialFrequency;
                    contrast =  peripheryTaskParameters.StimulusContrast;
                    noise = peripheryTaskParameters.StimulusNoiseContrast;
                    dither =  peripheryTaskParameters.StimulusDither;
                    phase = peripheryTaskParameters.GaborPhase;
                    // Target 0 tilts by +OrientationDelta from OrientationCenter and target 1 by
                    // -OrientationDelta. For example, a center of 0 and a delta of 0.25 give 0.25
                    // or -0.25.
                    orientation = peripheryTaskParameters.OrientationCenter + ( targetOrientation == 0 ? peripheryTaskParameters.OrientationDelta : -peripheryTaskParameters.OrientationDelta );

                    visualCueType = peripheryTaskParameters.VisualCueType;
                    auditoryCueType = peripheryTaskParameters.AuditoryCueType;
                    
                    // GetGaborSize is only called once sizes have already changed or the frequency
                    // differs from its setup value. The target's Gabor is resized only when the
                    // new size differs from initialGaborSize, so a frequency change that maps to
                    // the same size leaves all Gabors alone.
                    if ( gaborSizeChanges || initialSpatialFrequency != spatialFrequency ) {
                        float gaborSize = (float) peripheryTaskParameters.GetGaborSize(maxGaborSize, spatialFrequency);

                        if ( gaborSizeChanges || gaborSize != initialGaborSize ) {
                            gaborSizeChanges = true;
                            // adjust the central dot size
                            var rectTransform = GetGabor(targetPosition).RectTransform;
                            rectTransform.sizeDelta = new Vector2(gaborSize, gaborSize);
                        }
                    }
                        
                    
                    
                    // Move to the next state, only if there's no pause time here
                    if (initialFixationTime == 0) {
                        // newTaskState is set before each goto because the final assignment copies
                        // newTaskState after whichever case ends the chain; without it, the
                        // committed state would lag behind.
                        newTaskState = TaskState.Cue;
                        goto case TaskState.Cue;
                    }
                    break;

                case TaskState.Cue:
                    // Grab the cue parameters
                    cueDuration = peripheryTaskParameters.CueDuration;
                    // cueDuration is also checked in ShowCue, which plays an auditory cue only
                    // when it is above zero.
                    stateTimer = Time.time + (float) cueDuration;
                    ShowCue(true);
                    cueTime = Epoch.Time;

                    // Skip to the next state if there's no pause time
                    if (cueDuration == 0 ) {
                        newTaskState = TaskState.PostCueHidden;
                        goto case TaskState.PostCueHidden;
                    }
                    break;

                case TaskState.PostCueHidden:
                    
                    // Grab the blank fixation parameters
                    float postCueFixationBlank = (float) peripheryTaskParameters.PostCueHiddenDuration;
                    stateTimer = Time.time + postCueFixationBlank;
                    // With Letters cues, hiding the cue also turns the fixation back on, so
                    // PostFixationHidden then hides it again.
                    ShowCue(false);     // Hide the cue in this pause state
                    cueHiddenTime = Epoch.Time;

                    // Skip a frame if there's no pause time
                    if (postCueFixationBlank == 0) {
                        newTaskState = TaskState.PostFixationHidden;
                        goto case TaskState.PostFixationHidden;
                    }
                    break;

                case TaskState.PostFixationHidden:
                    // Get the blank fixation time
                    float postFixationBlank = (float) peripheryTaskParameters.PostFixationBlankDuration;
                    stateTimer = Time.time + postFixationBlank;
                    ShowFixation(false);        // Hide the fixation image in this pause state
                    fixationHiddenTime = Epoch.Time;
                    
                    // Skip a frame if there's no pause time
                    if (postFixationBlank == 0) {
                        newTaskState = TaskState.Presentation;
                        goto case TaskState.Presentation;
                    }
                    break;

                case TaskState.Presentation:
                    // Presentation has no zero-duration shortcut, so the stimulus stays up at
                    // least until the next frame's Update check.
                    presentationTime = Epoch.Time;
                    stateTimer = Time.time + (float) peripheryTaskParameters.PresentationDuration;
                    ShowStimulus(true);
                    break;

                case TaskState.PostPresentationBlank:
                    float postPresentationBlank = (float) peripheryTaskParameters.PostPresentationBlankDuration;
                    stateTimer = Time.time + postPresentationBlank;
                    ShowStimulus(false);     // Hide the stimulus in this pause state
                    
                    // Skip a frame if there's no pause time
                    if (postPresentationBlank == 0) {
                        newTaskState = TaskState.ResponseWindow;
                        goto case TaskState.ResponseWindow;
                    }
                    break;

                case TaskState.ResponseWindow:
                    
                    // ResponseClicked can end this window early; otherwise the deadline moves on
                    // to PostResponseBlank with no response recorded.
                    stateTimer = Time.time + (float) peripheryTaskParameters.ResponseWindowDuration;
                    ShowResponses( true );
                    break;

                case TaskState.PostResponseBlank:
                    // Hide Response Images
                    ShowResponses( false );
                    
                    // Get the blank response time
                    var postResponseBlank = (float) peripheryTaskParameters.PostResponseBlankDuration;
                    
                    // Here the zero check comes before the deadline is set, unlike the other blank
                    // states; the chained Feedback case then sets its own deadline.
                    if ( postResponseBlank == 0 ) {
                        newTaskState = TaskState.Feedback;
                        goto case TaskState.Feedback;
                    }

                    stateTimer = Time.time + postResponseBlank;
                    break;
                
                case TaskState.Feedback:
                    // Logging, the trial count and algorithm submission all happen on entry to
                    // Feedback, so a trial quit before this point is neither logged nor submitted.
                    GeneralPartLog logJson = trialLog;
                    JsonObject trialValues = new JsonObject();
                    trialValues.Add("Trial", trialNum);
                    trialValues.Add("TargetPosition", targetPosition);
                    trialValues.Add("TargetOrientation", targetOrientation);
                    trialValues.Add("ResponseOrientation", responseOrientation);
                    trialValues.Add("Correct", lastTrialCorrect);
                    trialValues.Add("SpatialFrequency", spatialFrequency);
                    trialValues.Add("Contrast", contrast);
                    trialValues.Add("Noise", noise);
                    trialValues.Add("Dither", dither);
                    trialValues.Add("Phase", phase);
                    trialValues.Add("Orientation", orientation);
                    trialValues.Add("FixationTime", fixationTime);
                    trialValues.Add("CueTime", cueTime);
                    trialValues.Add("CueHiddenTime", cueHiddenTime);
                    trialValues.Add("FixationHiddenTime", fixationHiddenTime);
                    trialValues.Add("PresentationTime", presentationTime);
                    trialValues.Add("ResponseTime", responseTime);
                    trialValues.Add("FeedbackTime", Epoch.Time);
                    trialValues.Add("Parameters", assessment.GetLoggedParameters());
                    logJson.LogJsonObject(trialValues);
                    trialNum++;
                    // The result is submitted after the record is logged, so the "Parameters"
                    // entry reflects values from before this trial's result reached the algorithm.
                    algorithm.SubmitTrialResult(lastTrialCorrect);
                    
                    stateTimer = Time.time + (float)peripheryTaskParameters.FeedbackDuration;
                    ShowFeedback( true );
                    break;

                case TaskState.ITI:    // Hide feedback image
                    // ITI is also the first state of every run, as queued by BeginTask.
                    // ShowFeedback(false) therefore runs before any feedback was shown, and the
                    // first trial waits one InterTrialInterval.
                    ShowFeedback( false );
                    stateTimer = Time.time + (float)peripheryTaskParameters.InterTrialInterval;
                    // reset answers
                    responseOrientation = -1;
                    responseTime = -1;
                    lastTrialCorrect = false;
                    if ( showParams ) {
                        // With parameter display on, the text is refreshed at each ITI, after the
                        // last result was submitted.
                        parameterDisplay.text = assessment.GetControlledParameterDisplay();
                    }
                    break;

                case TaskState.Loopback:
                    // IsDone is checked only here, after each ITI, so the algorithm is consulted
                    // once before the first trial and once after each submitted result.
                    if ( algorithm.IsDone() ) {      // Exit the task
                        LogManager.LogPLAssessment(assessmentName, PLTaskType.PeripheryTask,
                            taskStartTime, assessment.PopulateOutputs(scriptContext), scriptContext.Serialize());

                        // Save runs after the assessment summary is logged and before the Menu
                        // case advances the battery.
                        Save();
                        newTaskState = TaskState.Menu;
                        goto case TaskState.Menu;
                    }
                    newTaskState = TaskState.InitialFixation;   // Otherwise run the next trial
                    goto case TaskState.InitialFixation;

                case TaskState.MAX:
                default:
                    Debug.LogError($"Unexpected {nameof(TaskState)}: {newTaskState}");
                    break;
            }
            // Every path that does not return ends here, committing the last state the chain
            // reached and clearing the request.
            taskState = newTaskState;
            newTaskState = TaskState.MAX;
        }

        //--------------------------------------------------------------------------------
        // Framework Procedures
        /// <summary>
        /// Initializes the panel with the assessment to run.
        /// </summary>
        /// <param name="assessmentInfo">The assessment to run.</param>
        public void BeginTask(PLAssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext) {
            // Setup assessment info and parameters, abort if parameters are not the correct type (current task type)
            this.scriptContext = scriptContext;
            // Works on a clone of the passed assessment; all later calls in this class go to the
            // clone.
            assessment = assessmentInfo.Clone();
            assessment.InitializeParameters(scriptContext);
            peripheryTaskParameters = assessment.PLTaskConfiguration as IPeripheryTask;

            // On a wrong parameter type, the dialog advances the battery and no state is queued
            // here, so Update stays idle.
            if (peripheryTaskParameters == null) {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OkOnly, "Unknown Failure",
                    "PeripheryTask received inappropriate Task Parameters type.  Report to developer.", response => {
                        BatteryManager.AdvanceBatteryStage();
                    });
                return;
            }
            
            // run the scripts if any are defined
            assessment.InitializeScripts(scriptContext);
            
            // Initialize Algorithm
            algorithm = peripheryTaskParameters.GetAlgorithm();
            // Scripts are initialized before the algorithm is fetched, and the assessment is
            // initialized only after the algorithm.
            algorithm.Initialize(0.5);
            assessment.InitializeAssessment();
            
            // Initialize Logging
            trialNum = 0;
            hitCount = 0;
            taskStartTime = RALNOFEN.Utility.Epoch.Time;
            assessmentName = assessment.Name;
            // An empty name falls back to CustomPeripheryTask, and the same name is given to
            // SanitizeForFilename as its fallback argument.
            if (string.IsNullOrEmpty(assessmentName)) {
                assessmentName = "CustomPeripheryTask";
            }

            assessmentName = RALNOFEN.IO.FilePath.SanitizeForFilename(assessmentName, ' ', "CustomPeripheryTask");
            trialLog = LogManager.CreateNewAssessmentLogFile(assessmentName, PLTaskType.PeripheryTask, assessment, scriptContext.Serialize());
            // Set state to begin
            newTaskState = TaskState.ITI;

            // Set up the visuals
            showParams = assessment.PLTestingFeatures.GetDisplayParameters();

            fixationType = peripheryTaskParameters.FixationType;
            responseType = peripheryTaskParameters.ResponseType;
            visualFeedback = peripheryTaskParameters.VisualFeedbackType;
            auditoryFeedback = peripheryTaskParameters.AuditoryFeedbackType;
            alwaysShowResponseButtons = peripheryTaskParameters.AlwaysShowResponseButtons;

            parameterDisplay.gameObject.SetActive( showParams );
            
            if ( showParams ) {
                parameterDisplay.text = assessment.GetControlledParameterDisplay();
            }
            
            // Default Visuals
            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);
            leftButton.interactable = false;
            rightButton.interactable = false;
            leftGaborButton.interactable = false;
            rightGaborButton.interactable = false;
            // Line and Text responses share leftButton and rightButton, showing a line child or a
            // text child, while Gabor responses use the separate Gabor buttons. All four start
            // non-interactable until the response window.
            var buttonsIfNeeded = alwaysShowResponseButtons && (responseType == ResponseType.Line || responseType == ResponseType.Text);
            var gaborButtonsIfNeeded = alwaysShowResponseButtons && responseType == ResponseType.Gabor;
            leftButton.gameObject.SetActive( buttonsIfNeeded );
            rightButton.gameObject.SetActive( buttonsIfNeeded );
            leftGaborButton.gameObject.SetActive( gaborButtonsIfNeeded );
            rightGaborButton.gameObject.SetActive( gaborButtonsIfNeeded );
            leftButtonLine.SetActive(responseType == ResponseType.Line);
            rightButtonLine.SetActive(responseType == ResponseType.Line);
            leftButtonText.gameObject.SetActive(responseType == ResponseType.Text);
            rightButtonText.gameObject.SetActive(responseType == ResponseType.Text);
            cueText.gameObject.SetActive( false );

            // SetUpStimuli must run here, after the parameters are loaded and before the queued
            // ITI transition runs on the next Update.
            SetUpStimuli();
        }

        /// <summary>
        /// Only a Yes answer leads to a quit; No closes the dialog and any other response is logged
        /// as an error.
        /// </summary>
        private void QuitButtonPressed() {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?", response => {
                switch (response) {
                    case ModalDialog.Response.Yes:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.No:
                        break;
                    case ModalDialog.Response.Ok:
                    default:
                        Debug.LogError($"Unexpected {nameof(ModalDialog.Response)}: {response}");
                        break;
                }
            });
        }
        
        /// <summary>
        /// Stops any playing sound and flags the quit; the state change itself waits for the next
        /// Update.
        /// </summary>
        private void ConfirmQuit() {
            clipPlayer.Stop();
            quitting = true;
        }

        /// <summary>
        /// Records the click as the response and requests the state after the current one, which
        /// from ResponseWindow is PostResponseBlank. The ButtonModifier buttons are disabled so
        /// further clicks cannot reach the callbacks through them.
        /// </summary>
        public void ResponseClicked(int position) {
            clipPlayer.Stop();
            mod.DisableAllButtons();
            responseOrientation = position;
            responseTime = Epoch.Time;
            lastTrialCorrect = position == targetOrientation;
            newTaskState = taskState + 1;
        }

        /// <summary>
        /// Only the image chosen by fixationType is toggled; None shows nothing.
        /// </summary>
        private void ShowFixation(bool show) {
            switch (fixationType) {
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
                case FixationType.MAX:
                default:
                    Debug.LogError($"Unexpected {nameof(FixationType)}: {fixationType}");
                    break;
            }
        }
        
        /// <summary>
        /// Congruent marks the target's slot, Incongruent the opposite slot, and Neutral the
        /// center. Letters swaps the fixation image for text naming the target. Unknown types log
        /// an error and fall back to Neutral.
        /// </summary>
        private void ShowCue(bool show) {
            switch (visualCueType) {
                case VisualCueType.Congruent:
                    GetCircle(targetPosition, true).DotVisible = show;
                    break;
                case VisualCueType.Incongruent:
                    GetCircle(targetPosition, false).DotVisible = show;
                    break;
                case VisualCueType.Neutral:
                    centerCircle.DotVisible = show;
                    break;
                case VisualCueType.Letters:
                    ShowFixation(!show);
                    cueText.text = GetCueText(targetPosition);
                    cueText.gameObject.SetActive(show);
                    break;
                case VisualCueType.None:
                    break;
                case VisualCueType.MAX:
                default:
                    Debug.LogError($"Unexpected {nameof(VisualCueType)}: {visualCueType}");
                    goto case VisualCueType.Neutral;
            }

            // Sound plays only on show and with a positive cueDuration, which sets the window
            // length of the tone.
            if ( show && cueDuration > 0 ) {
                switch ( auditoryCueType ) {
                    case AuditoryCueType.None:
                        break;
                    case AuditoryCueType.Congruent: {
                        // A center target, like a Neutral cue, uses the middle tone CueToneSet[2],
                        // 1500 Hz, with a spatialize value of 0.
                        if ( targetPosition == -1 ) {
                            clipPlayer.PlayStream( new SineWave( 1, CueToneSet[2] ).Window( cueDuration, Function.Exponential ).Spatialize( 0 ).Normalize( 75, true ) );
                        } else {
                            // The tone index is the distance from slot N/2, where N is
                            // PeripheralTargetLocations. With N of 8, slot 0 gives index 4 (2500
                            // Hz), slot 1 gives 3 (2000 Hz) and slot 4 gives 0 (1000 Hz). The
                            // spatialize value is 70 times the cosine of FirstStimulusSlotAngle·π
                            // + 2π·slot/N, which is the same angle SetUpStimuli expresses in
                            // degrees.
                            clipPlayer.PlayStream( new SineWave( 1, CueToneSet[Math.Abs( targetPosition - peripheryTaskParameters.PeripheralTargetLocations / 2 )] )
                                .Window( cueDuration, Function.Exponential )
                                .Spatialize( 70 * Math.Cos( peripheryTaskParameters.FirstStimulusSlotAngle * Math.PI +
                                                            2 * Math.PI * targetPosition / peripheryTaskParameters.PeripheralTargetLocations ) )
                                .Normalize( 75, true ) );
                        }
                        break;
                    }
                    case AuditoryCueType.Incongruent: {
                        if ( targetPosition == -1 ) {
                            clipPlayer.PlayStream( new SineWave( 1, CueToneSet[2] ).Window( cueDuration, Function.Exponential ).Spatialize( 0 ).Normalize( 75, true ) );
                        } else {
                            // Incongruent cues use the opposite slot: diff is the slot half way
                            // round the ring. For example, N of 8 and slot 1 give diff 5 and index
                            // 1 (1250 Hz), and the added π flips the sign of the spatialize value.
                            var diff = (targetPosition + stimulusCircles.Length / 2) % stimulusCircles.Length;
                            clipPlayer.PlayStream( new SineWave( 1, CueToneSet[ Math.Abs( diff - peripheryTaskParameters.PeripheralTargetLocations / 2 )] )
                                .Window( cueDuration, Function.Exponential )
                                .Spatialize( 70 * Math.Cos( peripheryTaskParameters.FirstStimulusSlotAngle * Math.PI + Math.PI +
                                                            2 * Math.PI * targetPosition / peripheryTaskParameters.PeripheralTargetLocations ) )
                                .Normalize( 75, true ) );
                        }

                        break;
                    }
                    case AuditoryCueType.Neutral:
                        clipPlayer.PlayStream( new SineWave( 1, CueToneSet[2] ).Window( cueDuration, Function.Exponential ).Spatialize( 0 ).Normalize( 75, true ) );
                        break;
                    default:
                        Debug.LogError( $"Unexpected {nameof(AuditoryCueType)}: {auditoryCueType}" );
                        break;
                }
            }
        }
        
        /// <summary>
        /// Showing puts noise in every peripheral slot, and in the center when foveal stimuli are
        /// on, but a Gabor only in the target slot. Hiding clears the noise and the target's
        /// stimulus.
        /// </summary>
        private void ShowStimulus(bool show) {
            if (show) {
                var gabor = GetGabor(targetPosition);
                foreach (var stimulusCircle in stimulusCircles) {
                    stimulusCircle.NoiseZone.SetNewFeatures((float) noise);
                    stimulusCircle.NoiseVisible = true;
                }

                if (peripheryTaskParameters.IncludeFovealStimuli) {
                    centerCircle.NoiseZone.SetNewFeatures((float) noise );
                    centerCircle.NoiseVisible = true;
                }

                gabor.SetFeatures(
                    (float) dither,
                    (float) contrast,
                    (float) orientation,
                    (float) phase,
                    (float) (gabor.GetComponent<RectTransform>().rect.width * spatialFrequency * VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Custom)) );
            } else {
                foreach (var stimulusCircle in stimulusCircles) {
                    stimulusCircle.NoiseVisible = false;
                }

                if (peripheryTaskParameters.IncludeFovealStimuli) {
                    centerCircle.NoiseVisible = false;
                }
            }
            GetCircle(targetPosition).StimulusVisible = show;
        }

        /// <summary>
        /// -1 is the center slot; any other value indexes stimuli directly.
        /// </summary>
        private Gabor GetGabor(int position) {
            if (position == -1) {
                return centerGabor;
            }
            return stimuli[position];
        }

        private PeripheryCircle GetCircle(int position, bool congruent = true) {
            if (position == -1) {
                return centerCircle;
            }

            if (congruent) {
                return stimulusCircles[position];
            }
            // The incongruent slot is half the ring away: with 8 slots, slot 1 maps to 5 and slot
            // 6 maps to 2. The center is returned for -1 whether or not congruent is set.
            return stimulusCircles[(position + (stimulusCircles.Length/2)) % stimulusCircles.Length];
        }
        
        /// <summary>
        /// Only positions -1, 0 and 1 have letter labels; any other slot gets an empty string.
        /// </summary>
        private static string GetCueText(int position) {
            switch (position) {
                case -1:
                    return "CT";
                case 0:
                    return "UR";
                case 1:
                    return "LL";
                default:
                    return "";
            }
        }
        
        /// <summary>
        /// All four buttons become clickable together, but only the pair for responseType is shown
        /// or hidden, and alwaysShowResponseButtons keeps that pair visible when hiding. Unknown
        /// types log an error and fall back to the Line/Text pair.
        /// </summary>
        private void ShowResponses( bool show ) {
            leftButton.interactable = show;
            rightButton.interactable = show;
            leftGaborButton.interactable = show;
            rightGaborButton.interactable = show;
            switch ( responseType ) {
                case ResponseType.Gabor:
                    leftGaborButton.gameObject.SetActive( alwaysShowResponseButtons | show );
                    rightGaborButton.gameObject.SetActive( alwaysShowResponseButtons | show );
                    break;
                case ResponseType.Line:
                case ResponseType.Text:
                    leftButton.gameObject.SetActive( alwaysShowResponseButtons | show );
                    rightButton.gameObject.SetActive( alwaysShowResponseButtons | show );
                    break;
                case ResponseType.MAX:
                default:
                    Debug.LogError( $"Unexpected {nameof(ResponseType)}: {responseType}" );
                    goto case ResponseType.Line;
            }
        }

        /// <summary>
        /// Visual feedback shows either the Gabor just presented at dither and contrast 1, a green
        /// or red circle, or a happy or sad face, chosen by lastTrialCorrect.
        /// </summary>
        private void ShowFeedback( bool show ) {
            switch ( visualFeedback ) {
                case VisualFeedbackType.Stimulus:
                    if ( show ) {
                        var gabor = GetGabor( targetPosition );
                        feedbackGabor.SetFeatures( 1, 1f, gabor.Orientation, gabor.Offset, gabor.SpatialFrequency );
                    }

                    feedbackGabor.gameObject.SetActive( show );
                    break;
                case VisualFeedbackType.Color:
                    if ( show ) {
                        solidCircle.color = lastTrialCorrect ? Color.green : Color.red;
                    }

                    solidCircle.gameObject.SetActive( show );
                    break;
                case VisualFeedbackType.Emoticon:
                    if ( show ) {
                        if ( lastTrialCorrect ) {
                            happyEmoticon.gameObject.SetActive( show );
                        } else {
                            sadEmoticon.gameObject.SetActive( show );
                        }
                    } else {
                        happyEmoticon.gameObject.SetActive( false );
                        sadEmoticon.gameObject.SetActive( false );
                    }
                    break;
                case VisualFeedbackType.None:
                    break;
                case VisualFeedbackType.MAX:
                default:
                    Debug.LogError( $"Unexpected FeedbackType: {visualFeedback}" );
                    break;
            }

            // Sounds play only when feedback is shown, never when it is hidden.
            if ( !show ) {
                return;
            }
            
            switch ( auditoryFeedback ) {
                case AuditoryFeedbackType.Counting:
                    if ( lastTrialCorrect ) {
                        // For correct trials, Counting plays a harmonic tone chosen by passing
                        // hitCount and 21 to PingPong, then increments hitCount. Wrong trials play
                        // the two-tone failure sound.
                        clipPlayer.PlayStream( new HarmonicComplex( RALNOFEN.Mathematics.GeneralMath.PingPong( hitCount++, 21 ), NoteProgression.Scale, 1, 3, .2 ).stream );
                    } else {
                        clipPlayer.PlayStream( TwoTone.TwoToneFailure().stream );
                    }

                    break;
                case AuditoryFeedbackType.TwoTone:
                    if ( lastTrialCorrect ) {
                        clipPlayer.PlayStream( TwoTone.TwoToneSuccess().stream );
                    } else {
                        clipPlayer.PlayStream( TwoTone.TwoToneFailure().stream );
                    }

                    break;
                case AuditoryFeedbackType.None:
                    break;
                case AuditoryFeedbackType.MAX:
                default:
                    Debug.LogError( $"Unexpected {nameof(AuditoryFeedbackType)}: {auditoryFeedback}" );
                    break;
            }
        }

        /// <summary>
        /// Reads peripheryTaskParameters, so it needs BeginTask to have set them. It builds N
        /// peripheral slots, the center slot and the feedback Gabor, and sizes the feedback images.
        /// </summary>
        public void SetUpStimuli() {
            // Determine the size of available task space
            var minSize = Math.Min(stimulusContainer.rect.width, stimulusContainer.rect.height);
            
            // Calculate the relative positions and sizes
            initialSpatialFrequency = peripheryTaskParameters.SpatialFrequency;
            var peripheralBoxSize = (float)peripheryTaskParameters.GetPeripheralBoxSize(minSize);
            // The gap is the distance from the middle to a slot's center, and gap plus half the
            // slot size equals half the box, so each slot reaches the box edge. With a 700 box,
            // the gap is about 258.6 and the slot about 182.8, giving 258.6 + 91.4 = 350.
            var peripheralSlotGap = (float) ((4.0 - Math.Sqrt( 2 )) / 7.0) * peripheralBoxSize;
            var peripherialStimulusSize = (float) ((-1 + 2 * Math.Sqrt( 2 )) / 7.0) * peripheralBoxSize;
            // √2/2 of the slot diameter is the side of a square inscribed in the slot circle; with
            // the 700 box this is about 129.3, and the feedback images use the same size.
            maxGaborSize = (float) (.5f * Math.Sqrt( 2 ) * peripherialStimulusSize);
            initialGaborSize = (float) peripheryTaskParameters.GetGaborSize(maxGaborSize, initialSpatialFrequency);
            stimulusCircles = new PeripheryCircle[peripheryTaskParameters.PeripheralTargetLocations];
            stimuli = new Gabor[peripheryTaskParameters.PeripheralTargetLocations];
            // FirstStimulusSlotAngle times 180 gives the first slot's angle in degrees. Each
            // following slot turns by 360/N more, for example 45 for 8 slots.
            var angleIncrement = (float)(peripheryTaskParameters.FirstStimulusSlotAngle * 180);
            var diffTheta = 360.0f / peripheryTaskParameters.PeripheralTargetLocations;
            var currentOffset = new Vector2(peripheralSlotGap, 0).Rotate(angleIncrement);
            for (var i = 0; i < stimulusCircles.Length; i++) {
                var circle = Instantiate(circlePrefab, stimulusContainer, false).GetComponent<PeripheryCircle>();
                circle.name = $"Slot {i}";
                var circleRectangle = circle.GetComponent<RectTransform>();
                circleRectangle.anchorMin = new Vector2(.5f, .5f);
                circleRectangle.anchorMax = new Vector2(.5f, .5f);
                circleRectangle.sizeDelta = new Vector2(peripherialStimulusSize, peripherialStimulusSize);
                circleRectangle.pivot = new Vector2(0.5f, 0.5f);
                circleRectangle.anchoredPosition = currentOffset;
                // The offset is rotated after it is used, so slot i sits at the first angle plus i
                // steps.
                currentOffset = currentOffset.Rotate(diffTheta);
                circle.DotVisible = false;
                circle.CircleVisible = peripheryTaskParameters.ShowStimulusCircles;
                var gabor = Instantiate(gaborTemplate, circle.StimulusZone, false).GetComponent<Gabor>();
                gabor.RectTransform.sizeDelta = new Vector2(initialGaborSize, initialGaborSize);
                gabor.RectTransform.pivot = new Vector2(0.5f, 0.5f);
                gabor.RectTransform.localPosition = Vector2.zero;
                circle.StimulusVisible = false;
                circle.NoiseVisible = false;
                stimulusCircles[i] = circle;
                stimuli[i] = gabor;
            }

            centerCircle = Instantiate(circlePrefab, stimulusContainer, false).GetComponent<PeripheryCircle>();
            var centerRectangle = centerCircle.GetComponent<RectTransform>();
            centerRectangle.anchorMin = new Vector2(.5f, .5f);
            centerRectangle.anchorMax = new Vector2(.5f, .5f);
            centerRectangle.sizeDelta = new Vector2(peripherialStimulusSize, peripherialStimulusSize);
            centerRectangle.pivot = new Vector2(0.5f, 0.5f);
            centerRectangle.anchoredPosition = Vector2.zero;
            centerCircle.DotVisible = false;
            // The center outline shows only when circles are shown and foveal stimuli are on, but
            // the center slot is always built.
            centerCircle.CircleVisible = peripheryTaskParameters.ShowStimulusCircles && peripheryTaskParameters.IncludeFovealStimuli;
            centerGabor = Instantiate(gaborTemplate, centerCircle.StimulusZone, false).GetComponent<Gabor>();
            centerGabor.RectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            centerGabor.RectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            centerGabor.RectTransform.sizeDelta = new Vector2(initialGaborSize, initialGaborSize);
            centerGabor.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            centerGabor.RectTransform.anchoredPosition = Vector2.zero;
            centerCircle.StimulusVisible = false;
            centerCircle.NoiseVisible = false;

            // Built per run here rather than in Awake, so FocusLost destroys it along with the
            // slots.
            var feedbackGaborInstance = Instantiate(gaborTemplate, feedbackGaborZone, false).GetComponent<Gabor>();
            feedbackGabor = feedbackGaborInstance;
            feedbackGabor.RectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            feedbackGabor.RectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            feedbackGabor.RectTransform.sizeDelta = new Vector2(initialGaborSize, initialGaborSize);
            feedbackGabor.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            feedbackGabor.RectTransform.anchoredPosition = Vector2.zero;
            feedbackGabor.gameObject.SetActive(false);

            var happyEmoticonRectangle = happyEmoticon.GetComponent<RectTransform>();
            happyEmoticonRectangle.anchorMin = new Vector2(0.5f, 0.5f);
            happyEmoticonRectangle.anchorMax = new Vector2(0.5f, 0.5f);
            happyEmoticonRectangle.sizeDelta = new Vector2(maxGaborSize, maxGaborSize);
            happyEmoticonRectangle.pivot = new Vector2(0.5f, 0.5f);
            happyEmoticonRectangle.anchoredPosition = Vector2.zero;
            
            var sadEmoticonRectangle = sadEmoticon.GetComponent<RectTransform>();
            sadEmoticonRectangle.anchorMin = new Vector2(0.5f, 0.5f);
            sadEmoticonRectangle.anchorMax = new Vector2(0.5f, 0.5f);
            sadEmoticonRectangle.sizeDelta = new Vector2(maxGaborSize, maxGaborSize);
            sadEmoticonRectangle.pivot = new Vector2(0.5f, 0.5f);
            sadEmoticonRectangle.anchoredPosition = Vector2.zero;
            
            var solidCircleRectangle = solidCircle.GetComponent<RectTransform>();
            solidCircleRectangle.anchorMin = new Vector2(0.5f, 0.5f);
            solidCircleRectangle.anchorMax = new Vector2(0.5f, 0.5f);
            solidCircleRectangle.sizeDelta = new Vector2(maxGaborSize, maxGaborSize);
            solidCircleRectangle.pivot = new Vector2(0.5f, 0.5f);
            solidCircleRectangle.anchoredPosition = Vector2.zero;

        }

        /// <summary>
        /// Hides every feedback and fixation image whenever the panel gains focus.
        /// </summary>
        public override void FocusAcquired() {
            base.FocusAcquired();
            happyEmoticon.gameObject.SetActive(false);
            sadEmoticon.gameObject.SetActive(false);
            solidCircle.gameObject.SetActive(false);
            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);
        }

        /// <summary>
        /// Tears down what BeginTask and SetUpStimuli built and drops the run's references, so it
        /// needs those objects to exist. The slot and center Gabors were instantiated under each
        /// circle's StimulusZone and are only dereferenced here, while the circles and the feedback
        /// Gabor are destroyed explicitly.
        /// </summary>
        public override void FocusLost() {
            clipPlayer.Clear();
            assessment.Cleanup();
            trialLog = null;
            assessment = null;
            algorithm = null;
            peripheryTaskParameters = null;
            foreach (var circle in stimulusCircles) {
                Destroy(circle.gameObject);
            }

            stimulusCircles = null;
            stimuli = null;
            Destroy(centerCircle.gameObject);
            centerCircle = null;
            centerGabor = null;
            Destroy(feedbackGabor.gameObject);
            feedbackGabor = null;
            cueText.gameObject.SetActive(false);
            happyEmoticon.gameObject.SetActive(false);
            sadEmoticon.gameObject.SetActive(false);
            solidCircle.gameObject.SetActive(false);
            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);
            
            base.FocusLost();
        }

    }
}
