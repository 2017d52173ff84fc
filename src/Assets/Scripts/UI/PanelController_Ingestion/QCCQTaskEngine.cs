/*
 * Runs a two-alternative listening trial loop as one stage of a battery. BeginTask prepares the
 * assessment, stimuli and adaptive algorithm. Update then drives a task state machine (ITI,
 * AwaitingStimulus, Trial, Response, Feedback, Menu) and, inside Trial, a sequence of presentation
 * steps. Code requests a transition by writing newTaskState or newTrialState, and
 * HandleTaskTransition or HandleTrialTransition applies it; MAX means nothing is pending. Each
 * trial plays a pre-cue, two alternatives (one of them the target) and a post-cue, then waits for
 * a click, which AltInput scores, logs and passes to the algorithm. When the algorithm reports
 * done, results are logged and the battery advances, while quitting aborts it.
 */
using UnityEngine.UI;
using RALNOFEN.Users;
using UnityEngine;
using RALNOFEN.Audio;

using RALNOFEN.Parameters;
using System;
using RALNOFEN.UI.Panels;
using Stimuli;
using PreBuiltNoise = Stimuli.PreBuiltNoise;
using RALNOFEN.Scripting;
using RALNOFEN.Localization;
using RALNOFEN.Utility;
using System.Linq;
using RALNOFEN.IO;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Parameters.Algorithms;
using LightJson;

/// <summary>
/// Holds per-trial state shared by Update, the two transition handlers and AltInput; fStateTimer,
/// targetTrial and the presentation timestamps are each written by one step and read by a later
/// one.
/// </summary>
public class QCCQTaskEngine : ModePanel
{
    [Header("Engine References")]
    [SerializeField] private RALNOFENClipPlayer clipPlayer;

    [Header("Task Buttons")]
    [SerializeField] private PsuedoButton preCueButton;
    /// <summary>
    /// Up/down pair for the first alternative; its clicks reach AltInput with TaskChoice.Alt1, and
    /// alt2Buttons does the same with Alt2.
    /// </summary>
    [SerializeField] QCCQButtons alt1Buttons;
    [SerializeField] QCCQButtons alt2Buttons;
    [SerializeField] private PsuedoButton postCueButton;

    [Header("Task Displays")]
    [SerializeField] private Text ParameterDisplay;

    [Header("Control Elements")]
    [SerializeField] Button quitButton;

    /// <summary>
    /// Set by ConfirmQuit; while true, the next Update goes straight to HandleTaskTransition, which
    /// forces Menu and aborts the battery instead of advancing it.
    /// </summary>
    private bool quitting = false;
    /// <summary>
    /// Both flags are read from the assessment's testing features in BeginTask: bshowparams
    /// refreshes the parameter text at each ITI, and bshowfeedback chooses between a Feedback pause
    /// and going straight to ITI.
    /// </summary>
    bool bshowparams;
    bool bshowfeedback;

    /// <summary>
    /// Groups the two direction buttons of one alternative so that cueing, response and ITI looks
    /// are applied to both at once.
    /// </summary>
    [Serializable]
    public struct QCCQButtons
    {
        public PsuedoButton upButton;
        public PsuedoButton downButton;

        public void Cue(bool cued)
        {
            upButton.Cue(cued);
            downButton.Cue(cued);
        }

        /// <summary>
        /// Shows feedback only on the button matching choice and returns the other button to its
        /// ITI look; any choice other than Up is treated as Down.
        /// </summary>
        public void Feedback(bool correct, float duration, DirectionChoice choice)
        {
            if(choice == DirectionChoice.Up)
            {
                upButton.Feedback(correct, duration);
                downButton.BeginITI();
            }
            else
            {
                upButton.BeginITI();
                downButton.Feedback(correct, duration);
            }
        }

        public void BeginITI()
        {
            upButton.BeginITI();
            downButton.BeginITI();
        }

        public void BeginResponse(bool choosable)
        {
            upButton.BeginResponse(choosable);
            downButton.BeginResponse(choosable);
        }
    }

    [PropertyChoiceTitle("QCCQ Options", "QCCQOptions")]
    [StringFieldDisplay("ParameterDisplayText", "Parameter Display Text", "Parameters")]
    [StringFieldDisplay("QuitButtonText", "Quit Button Text", "Quit")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        public string BatteryStageName => "QCCQ";

        [DisplayInputField("ParameterDisplayText")]
        public string ParameterDisplayText { get; set; }
        [DisplayInputField("QuitButtonText")]
        public string QuitButtonText { get; set; }
    }

