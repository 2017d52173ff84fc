/*
 * Runs the yes/no task as a per-frame state machine. BeginTask prepares the assessment, the
 * algorithm, the log and the catch-trial countdown, then queues ITI. Each Update polls the current
 * state and may queue the next one in newTaskState, which HandleTaskTransition applies by running
 * that state's entry actions. Button callbacks also only queue a state, so their effect lands in
 * the next Update. Trials cycle through ITI, AwaitingStimulus, AwaitingStimulusPreparation,
 * Stimulus and AwaitingResponse, with detours through the error or timeout delay and possibly
 * LapseAdmonishment, until the algorithm reports done and the battery advances.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.UI;

using LightJson;

using RALNOFEN.IO;
using RALNOFEN.Localization;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.ModifiedHughsonWestlake;
using RALNOFEN.UI.Panels;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Scripting;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Stimuli;
using Stimuli.PreBuiltNoise;

/// <summary>
/// The auditory yes/no task: each trial plays the assessment's stimulus (a catch trial plays it without its target),
/// then asks whether the target was heard. Answers to regular trials feed the algorithm; a "yes" to a catch trial is
/// a false alarm, and once more false alarms than forgiven are made, each one brings up the error text.
/// </summary>
public class YesNoTaskEngine : ModePanel
{
    public enum TaskState
    {
        Menu,
        ITI,
        AwaitingStimulus,
        AwaitingStimulusPreparation,
        Stimulus,
        AwaitingResponse,
        ErrorForcedDelay,
        TimeoutForcedDelay,
        ErrorButtonWait,
        LapseAdmonishment,
        /// <summary>
        /// MAX is not a real state: newTaskState holds MAX when no transition is pending.
        /// </summary>
        MAX,
    }

    /// <summary>
    /// clipPlayer plays the prepared stimulus clip; Update treats IsPlaying going false as the end
    /// of the presentation.
    /// </summary>
    [Header("Engine References")]
    [SerializeField] Stimuli.Pod.PodAwareClipPlayer clipPlayer = null;

    [Header("Task Displays")]
    [SerializeField] Text ParameterDisplay = null;
    [SerializeField] Text instructionsText = null;
    [SerializeField] Text errorText = null;
    [SerializeField] GameObject errorTextPanel = null;
    [SerializeField] ProgressBarUI progressBarUI = null;
    [SerializeField] Text engagementTitleText = null;
    [SerializeField] Text engagementBodyText = null;
    [SerializeField] GameObject engagementPanel = null;

    [Header("Control Elements")]
    [SerializeField] Button yesButton = null;
    [SerializeField] Button noButton = null;
    [SerializeField] Button quitButton = null;
    [SerializeField] Button errorConfirmButton = null;
    [SerializeField] Button engagementYesButton = null;
    [SerializeField] Button engagementNoButton = null;

    /// <summary>
    /// The yes/no task's texts (shared with the pod yes/no task).
    /// </summary>
    [PropertyChoiceTitle("Yes/No Options", "YesNoOptions")]
    [StringFieldDisplay(nameof(ErrorConfirmedText), "Error Confirmed Button Text", "Acknowledged")]
    [StringFieldDisplay(nameof(QuitButtonText), "Quit Button Text", "Quit")]
    [StringFieldDisplay(nameof(EngagementTitleText), "Engagement Title Text", "Are you ready to continue?")]
    [MultiLineStringFieldDisplay(nameof(EngagementBodyText), "Engagement Body Text",
        "Press \"Yes\" if you are ready.\nPress \"No\" if you require a break.")]
    [StringFieldDisplay(nameof(EngagementYesButtonText), "Engagement Yes Button Text", "Yes")]
    [StringFieldDisplay(nameof(EngagementNoButtonText), "Engagement No Button Text", "No")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        public string BatteryStageName { get { return "Yes/No"; } }

        [DisplayInputField(nameof(ErrorConfirmedText))] public string ErrorConfirmedText { get; set; }
        [DisplayInputField(nameof(QuitButtonText))] public string QuitButtonText { get; set; }
        [DisplayInputField(nameof(EngagementTitleText))] public string EngagementTitleText { get; set; }
        [DisplayInputField(nameof(EngagementBodyText))] public string EngagementBodyText { get; set; }
        [DisplayInputField(nameof(EngagementYesButtonText))] public string EngagementYesButtonText { get; set; }
        [DisplayInputField(nameof(EngagementNoButtonText))] public string EngagementNoButtonText { get; set; }
    }

    /// <summary>
    /// Counted in seconds from the moment the error button becomes pressable; a later press brings
    /// up the engagement panel before the next trial.
    /// </summary>
    const float ENGAGEMENT_TIMEOUT = 5.0f;

    /// <summary>
    /// Set by ConfirmQuit; it makes the next transition go to Menu and abort the battery instead of
    /// advancing it.
    /// </summary>
    bool quitting;
    bool showParams;
    GeneralPartLog trialLog;
    double taskStartTime = -1;
    double presentationTime = -1;
    double responseWindowStartTime = -1;

    AssessmentInfo assessment;
    IYesNoTask yesNoTask;
    IBinaryOutcomeAlgorithm algorithm;
    StimulusCollectionRenderer stim;
    GlobalRuntimeContext scriptContext;
    /// <summary>
    /// Holds the pending stream preparation started on entering AwaitingStimulusPreparation, and is
    /// set to null once the clip plays.
    /// </summary>
    Task stimulusPreparationTask;
    string assessmentName = "";

    /// <summary>
    /// Counts the regular trials still to run before a catch trial; 0 makes the current trial a
    /// catch trial.
    /// </summary>
    int catchTrialCountdown = -1;
    int catchTrialCount;
    int falseAlarmCount;
    int timeoutCount;
    /// <summary>
    /// Holds one entry per trial answered by button: the gap from the response window opening to
    /// the press. Timeouts add nothing.
    /// </summary>
    readonly List<double> responseTimes = new List<double>();

    int trialNum;
    TaskState taskState;
    TaskState newTaskState;
    /// <summary>
    /// A Time.time deadline whose meaning depends on the state: the end of the interval, the
    /// response timeout, the end of the forced delay, or the moment the error button became
    /// pressable.
    /// </summary>
    float stateTimer;

    bool IsCatchTrial => catchTrialCountdown == 0;

    /// <summary>
    /// The decision rule of a response: a regular trial's answer goes to the algorithm and the task moves on; a "yes"
    /// to a catch trial is a false alarm, forgiven up to the task's count and otherwise shown as an error.
    /// </summary>
    public static TaskState NextStateAfterResponse(bool catchTrial, bool heard, int falseAlarms, int falseAlarmsForgiven)
    {
        // The false alarm is counted before this call. With one forgiven, the first catch-trial
        // yes (1 > 1 is false) goes to ITI and the second (2 > 1) goes to ErrorForcedDelay.
        return catchTrial && heard && falseAlarms > falseAlarmsForgiven ? TaskState.ErrorForcedDelay : TaskState.ITI;
    }

    void Awake()
    {
        taskState = TaskState.Menu;
        newTaskState = TaskState.MAX;

        quitButton.onClick.AddListener(QuitButtonPressed);
        yesButton.onClick.AddListener(() => ResponseClicked(true));
        noButton.onClick.AddListener(() => ResponseClicked(false));
        errorConfirmButton.onClick.AddListener(ErrorConfirmClicked);
        // The argument is abort, so yes (ready to continue) passes false and no (needs a break)
        // passes true.
        engagementYesButton.onClick.AddListener(() => EngagementClicked(false));
        engagementNoButton.onClick.AddListener(() => EngagementClicked(true));

        if (PlayerData.GlobalData.IsLocked)
        {
            quitButton.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // While quitting, state polling is skipped so the transition can force Menu at once.
        if (quitting || newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
            return;
        }

        switch (taskState)
        {
            case TaskState.ITI:
                if (Time.time > stateTimer)
                {
                    // The algorithm is only asked after the interval has run, so the last trial's
                    // interval still plays out before the assessment finishes.
                    if (algorithm.IsDone())
                    {
                        FinishAssessment();
                        newTaskState = TaskState.Menu;
                    }
                    else
                    {
                        newTaskState = TaskState.AwaitingStimulus;
                    }
                }
                break;

            case TaskState.AwaitingStimulus:
                if (stim.AllSoundsReady)
                {
                    // A report from the stimulus build ends the battery: ConfirmQuit sets the flag
                    // the next Update acts on, and the report is cleared so the dialog appears
                    // only once.
                    if (!string.IsNullOrEmpty(stim.errorReport))
                    {
                        ConfirmQuit();
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Error, "Stimulus Error", stim.errorReport, null, null, true);
                        stim.errorReport = null;
                    }
                    else if (stim.cachedExceptions.Count <= 0)
                    {
                        newTaskState = TaskState.AwaitingStimulusPreparation;
                    }
                }
                break;

            case TaskState.AwaitingStimulusPreparation:
                if (stimulusPreparationTask.IsCompleted)
                {
                    newTaskState = TaskState.Stimulus;
                }
                break;

            case TaskState.Stimulus:
                // The end of playback opens the response window.
                if (!clipPlayer.IsPlaying)
                {
                    newTaskState = TaskState.AwaitingResponse;
                }
                break;

            case TaskState.AwaitingResponse:
                // Without a timeout, the task waits for a button press however long it takes.
                if (yesNoTask.HasTimeout() && Time.time > stateTimer)
                {
                    HandleTimeout();
                }
                break;

            case TaskState.ErrorForcedDelay:
            case TaskState.TimeoutForcedDelay:
                if (Time.time > stateTimer)
                {
                    // After the forced delay, the confirm button is enabled, and the state then
                    // waits for ErrorConfirmClicked.
                    newTaskState = TaskState.ErrorButtonWait;
                }
                break;

            case TaskState.Menu:
            case TaskState.ErrorButtonWait:
            // These states change only through button callbacks.
            case TaskState.LapseAdmonishment:
                break;

            default:
                Debug.LogError(string.Format("Unexpected TaskState: {0}", taskState));
                break;
        }

        // A state queued during this frame is entered right away rather than on the next frame.
        if (newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
        }
    }

    public void HandleTaskTransition()
    {
        // Quitting overrides any queued state.
        if (quitting)
        {
            newTaskState = TaskState.Menu;
        }

        switch (newTaskState)
        {
            case TaskState.Menu:
                SetResponseVisibility(false);
                // Menu sets and clears the state itself, because the returns below skip the shared
                // assignment at the end.
                taskState = newTaskState;
                newTaskState = TaskState.MAX;
                instructionsText.text = "";

                if (quitting)
                {
                    quitting = false;
                    BatteryManager.AbortBattery();
                    return;
                }
                BatteryManager.AdvanceBatteryStage();
                return;

            case TaskState.ITI:
                SetResponseVisibility(false);
                instructionsText.text = "";
                // By this point EndTrial has already updated the countdown, so IsCatchTrial below
                // refers to the coming trial.
                stateTimer = Time.time + (float)yesNoTask.InterTrialInterval;

                // a catch trial plays the stimulus without its target
                stim.BuildSet(new[] { !IsCatchTrial });

                if (showParams)
                {
                    ParameterDisplay.text = assessment.GetControlledParameterDisplay();
                }
                break;

            case TaskState.AwaitingStimulusPreparation:
                // Only the first clip of the collection is streamed.
                stimulusPreparationTask = clipPlayer.PrepareStreamAsync(stim.GetClips().First(), false);
                if (!stimulusPreparationTask.IsCompleted)
                {
                    break;
                }
                // A preparation that has already finished skips the polling state. Setting
                // newTaskState first makes the final assignment record Stimulus.
                newTaskState = TaskState.Stimulus;
                goto case TaskState.Stimulus;

            case TaskState.Stimulus:
                instructionsText.text = yesNoTask.PresentationText;
                presentationTime = Epoch.Time;
                clipPlayer.Play();
                stimulusPreparationTask = null;
                break;

            case TaskState.AwaitingResponse:
                SetResponseVisibility(true);
                instructionsText.text = yesNoTask.ResponseText;
                responseWindowStartTime = Epoch.Time;
                // Added to Time.time as seconds; Update only enforces it when HasTimeout is true.
                stateTimer = Time.time + (float)yesNoTask.Timeout;
                break;

            case TaskState.ErrorForcedDelay:
            case TaskState.TimeoutForcedDelay:
                bool timeout = newTaskState == TaskState.TimeoutForcedDelay;
                stateTimer = Time.time + (float)(timeout ? yesNoTask.TimeoutTextDuration : yesNoTask.ErrorTextDuration);
                errorText.text = timeout ? yesNoTask.TimeoutText : yesNoTask.ErrorText;
                errorTextPanel.SetActive(true);
                // The confirm button stays disabled until the delay ends and ErrorButtonWait is
                // entered.
                errorConfirmButton.interactable = false;
                break;

            case TaskState.ErrorButtonWait:
                // Stamps the moment the button became pressable, which ErrorConfirmClicked
                // measures against.
                stateTimer = Time.time;
                errorConfirmButton.interactable = true;
                break;

            case TaskState.LapseAdmonishment:
                engagementPanel.SetActive(true);
                break;

            case TaskState.AwaitingStimulus:
                // Nothing starts here; Update polls stim until its sounds are ready.
                break;

            default:
                Debug.LogError(string.Format("Unexpected TaskState: {0}", newTaskState));
                break;
        }

        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }

    public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;

        // The engine works on the clone, and later calls such as InitializeParameters and Cleanup
        // act on that clone.
        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);
        yesNoTask = assessment.TaskConfiguration as IYesNoTask;

        // Configuration texts are applied before the task type is checked, so the panels are
        // labelled even on the error path.
        ApplyConfiguration();
        progressBarUI.ApplyConfiguration(scriptContext);

        // A configuration that is not an IYesNoTask shows an error and advances the battery
        // without starting any trial.
        if (yesNoTask == null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Error, "Unknown Failure",
                "YesNoTask received inappropriate Stimulus type.  Report to developer.",
                (_) => BatteryManager.AdvanceBatteryStage());
            return;
        }

        stim = assessment.StimulusCollection.ConstructSound(1);
        assessment.InitializeScripts(scriptContext);

        algorithm = yesNoTask.GetAlgorithm();
        algorithm.Initialize(0);
        assessment.InitializeAssessment();

        trialNum = 0;
        catchTrialCount = 0;
        falseAlarmCount = 0;
        timeoutCount = 0;
        responseTimes.Clear();
        // The first countdown value; if it is 0, the very first trial is a catch trial.
        catchTrialCountdown = yesNoTask.GetNextCatchTrial();
        taskStartTime = Epoch.Time;

        assessmentName = assessment.Name;
        if (string.IsNullOrEmpty(assessmentName))
        {
            // For example, unnamed stimuli titled Tone and Noise give Custom_Tone_Noise, which is
            // then passed through SanitizeForFilename for use as the log file name.
            assessmentName = $"Custom_{string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle))}";
        }
        assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomAssessment");

        trialLog = LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.YesNo, assessment, scriptContext.Serialize());

        showParams = assessment.TestingFeatures.GetDisplayParameters();
        ParameterDisplay.gameObject.SetActive(showParams);

        errorTextPanel.SetActive(false);
        engagementPanel.SetActive(false);
        instructionsText.text = "";
        // Queued rather than entered here; the next Update applies it.
        newTaskState = TaskState.ITI;
    }

    void SetResponseVisibility(bool show)
    {
        // With HideButtons off, the buttons stay visible and only their interactability follows
        // show. With it on, they are hidden outside the response window.
        yesButton.gameObject.SetActive(!yesNoTask.HideButtons || show);
        noButton.gameObject.SetActive(!yesNoTask.HideButtons || show);
        yesButton.interactable = show;
        noButton.interactable = show;
    }

    void FinishAssessment()
    {
        // -1 marks a run in which no trial was answered by button.
        double meanResponseTime = responseTimes.Count > 0 ? responseTimes.Average() : -1;
        yesNoTask.NotifyStats(trialNum, meanResponseTime, timeoutCount, catchTrialCount, falseAlarmCount);

        JsonArray outputs = assessment.PopulateOutputs(scriptContext);
        // The assessment is logged and the player data saved before the Menu transition advances
        // the battery.
        LogManager.LogAssessment(assessmentName, taskStartTime, outputs, scriptContext.Serialize());
        PlayerData.Save();
        ContinuousClipPlayer.Stop();
    }

    void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.OkCancel, "Confirm Quit", "Are you sure you want to quit the current battery?",
            (response) =>
            {
                if (response == ModalDialog.Response.Ok)
                {
                    ConfirmQuit();
                }
            });
    }

    void ConfirmQuit()
    {
        // Audio stops at once; the state change waits for the next Update, which sees quitting.
        clipPlayer.Stop(fadeOut: false);
        ContinuousClipPlayer.Stop();
        quitting = true;
    }

    void LogTrial(int response)
    {
        // Called before EndTrial, so Trial and IsCatch describe the trial just answered. Response
        // is 1 for yes, 0 for no and -1 for a timeout.
        trialLog.LogJsonObject(new JsonObject
        {
            { "Trial", trialNum },
            { "Response", response },
            { "IsCatch", IsCatchTrial },
            { "PresentationTime", presentationTime },
            { "ResponseWindowStartTime", responseWindowStartTime },
            { "ResponseTime", Epoch.Time },
            { "Parameters", assessment.GetLoggedParameters() }
        });
    }

    /// <summary>Counts the trial towards the next catch trial (a catch trial draws the spacing to the next one).</summary>
    void EndTrial()
    {
        // For example, a countdown of 2 gives two regular trials (2 to 1, then 1 to 0) followed by
        // a catch trial, after which a new countdown is drawn. Without catch trials the countdown
        // is left untouched.
        if (IsCatchTrial)
        {
            catchTrialCount++;
            catchTrialCountdown = yesNoTask.GetNextCatchTrial();
        }
        else if (yesNoTask.HasCatchTrials())
        {
            catchTrialCountdown--;
        }
        trialNum++;
    }

    void HandleTimeout()
    {
        SetResponseVisibility(false);
        clipPlayer.Stop(fadeOut: false);
        LogTrial(-1);
        // A timeout is logged and counted, but it neither feeds the algorithm nor adds a response
        // time.
        timeoutCount++;
        EndTrial();
        newTaskState = TaskState.TimeoutForcedDelay;
    }

    void ResponseClicked(bool heard)
    {
        SetResponseVisibility(false);
        clipPlayer.Stop(fadeOut: false);
        LogTrial(heard ? 1 : 0);
        responseTimes.Add(Epoch.Time - responseWindowStartTime);

        // A catch-trial no only counts as a trial. A regular trial's answer, yes or no, is the
        // only input the algorithm receives.
        if (IsCatchTrial && heard)
        {
            falseAlarmCount++;
        }
        else if (!IsCatchTrial)
        {
            algorithm.SubmitTrialResult(heard);
        }

        // This must run before EndTrial, which may change IsCatchTrial for the next trial.
        newTaskState = NextStateAfterResponse(IsCatchTrial, heard, falseAlarmCount, yesNoTask.GetFalseAlarmsForgiven());
        EndTrial();
    }

    void ErrorConfirmClicked()
    {
        errorTextPanel.SetActive(false);
        errorConfirmButton.interactable = false;
        // For example, if the button is enabled at 10 s and pressed at 16 s, 16 > 15 brings up the
        // engagement panel; a press at 14 s goes straight to ITI.
        newTaskState = Time.time > stateTimer + ENGAGEMENT_TIMEOUT ? TaskState.LapseAdmonishment : TaskState.ITI;
    }

    void EngagementClicked(bool abort)
    {
        engagementPanel.SetActive(false);
        // Only the modified Hughson-Westlake algorithm receives the answer; with any other
        // algorithm the task simply resumes.
        if (algorithm is ModifiedHughsonWestlakeAlgorithm hw)
        {
            hw.LapseAbort(abort);
        }
        newTaskState = TaskState.ITI;
    }

    public override void FocusAcquired() { }

    public override void FocusLost()
    {
        // Releases the per-run objects; the null check on assessment covers a focus loss before
        // any BeginTask has set it.
        responseTimes.Clear();
        clipPlayer.Clear();
        ContinuousClipPlayer.Clear();
        assessment?.Cleanup();
        errorTextPanel.SetActive(false);

        trialLog = null;
        stim = null;
        assessment = null;
        algorithm = null;
        yesNoTask = null;
    }

    void ApplyConfiguration()
    {
        // The texts come from the battery's Yes/No configuration group rather than from the
        // assessment.
        ConfigurationOptions configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

        quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);
        errorConfirmButton.GetComponentInChildren<Text>().text = configurationOptions.ErrorConfirmedText;
        engagementTitleText.text = configurationOptions.EngagementTitleText;
        engagementBodyText.text = configurationOptions.EngagementBodyText;
        engagementYesButton.GetComponentInChildren<Text>().text = configurationOptions.EngagementYesButtonText;
        engagementNoButton.GetComponentInChildren<Text>().text = configurationOptions.EngagementNoButtonText;
    }
}
