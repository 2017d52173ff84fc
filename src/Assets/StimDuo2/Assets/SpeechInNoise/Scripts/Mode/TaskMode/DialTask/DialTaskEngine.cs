/*
 * Runs a dial-adjustment listening task as a per-frame state machine. The listener turns a dial,
 * and the stimulus is replayed at the dial's current step until they submit. BeginTask sets up the
 * assessment, stimulus renderer, algorithm and log and queues ITI. Update polls timers, readiness
 * and playback, and HandleTaskTransition applies the queued changes, with MAX meaning no change is
 * pending. Each presentation copies the dial step into the task parameters and records it;
 * SubmitClicked logs the recorded steps, passes the last one to the algorithm and starts the next
 * trial. Finishing or quitting returns to Menu and advances or aborts the battery.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using Stimuli.PreBuiltNoise;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialTaskEngine : ModePanel
{

    [Header("Engine References")]
    [SerializeField]
    private RALNOFENClipPlayer clipPlayer = default;


    [Header("Task Displays")]
    [SerializeField]
    private Text titleText = default;
    [SerializeField]
    private Text increaseText = default;
    [SerializeField]
    private Text decreaseText = default;
    [SerializeField]
    private Text ParameterDisplay = default;
    [SerializeField]
    private TaskDial taskDial = default;


    [Header("Control Elements")]
    [SerializeField]
    private RotatorButton rotateRightButton = default;
    [SerializeField]
    private RotatorButton rotateLeftButton = default;
    [SerializeField]
    private Button submitButton = default;
    [SerializeField]
    private Button quitButton = default;

    private bool quitting = false;
    /// <summary>
    /// Read from the assessment's testing features in BeginTask. When it is true, the parameter
    /// text is refreshed on every presentation.
    /// </summary>
    private bool showParams = false;

    private GeneralPartLog trialLog;
    private AssessmentInfo assessment;
    private IDialTaskParameters dialTask;
    private RALNOFEN.Parameters.Algorithms.IResponseCollectionAlgorithm algorithm;
    private StimulusCollectionRenderer stim;
    private GlobalRuntimeContext scriptContext;

    private IBGCStream stimulus;

    private readonly bool[] trialSet = new bool[] { true };
    /// <summary>
    /// Steps presented during the current trial, in order. The list is logged and cleared on
    /// submit; for example, playing at 4, then 6, then 6 logs [4,6,6].
    /// </summary>
    private readonly List<int> presentationSteps = new List<int>();

    private int trialNum;
    /// <summary>
    /// Step of the most recent presentation. This value, not the dial's current position, is what
    /// SubmitClicked gives the algorithm, so a turn the listener has not yet heard is not
    /// submitted.
    /// </summary>
    private int lastPlayback;
    private double taskStartTime = -1;
    private string assessmentName = "";

    public enum TaskState
    {
        Menu,
        ITI,
        AwaitingStimulus,
        Stimulus,
        ISI,
        MAX
    }

    private TaskState taskState;
    private TaskState newTaskState;
    private float stateTimer;

    private void Awake()
    {
        taskState = TaskState.Menu;
        newTaskState = TaskState.MAX;

        trialNum = 0;
        lastPlayback = 0;

        quitButton.onClick.AddListener(QuitButtonPressed);
        submitButton.onClick.AddListener(SubmitClicked);
        // The rotate buttons drive the dial through its own callbacks.
        rotateRightButton.Initialize(taskDial.RotateRightCallback);
        rotateLeftButton.Initialize(taskDial.RotateLeftCallback);
        if (RALNOFEN.Users.PlayerData.GlobalData.IsLocked)
        {
            quitButton.gameObject.SetActive(false);
        }

    }

    private void Update()
    {
        // A pending transition or quit is applied first and ends the frame. Otherwise the current
        // state is polled, and any transition it requests is applied at the bottom of Update.
        if (quitting || newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
            return;
        }

        switch (taskState)
        {
            case TaskState.ITI:
                {
                    if (Time.time > stateTimer)
                    {
                        if (algorithm.IsDone())
                        {

                            // When done, the step value goes to the task before the outputs are
                            // gathered, logged and saved; the Menu transition then advances the
                            // battery.
                            double stepValue = algorithm.GetOutputStepValue();
                            dialTask.SetOutputStepValue(stepValue);

                            JsonArray results = assessment.PopulateOutputs(scriptContext);
                            LogManager.LogAssessment(assessmentName, taskStartTime, results, scriptContext.Serialize());

                            PlayerData.Save();

                            newTaskState = TaskState.Menu;
                            ContinuousClipPlayer.Stop();
                        }
                        else
                        {
                            // The step is read after the ITI entry has reset the dial, so the
                            // first presentation uses the reset step plus any turns made since.
                            lastPlayback = taskDial.GetCurrentStep();
                            dialTask.SetStepValue(lastPlayback);
                            presentationSteps.Add(lastPlayback);

                            if (showParams)
                            {
                                ParameterDisplay.text = assessment.GetControlledParameterDisplay();
                            }

                            // Play a new stimulus
                            stim.BuildSet(trialSet);
                            newTaskState = TaskState.AwaitingStimulus;
                            // Submission is possible only once a trial's first presentation has
                            // been queued.
                            submitButton.interactable = true;
                        }
                    }
                }

                break;
            case TaskState.ISI:
                {
                    if (Time.time > stateTimer)
                    {
                        // Build Stimulus
                        lastPlayback = taskDial.GetCurrentStep();
                        dialTask.SetStepValue(lastPlayback);
                        presentationSteps.Add(lastPlayback);

                        if (showParams)
                        {
                            ParameterDisplay.text = assessment.GetControlledParameterDisplay();
                        }

                        stim.RebuildStimulus(true);

                        // Go to play
                        newTaskState = TaskState.AwaitingStimulus;
                    }
                }

                break;
            case TaskState.AwaitingStimulus:
                {
                    if (stim.AllSoundsReady)
                    {
                        if (!string.IsNullOrEmpty(stim.errorReport))
                        {
                            ConfirmQuit();
                            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Stimulus Error", stim.errorReport);
                            stim.errorReport = null;
                            break; // Don't play buggy stimuli
                        }
                        // If there are cached exceptions but no error report, the state stays in
                        // AwaitingStimulus.
                        if (stim.cachedExceptions.Count > 0) break;
                        newTaskState = TaskState.Stimulus;
                    }
                }

                break;
            case TaskState.Stimulus:
                {
                    if (!clipPlayer.IsPlaying)
                    {
                        // Playback ends in an ISI wait and then a replay. This loop repeats until
                        // SubmitClicked queues ITI.
                        newTaskState = TaskState.ISI;
                    }
                }

                break;
            case TaskState.Menu:
                break;
            default:
                Debug.LogError($"Unexpected {nameof(TaskState)}: {taskState}");
                break;
        }

        if (newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
        }
    }

    public void HandleTaskTransition()
    {
        if (quitting)
        {
            newTaskState = TaskState.Menu;
        }

        switch (newTaskState)
        {
            case TaskState.Menu:
                taskState = newTaskState;
                newTaskState = TaskState.MAX;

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
            case TaskState.ITI:
                // The deadline is set before the dial reset, so any time the reset takes is
                // counted within the inter-trial wait. The dial is reset only when more trials
                // will follow.
                stateTimer = Time.time + (float)dialTask.InterTrialDuration;

                if (!algorithm.IsDone()) // Preparing the dial (reset step) can take a bit.
                {
                    taskDial.Initialize(dialTask.MaskBounds, dialTask.StepRange, dialTask.InitialStepValue, dialTask.RotationsPerStep);
                }
                break;
            case TaskState.ISI:
                stateTimer = Time.time + (float)dialTask.InterStimulusDuration;
                break;
            case TaskState.Stimulus:
                // Plays the first rendered clip directly, without a separate preparation state.
                stimulus = stim.GetClips().First();
                clipPlayer.PlayStream(stimulus);
                break;
            case TaskState.AwaitingStimulus:
                // Do Nothing
                break;
            default:
                Debug.LogError($"Unexpected {nameof(TaskState)}: {newTaskState}");
                break;
        }

        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }

    public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;

        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);

        // A configuration of the wrong type shows an alert that advances the battery when
        // dismissed, and leaves the state at Menu.
        dialTask = assessment.TaskConfiguration as IDialTaskParameters;
        if (dialTask is null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Unknown Failure",
                "DialTask received inappropriate Stimulus type.  Report to developer.",
                (_) => { BatteryManager.AdvanceBatteryStage(); });
            return;
        }

        stim = assessment.StimulusCollection.ConstructSound();
        assessment.InitializeScripts(scriptContext);

        algorithm = dialTask.GetAlgorithm();
        algorithm.Initialize();

        assessment.InitializeAssessment();
        trialNum = 0;

        // Initialize Log File
        taskStartTime = Epoch.Time;
        assessmentName = assessment.Name;
        // Without a name, the log is named after the stimulus titles joined with underscores and
        // then sanitized for use as a file name.
        if (string.IsNullOrEmpty(assessmentName))
        {
            assessmentName = "Custom_" + string.Join(
                "_",
                from x in assessment.StimulusCollection.Stimuli
                select x.ItemTitle);
        }

        assessmentName = FilePath.SanitizeForFilename(assessmentName);
        trialLog = LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.DialTask, assessment,
            scriptContext.Serialize()
            );

        // Transition to New State
        newTaskState = TaskState.ITI;

        showParams = assessment.TestingFeatures.GetDisplayParameters();

        titleText.text = dialTask.TitleText;
        increaseText.text = dialTask.IncreaseText;
        decreaseText.text = dialTask.DecreaseText;

        // The parameter display is hidden unless testing features ask for it.
        ParameterDisplay.gameObject.SetActive(showParams);
        if (showParams)
        {
            ParameterDisplay.text = assessment.GetControlledParameterDisplay();
        }
    }

    private void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Question,
            "Confirm Quit", "Are you sure you want to quit the current battery?",
            response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Confirm:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.Cancel:
                        break;
                    default:
                        Debug.LogError($"Unexpected {nameof(ModalDialog.Response)}: {response}");
                        break;
                }
            });
    }

    /// <summary>
    /// Stops both players and only raises the flag. The Menu transition and the battery abort
    /// happen on the next Update.
    /// </summary>
    private void ConfirmQuit()
    {
        clipPlayer.Stop(false);
        ContinuousClipPlayer.Stop();
        quitting = true;
    }

    /// <summary>
    /// Disabling submit allows one submission per trial. The log records every step presented in
    /// the trial, while the algorithm receives only the last one: with steps [4,6,6] it gets 6. The
    /// step list is then cleared for the next trial.
    /// </summary>
    public void SubmitClicked()
    {
        submitButton.interactable = false;

        trialLog.LogJsonObject(new JsonObject()
            .Add("Trial", trialNum)
            .Add("SubmissionTime", Epoch.Time)
            .Add("PresentationSteps", RALNOFEN.Utility.JsonUtility.ToJsonArray(presentationSteps))
            .Add("Parameters", assessment.GetLoggedParameters()));

        algorithm.SubmitTrialResult(lastPlayback);
        newTaskState = TaskState.ITI;

        trialNum++;
        presentationSteps.Clear();
    }


    public override void FocusAcquired()
    {

    }

    /// <summary>
    /// Clears the step list and the players, releases the assessment and drops references.
    /// BeginTask must run again before the task can be used.
    /// </summary>
    public override void FocusLost()
    {

        presentationSteps.Clear();

        clipPlayer.Clear();
        ContinuousClipPlayer.Clear();
        assessment.Cleanup();

        trialLog = null;
        stimulus = null;
        stim = null;
        assessment = null;
        algorithm = null;
        dialTask = null;
    }
}