    /// <summary>
    /// Filled by ApplyConfiguration from the battery configuration at the start of each task.
    /// </summary>
    ConfigurationOptions configurationOptions;

    public enum TaskState
    {
        Menu,
        Trial,
        Response,
        Feedback,
        ITI,
        AwaitingStimulus,
        MAX,
    }

    /// <summary>
    /// Alt1 and Alt2 share their numbers with TrialState.Alt1 (3) and TrialState.Alt2 (5), which
    /// HandleTrialTransition relies on to tell whether the alternative being played is the target;
    /// None (8) equals TrialState.MAX.
    /// </summary>
    public enum TaskChoice
    {
        None = 8,
        Alt1 = 3,
        Alt2 = 5,
    }

    public enum DirectionChoice
    {
        Up,
        Down,
        None,
    }

    /// <summary>
    /// Steps run in declaration order because Update advances with trialState + 1: PreTrialFrame,
    /// Cue1, Cue1Pause, Alt1, Alt1Pause, Alt2, Alt2Pause, Cue2, then MAX, which requests Response.
    /// Reordering the members changes the trial sequence and breaks the numeric match with
    /// TaskChoice.
    /// </summary>
    [Serializable]
    public enum TrialState
    {
        PreTrialFrame,
        Cue1,
        Cue1Pause,
        Alt1,
        Alt1Pause,
        Alt2,
        Alt2Pause,
        Cue2,
        MAX,
    }

    /// <summary>
    /// Epoch timestamps of the most recent start of each presentation; they stay -1 until the first
    /// trial sets them and are logged with every response in the order q1, a1, a2, q2.
    /// </summary>
    double a1time = -1;
    double q1time = -1;
    double q2time = -1;
    double a2time = -1;
    double taskStartTime = -1;
    string assessmentName = "";
    GeneralPartLog trialLog;
    Stimuli.AssessmentInfo assessment;
    Stimuli.IIntervalTaskParameters intervalTask;
    IBinaryOutcomeAlgorithm algorithm;
    StimulusCollectionRenderer stim;
    GlobalRuntimeContext scriptContext;

    /// <summary>
    /// Clips for the current trial: index 0 plays for the target alternative, 1 for the other
    /// alternative, 2 for the pre-cue and 3 for the post-cue.
    /// </summary>
    IBGCStream[] stimuli;

    /// <summary>
    /// Passed to BuildSet at every ITI to prepare the next trial's stimulus set.
    /// </summary>
    bool[] trialSet = new bool[] {true, false, false, false };

    TaskChoice targetTrial = TaskChoice.None;

    int trialNum;

    /// <summary>
    /// MAX in either pending field means no transition is waiting; each handler resets its pending
    /// value to MAX after applying it.
    /// </summary>
    TaskState newTaskState = TaskState.MAX;
    TaskState taskState = TaskState.MAX;

    TrialState trialState = TrialState.MAX;
    TrialState newTrialState = TrialState.MAX;

    /// <summary>
    /// A single deadline in Time.time seconds, reused for the ITI, the pauses between presentations
    /// and feedback, since only one of these runs at a time.
    /// </summary>
    float fStateTimer;

    /// <summary>
    /// Wires each of the four direction buttons to AltInput with its alternative and direction, and
    /// hides the quit button when global player data is locked.
    /// </summary>
    private void Awake()
    {
        quitButton.onClick.AddListener(QuitButtonPressed);

        alt1Buttons.upButton.onClick += () => AltInput(TaskChoice.Alt1, DirectionChoice.Up);
        alt1Buttons.downButton.onClick += () => AltInput(TaskChoice.Alt1, DirectionChoice.Down);
        alt2Buttons.upButton.onClick += () => AltInput(TaskChoice.Alt2, DirectionChoice.Up);
        alt2Buttons.downButton.onClick += () => AltInput(TaskChoice.Alt2, DirectionChoice.Down);

        if (PlayerData.GlobalData.IsLocked)
        {
            quitButton.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // A pending transition or quit is applied before any per-state work, so a state never runs
        // its logic in a frame after it has been replaced.
        if (quitting ||  newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
            return;
        }

        switch (taskState)
        {
            // After its timer, ITI ends the task if the algorithm is done, starts a trial if the
            // stimuli are built, or otherwise moves to AwaitingStimulus.
            case TaskState.ITI:
                {
                    if (Time.time > fStateTimer)
                    {
                        if (algorithm.IsDone())
                        {
                            // Outputs are populated from the script context and logged with the
                            // task start time, and player data is saved before the Menu transition
                            // advances the battery.
                            JsonArray assessmentOutput = assessment.PopulateOutputs(scriptContext);
                            LogManager.LogAssessment(assessmentName, taskStartTime, assessmentOutput, scriptContext.Serialize());

                            PlayerData.Save();
                            newTaskState = TaskState.Menu;

                            PreBuiltNoise.ContinuousClipPlayer.Stop();

                            break;
                        }
                        else
                        {
                            if (stim.AllSoundsReady)
                            {
                                // A stimulus error ends the battery: ConfirmQuit sets quitting so
                                // the next frame aborts, and the report is cleared so the dialog
                                // is shown once.
                                if (!string.IsNullOrEmpty(stim.errorReport))
                                {
                                    ConfirmQuit();
                                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.OkOnly, "Stimulus Error", stim.errorReport);
                                    stim.errorReport = null;
                                }
                                else if (stim.cachedExceptions.Count > 0)
                                {
                                }
                                else
                                {
                                    newTaskState = TaskState.Trial;
                                }
                            }
                            else
                            {
                                newTaskState = TaskState.AwaitingStimulus;
                                break;
                            }
                        }
                    }
                    break;
                }
            // Polls every frame until the stimulus set finishes building, then applies the same
            // error check as ITI before starting the trial.
            case TaskState.AwaitingStimulus:
                {
                    if (stim.AllSoundsReady)
                    {
                        if (!string.IsNullOrEmpty(stim.errorReport))
                        {
                            ConfirmQuit();
                            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OkOnly, "Stimulus Error", stim.errorReport);
                            stim.errorReport = null;
                        }
                        else if (stim.cachedExceptions.Count > 0)
                        {
                        }
                        else
                        {
                            newTaskState = TaskState.Trial;
                        }
                    }
                    break;
                }
            // Advances at most one step per frame; PreTrialFrame always reports done, so the first
            // Trial frame moves to Cue1. When the last step hands over to MAX,
            // HandleTrialTransition requests Response, which the check at the end of Update
            // applies in the same frame.
            case TaskState.Trial:
                {
                    if (CheckTrialStateStatus(trialState))
                    {
                        newTrialState = trialState + 1;
                        HandleTrialTransition();
                    }

                    break;
                }
            // Feedback only waits out the duration that AltInput set, then returns to ITI for the
            // next trial.
            case TaskState.Feedback:
                {
                    if (Time.time > fStateTimer)
                    {
                        newTaskState = TaskState.ITI;
                    }
                    break;
                }
                // Menu and Response have no per-frame work; Response is left only through a click
                // handled by AltInput.
                case TaskState.Menu:
                    break;
                case TaskState.Response:
                    break;
                default:
                {
                    Debug.LogError($"Unexpected TaskState: {taskState}");
                    break;
                }

        }

        if (newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
        }
    }

    /// <summary>
    /// Asks for confirmation; only a Yes answer stops playback and sets quitting.
    /// </summary>
    void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?", response => 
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
    /// Stops both clip players immediately, so no sound continues while the next Update moves the
    /// panel to Menu.
    /// </summary>
    void ConfirmQuit()
    {
        clipPlayer.Stop(false);
        PreBuiltNoise.ContinuousClipPlayer.Stop();
        quitting = true;
    }

    /// <summary>
    /// Applies newTrialState. Cue and alternative steps highlight their button and start a clip,
    /// pause steps set the inter-stimulus deadline, and MAX clears all highlights and requests
    /// Response. Example: with targetTrial Alt2 (5), entering Alt1 (3) plays stimuli[1] and
    /// entering Alt2 (5) plays stimuli[0].
    /// </summary>
    public void HandleTrialTransition()
    {
        switch (newTrialState)
        {
            case TrialState.PreTrialFrame:
                {
                    Debug.LogError($"Invalid newTrialState: {newTrialState}");
                    break;
                }
            case TrialState.Cue1:
                {
                    HighlightTrialButton(newTrialState);
                    clipPlayer.PlayStream(stimuli[2]);
                    break;
                }
            case TrialState.Cue2:
                {
                    HighlightTrialButton(newTrialState);
                    clipPlayer.PlayStream(stimuli[3]);
                    break;
                }
            case TrialState.Alt1:
            case TrialState.Alt2:
                {
                    HighlightTrialButton(newTrialState);

                    // Works only because TaskChoice.Alt1 and Alt2 hold the same numbers as
                    // TrialState.Alt1 and Alt2.
                    int playingInterval = ((int)newTrialState == (int)targetTrial ? 0 : 1);
                    clipPlayer.PlayStream(stimuli[playingInterval]);

                    break;
                }
            case TrialState.Cue1Pause:
            case TrialState.Alt1Pause:
            case TrialState.Alt2Pause:
                {
                    HighlightTrialButton(newTrialState);
                    // InterStimulusInterval, in seconds, is added to Time.time;
                    // CheckTrialStateStatus ends the pause once this deadline passes.
                    fStateTimer = Time.time + (float)intervalTask.InterStimulusInterval;
                    break;
                }
            case TrialState.MAX:
                {
                    HighlightTrialButton(newTrialState);
                    newTaskState = TaskState.Response;
                    break;
                }
            default:
                {
                    Debug.LogError($"Unexpected TrialState: {newTrialState}");
                    break;
                }                
        }
        trialState = newTrialState;
        newTrialState = TrialState.MAX;
    }

    /// <summary>
    /// Applies newTaskState, or Menu when quitting, and sets up the state being entered. Menu
    /// resets every button and returns early after either aborting (on quit) or advancing the
    /// battery. Other states fall through to record the new state and clear the pending one.
    /// </summary>
    public void HandleTaskTransition()
    {
        if (quitting)
        {
            newTaskState = TaskState.Menu;
        }

        switch (newTaskState)
        {
            case TaskState.Menu:
                {
                    preCueButton.BeginITI();
                    alt1Buttons.BeginITI();
                    alt2Buttons.BeginITI();
                    postCueButton.BeginITI();

                    preCueButton.Cue(false);
                    alt1Buttons.Cue(false);
                    alt2Buttons.Cue(false);
                    postCueButton.Cue(false);

                    taskState = newTaskState;
                    newTaskState = TaskState.MAX;

                    // quitting is cleared before AbortBattery, so a later BeginTask on this panel
                    // does not start with a quit still pending.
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
                }
            case TaskState.ITI:
                {
                    // The next trial's set is built here, at the start of the ITI; Update checks
                    // AllSoundsReady only after the ITI timer has passed.
                    stim.BuildSet(trialSet);
                    fStateTimer = Time.time + (float)intervalTask.InterTrialInterval;

                    preCueButton.BeginITI();
                    alt1Buttons.BeginITI();
                    alt2Buttons.BeginITI();
                    postCueButton.BeginITI();
                    if (bshowparams)
                    {
                        ParameterDisplay.text = assessment.GetControlledParameterDisplay();
                    }
                    break;
                }    
            case TaskState.Trial:
                {
                    // Clips are equalized and centered using MinimumStimulusInterval, then a coin
                    // flip picks the target: a Random.value above 0.5 gives Alt1, otherwise Alt2.
                    stimuli = stim.GetClips().EqualizeAndCenter(intervalTask.MinimumStimulusInterval).ToArray();
                    targetTrial = UnityEngine.Random.value > 0.5f ? TaskChoice.Alt1 : TaskChoice.Alt2;

                    // PreTrialFrame makes the next Trial update advance to Cue1 and start the
                    // first clip.
                    trialState = TrialState.PreTrialFrame;
                    break;
                }
            case TaskState.Response:
                {
                    // Only the alternative buttons accept responses; the cue buttons enter the
                    // response look but cannot be chosen.
                    preCueButton.BeginResponse(false);
                    alt1Buttons.BeginResponse(true);
                    alt2Buttons.BeginResponse(true);
                    postCueButton.BeginResponse(false);

                    break;
                }
            case TaskState.Feedback:
                {
                    break;
                }
            case TaskState.AwaitingStimulus:
                {
                    break;
                }
            default:
                {
                    Debug.LogError($"Unexpected TaskState: {newTaskState}");
                    break;
                }
        }
        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }

    /// <summary>
    /// Reports whether the current step has finished: clip steps when the player stops, pause steps
    /// when fStateTimer passes, and PreTrialFrame at once.
    /// </summary>
    private bool CheckTrialStateStatus(TrialState state)
    {
        switch (state)
        {
            case TrialState.PreTrialFrame:
                {
                    return true;
                }
            case TrialState.Cue1:
            case TrialState.Alt1:
            case TrialState.Alt2:
            case TrialState.Cue2:
                {
                    return !clipPlayer.IsPlaying;
                }
            case TrialState.Cue1Pause:
            case TrialState.Alt1Pause:
            case TrialState.Alt2Pause:
                {
                    return Time.time > fStateTimer;
                }
            default:
                {
                    Debug.LogError($"Unexpected TrialState: {state}");
                    return true;
                }
        }
    }

    /// <summary>
    /// Cues at most one button, the one for the step being entered; pause steps and MAX match none,
    /// so all cues go off. It also records the start time of each presentation for the trial log.
    /// </summary>
    public void HighlightTrialButton(TrialState state)
    {
        if((int)state >= (int)TrialState.Cue1 && (int)state <= (int)TrialState.MAX)
        {
            preCueButton.Cue(state == TrialState.Cue1);
            alt1Buttons.Cue(state == TrialState.Alt1);
            alt2Buttons.Cue(state == TrialState.Alt2);
            postCueButton.Cue(state == TrialState.Cue2);
        }
        else
        {
            Debug.LogError($"Unexpected TrialState: {state}");
        }

        switch (state)
        {
            case TrialState.Cue1:
                {
                    q1time = Epoch.Time;
                    break;
                }
            case TrialState.Alt1:
                {
                    a1time = Epoch.Time;
                    break;
                }
            case TrialState.Alt2:
                {
                    a2time = Epoch.Time;
                    break;
                }
            case TrialState.Cue2:
                {
                    q2time = Epoch.Time;
                    break;
                }
        }
 
    }

    /// <summary>
    /// Starts a run on a clone of the assessment. It initializes parameters, scripts and the
    /// algorithm, opens the trial log and requests ITI, which the next Update applies.
    /// ApplyConfiguration runs before the type check, so the button texts are set even when the
    /// stage is skipped.
    /// </summary>
    public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;
        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);
        intervalTask = assessment.TaskConfiguration as IIntervalTaskParameters;

        ApplyConfiguration();
        // Without interval parameters no trial can run, so any response to the dialog advances to
        // the next battery stage and nothing else is set up.
        if (intervalTask == null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OkOnly, "Unknown Failure", "QAAQTaskEngine received inappropriate Stimulus type.  Report to developer.",
                (ModalDialog.Response _) => BatteryManager.AdvanceBatteryStage());
            return;
        }
        
        stim = assessment.StimulusCollection.ConstructSound();
        assessment.InitializeScripts(scriptContext);

        algorithm = intervalTask.GetAlgorithm();

        algorithm.Initialize(0.25);

        assessment.InitializeAssessment();

        trialNum = 0;
        taskStartTime = Epoch.Time;

        assessmentName = assessment.Name;
        if (string.IsNullOrEmpty(assessmentName))
        {
            // Example: an unnamed assessment with stimuli titled Tone and Noise becomes
            // Custom_Tone_Noise before it is sanitized.
            assessmentName = "Custom_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
        }

        // Remove any undesirable characters from assessment name, and limit length
        assessmentName = assessmentName.SanitizeForFilename(' ', "CustomAssessment");

        // Setup Log file
        trialLog = LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType._4I2C, assessment, scriptContext.Serialize());

        newTaskState = TaskState.ITI;

        // Both testing flags stay fixed for the run: the parameter display is filled here and at
        // each ITI, and the feedback flag decides which path AltInput takes.
        bshowparams = assessment.TestingFeatures.GetDisplayParameters();
        bshowfeedback = assessment.TestingFeatures.GetDisplayFeedback();

        ParameterDisplay.gameObject.SetActive(bshowparams);
        if (bshowparams)
        {
            ParameterDisplay.text = assessment.GetControlledParameterDisplay();
        }
        
        preCueButton.BeginITI();
        alt1Buttons.BeginITI();
        alt2Buttons.BeginITI();
        postCueButton.BeginITI();
    }

    /// <summary>
    /// Scores a click as correct only when the clicked alternative is the target and its direction
    /// matches correctDirection. Logs one record with the target and response indices (0 for Alt1,
    /// 1 for Alt2, -1 otherwise), the presentation times and the parameters, then submits the
    /// result to the algorithm. Finally it either shows feedback and enters Feedback, or goes
    /// straight to ITI.
    /// </summary>
    public void AltInput(TaskChoice choice, DirectionChoice direction)
    {
        clipPlayer.Stop(false);

        DirectionChoice correctDirection = DirectionChoice.Up;
        Debug.LogError($"Direction unimplemented");

        bool correct = (choice == targetTrial) && (direction == correctDirection);

        int target;
        switch (targetTrial)
        {
            case TaskChoice.Alt1:
                target = 0;
                break;
            case TaskChoice.Alt2:
                target = 1;
                break;
            default:
                Debug.LogError($"Unexpected TaskChoice: {targetTrial}");
                target = 0;
                break;
        }

        int response = choice == TaskChoice.Alt1 ? 0 : choice == TaskChoice.Alt2 ? 1 : -1;

        Debug.LogError($"Direction unlogged");

        trialLog.LogJsonObject(new JsonObject
        {
            {"Trial", trialNum },
            {"TargetInterval", target },
            {"ResponseInterval", response },
            {"CorrectResponse", correct },
            {"PresentationTimes", new JsonArray() { q1time, a1time, a2time, q2time } },
            {"ResponseTime", Epoch.Time },
            {"Parameters", assessment.GetLoggedParameters()},
        });

        algorithm.SubmitTrialResult(correct);

        // With feedback on, the clicked button shows the result; after a wrong answer, the target
        // alternative's correct-direction button is also shown as correct. fStateTimer then holds
        // the end of feedback for the Feedback state.
        if (bshowfeedback)
        {
            float feedbackDuration = (float)intervalTask.FeedbackDuration;
            switch (choice)
            {
                case TaskChoice.Alt1:
                    {
                        alt1Buttons.Feedback(correct, feedbackDuration, direction);
                        break;
                    }
                case TaskChoice.Alt2:
                    {
                        alt2Buttons.Feedback(correct, feedbackDuration, direction);
                        break;
                    }
                default:
                    {
                        Debug.LogError($"Unrecognized TaskChoice: {choice}");
                        break;
                    }
            }

            if (!correct)
            {
                switch (targetTrial)
                {
                    case TaskChoice.Alt1:
                        {
                            alt1Buttons.Feedback(true, feedbackDuration, correctDirection);

                            break;
                        }
                    case TaskChoice.Alt2:
                        {
                            alt2Buttons.Feedback(true, feedbackDuration, correctDirection);
                            break;
                        }
                    default:
                        {
                            Debug.LogError($"Unrecognized TaskChoice: {choice}");
                            break;
                        }
                }
            }

            fStateTimer = Time.time + feedbackDuration;
            newTaskState = TaskState.Feedback;
        }

        else
        {
            newTaskState = TaskState.ITI;
        }

        // Incremented after logging, so trial records are numbered from 0.
        trialNum++;
    }

    /// <summary>
    /// Maps each presentation step to 0 or 1: Cue1 and Alt1 give 0, Alt2 and Cue2 give 1, and any
    /// other step logs an error and gives 0.
    /// </summary>
    int GetPresentationNum(TrialState state)
    {
        switch (state)
        {
            case TrialState.Cue1:
                {
                    return 0;
                }
            case TrialState.Alt1:
                {
                    return 0;
                }
            case TrialState.Alt2:
                {
                    return 1;
                }
            case TrialState.Cue2:
                {
                    return 1;
                }
            default:
                {
                    Debug.LogError($"Unexpected TrialState: {state}");
                    return 0;
                }
        }
    }

    public override void FocusAcquired()
    {
    }

    /// <summary>
    /// Stops and clears both players, cleans up the assessment and drops the references for the
    /// run; BeginTask must run again before any task state can use them.
    /// </summary>
    public override void FocusLost()
    {
        clipPlayer.Clear();
        PreBuiltNoise.ContinuousClipPlayer.Clear();

        assessment.Cleanup();

        trialLog = null;
        stimuli = null;
        stim = null;
        assessment = null;
        algorithm = null;
        intervalTask = null;
    }

    /// <summary>
    /// Reads this stage's options from the battery and passes the quit and parameter texts to their
    /// localized components.
    /// </summary>
    void ApplyConfiguration()
    {
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

        quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);

        ParameterDisplay.GetComponent<LocalizedText>().SetText(configurationOptions.ParameterDisplayText);
    }
}
