/*
 * Runs an open-interval listening task as a frame-driven state machine. BeginTask clones and sets
 * up the assessment, algorithm and stimulus, then queues PreStimulusInterval. Update polls timers
 * and stimulus readiness for the current state, while the button handlers only write newTaskState,
 * which HandleTaskTransition applies by running the entry work for that state. Each trial waits a
 * pre-stimulus interval, then prepares and plays one clip. It ends with a button press, logged as
 * a hit or a false alarm, or with a response-window timeout, logged as a miss. Hits and misses
 * feed the binary outcome algorithm; when it reports done, stats and outputs are logged and the
 * battery advances, while a confirmed quit aborts it instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using LightJson;

using RALNOFEN.Audio;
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

public class OpenIntervalTaskEngine : ModePanel {
    public enum TaskState {
        Menu,
        PreStimulusInterval,
        InitiatingResponseWindow,
        ResponseWindow,
        PostTaskDelay,
        PostTrialCleanup,
        ErrorForcedDelay,
        ErrorButtonWait,
        LapseAdmonishment,
        /// <summary>
        /// Sentinel, not a real state: newTaskState holds MAX whenever no transition is pending,
        /// and Update compares against it to decide whether HandleTaskTransition must run.
        /// </summary>
        MAX,
    }


    [Header("Engine References")]
    [SerializeField] Stimuli.Pod.PodAwareClipPlayer clipPlayer = null;

    [Header("Task Displays")]
    [SerializeField] Text ParameterDisplay = null;
    [SerializeField] Text instructionsText = null;
    [SerializeField] Image responseLightNeutral = null;
    [SerializeField] Image responseLightIlluminated = null;
    [SerializeField] Text errorText = null;
    [SerializeField] GameObject errorTextPanel = null;
    [SerializeField] ProgressBarUI progressBarUI = null;
    [SerializeField] Text engagementTitleText = null;
    [SerializeField] Text engagementBodyText = null;
    [SerializeField] GameObject engagementPanel = null;

    [Header("Control Elements")]
    [SerializeField] Button taskButton = null;
    [SerializeField] Button quitButton = null;
    [SerializeField] Button errorConfirmButton = null;
    [SerializeField] Button engagementYesButton = null;
    [SerializeField] Button engagementNoButton = null;

    /// <summary>
    /// Set by ConfirmQuit; while true, the next HandleTaskTransition forces the Menu state and
    /// aborts the battery instead of advancing it.
    /// </summary>
    bool quitting;

    ConfigurationOptions configurationOptions;


    /// <summary>
    /// See ConfigurationUI for details.
    /// </summary>
    [PropertyChoiceTitle("Open Interval Options", "OpenIntervalOptions")]
    [StringFieldDisplay  (nameof(InstructionsText),                   "Instructions Text",               "Push the button when you hear the tones, even if they are very quiet.")]
    [MultiLineStringFieldDisplay  (nameof(ErrorText),                 "Error Text",                     
@"Oops!  You responded when no sound was being played. "+
"Try to be very careful and make sure you can hear the sound before you respond.")]
    [StringFieldDisplay  (nameof(ErrorConfirmedText),                 "Error Confirmed Button Text",     "Acknowledged")]
    [StringFieldDisplay  (nameof(QuitButtonText),                     "Quit Button Text",                "Quit")]

    // engagement interrupt
    [StringFieldDisplay       (nameof(EngagementTitleText),           "Engagement Title Text",            "Are you ready to continue?")]
    [MultiLineStringFieldDisplay(nameof(EngagementBodyText),          "Engagement Body Text",
        "Press \"Yes\" if you are ready.\nPress \"No\" if you require a break.")]
    [StringFieldDisplay       (nameof(EngagementYesButtonText),       "Engagement Yes Button Text",       "Yes")]
    [StringFieldDisplay       (nameof(EngagementNoButtonText),        "Engagement No Button Text",        "No")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration {
        /// <summary>
        /// Each attribute above pairs one of these properties with a display label and a default
        /// text; ApplyConfiguration copies the values onto the panel's texts and buttons.
        /// </summary>
        public string BatteryStageName { get { return "Open Interval"; } }

        [DisplayInputField(nameof(InstructionsText))]            public string InstructionsText { get; set; }
        [DisplayInputField(nameof(ErrorText))]                   public string ErrorText { get; set; }
        [DisplayInputField(nameof(ErrorConfirmedText))]          public string ErrorConfirmedText { get; set; }
        [DisplayInputField(nameof(QuitButtonText))]              public string QuitButtonText { get; set; }

        [DisplayInputField(nameof(EngagementTitleText))]         public string EngagementTitleText { get; set; }
        [DisplayInputField(nameof(EngagementBodyText))]          public string EngagementBodyText { get; set; }
        [DisplayInputField(nameof(EngagementYesButtonText))]     public string EngagementYesButtonText { get; set; }
        [DisplayInputField(nameof(EngagementNoButtonText))]      public string EngagementNoButtonText { get; set; }
    }


    /// <summary>
    /// Seconds the engagement panel may stay up before a "Yes" answer is treated as a slow reply,
    /// which triggers LapseAbort(false) on a Hughson-Westlake algorithm.
    /// </summary>
    const float ENGAGEMENT_TIMEOUT = 5.0f;

    bool showParams;

    GeneralPartLog trialLog;

    /// <summary>
    /// These three hold Epoch.Time stamps; -1 means not yet set, and presentationTime is reset to
    /// -1 at each trial start so a press before playback can be told apart from a hit.
    /// </summary>
    double taskStartTime = -1;
    double trialStartTime = -1;
    double presentationTime = -1;

    AssessmentInfo assessment;
    IOpenIntervalTask openIntervalTask;
    IBinaryOutcomeAlgorithm algorithm;
    private static readonly bool[] targetSet = { true }; // task only has one sound variant
    StimulusCollectionRenderer stim;
            
    GlobalRuntimeContext scriptContext;

    IBGCStream stimulus;

    Task stimulusPreparationTask;

    string assessmentName = "";

    /// <summary>
    /// Counts presses made while presentationTime is -1; once it exceeds GetFalseAlarmsForgiven the
    /// error panel is shown.
    /// </summary>
    int falseAlarmCount;

    /// <summary>
    /// Reaction times of hits only, in Epoch.Time units, averaged once when the task ends.
    /// </summary>
    readonly List<double> responseTimes = new List<double>();

    int trialNum;
    TaskState taskState;
    TaskState newTaskState;
    /// <summary>
    /// Its meaning depends on the state: a deadline in PreStimulusInterval, ResponseWindow,
    /// ErrorForcedDelay and PostTaskDelay, but the time the panel opened in LapseAdmonishment.
    /// </summary>
    float stateTimer;
    /// <summary>
    /// Time.time at which the response light switches back to neutral; 0 means no light is pending,
    /// so the check in Update fires only once per press.
    /// </summary>
    float feedbackEndTime;
	/// <summary>
	/// Set when a trial ends in a timeout so the next trial skips its pre-stimulus wait.
	/// </summary>
	bool priorTrialTimeout;

    /// <summary>
    /// Starts in Menu with no pending transition; nothing runs until BeginTask queues
    /// PreStimulusInterval.
    /// </summary>
    void Awake() {
        taskState = TaskState.Menu;
        newTaskState = TaskState.MAX;
        trialNum = 0;
        feedbackEndTime = 0;

	    quitButton.onClick.AddListener(QuitButtonPressed);
	    taskButton.onClick.AddListener(ResponseClicked);
	    errorConfirmButton.onClick.AddListener(ErrorConfirmClicked);
	    engagementYesButton.onClick.AddListener(EngagementYesClicked);
	    engagementNoButton.onClick.AddListener(EngagementNoClicked);
        // A locked player cannot leave the battery, so the quit button is hidden.
        if (PlayerData.GlobalData.IsLocked)
            quitButton.gameObject.SetActive (false);

    }


    /// <summary>
    /// Called once per frame; it polls only the conditions that end the current state and leaves
    /// all entry work to HandleTaskTransition.
    /// </summary>
    void Update() {

        // if a new state was set by a UI control, handle the change immediately
        if (quitting || newTaskState != TaskState.MAX) {
            // Returning here skips the feedback timeout and the state polling for this frame; they
            // resume on the next frame once the transition has been applied.
            HandleTaskTransition ();
            return;
        }

        // if we're showing the response light, reset it after a timeout (single-shot).
        if (feedbackEndTime > 0 && Time.time > feedbackEndTime) {
            feedbackEndTime = 0;
            ShowFeedback (false);
        }


        switch (taskState) {
            case TaskState.PreStimulusInterval:
                // Both the interval deadline and the built sounds are required, so a slow BuildSet
                // stretches the interval rather than playing a sound that isn't ready.
                if (Time.time > stateTimer && stim.AllSoundsReady) {
                    if (!string.IsNullOrEmpty (stim.errorReport)) {
                        // ConfirmQuit sets quitting, so the next frame aborts the battery;
                        // clearing errorReport afterwards keeps the dialog from being raised
                        // again.
                        ConfirmQuit ();
                        ModalDialog.ShowSimpleModal (ModalDialog.Mode.Error, "Stimulus Error", 
                            stim.errorReport, null, null, true);
                        stim.errorReport = null;
                    } else if (stim.cachedExceptions.Count > 0) {
                        // we don't like EXC_BAD_ACCESS
                    } else
                        newTaskState = TaskState.InitiatingResponseWindow;
                }
            break;


            case TaskState.InitiatingResponseWindow:
                // spin until preparation to stimulus is done..
                if (stimulusPreparationTask.IsCompleted)
                    newTaskState = TaskState.ResponseWindow;
            break;


            case TaskState.ResponseWindow:
                // if the response window timeout occurs generate a miss trial
                if (Time.time > stateTimer) {
                    taskButton.interactable = false;
                    // A lapse reported by the algorithm routes to the engagement panel instead of
                    // straight to the next trial.
                    if (HandleTimeout ())
                        newTaskState = TaskState.LapseAdmonishment;
                    else
                        newTaskState = TaskState.PostTrialCleanup;
                }
            break;


            case TaskState.ErrorForcedDelay:
                if (Time.time > stateTimer)
                    newTaskState = TaskState.ErrorButtonWait;
            break;


            case TaskState.PostTrialCleanup:
                // wait until the current stimulus is over
                if (stim.AllSoundsReady && !clipPlayer.IsPlaying) {
                    newTaskState = TaskState.PreStimulusInterval;
                }
            break;


            case TaskState.PostTaskDelay:
                // After this one-second pause, the Menu transition advances the battery stage.
                if (Time.time > stateTimer)
                    newTaskState = TaskState.Menu;
            break;


            case TaskState.Menu:
                // no action.  the only transition out of this state is due to a user action
            break;

            case TaskState.ErrorButtonWait:
                // also a no-op, we are just waiting on the forced delay button to appear
            break;


            case TaskState.LapseAdmonishment:
                // also a no-op, we are just waiting on the confirm delay button to appear
            break;

            default:
                Debug.LogError (string.Format ("Unexpected TaskState: {0}", taskState));
            break;
        }

        // if a new task state was asigned by the above switch statement have it processed this frame
        if (newTaskState != TaskState.MAX)
            HandleTaskTransition();
    }
            

    /// <summary>
    /// Does the entry work for newTaskState, then commits it to taskState and resets newTaskState
    /// to MAX. Some cases jump with goto case into the next state within the same call, so several
    /// states can be entered in one frame; each such jump first reassigns newTaskState so the final
    /// commit records the state actually reached.
    /// </summary>
    public void HandleTaskTransition () {
        if (quitting)
            newTaskState = TaskState.Menu;

        switch (newTaskState) {
            case TaskState.Menu:
                // Clean up GUI components
                ShowFeedback (false);

                // Configure the finite state controller
                taskState = newTaskState;
                // The Menu case returns early, so it must clear the pending state itself instead
                // of relying on the commit at the end.
                newTaskState = TaskState.MAX;

                // Clean up remaining task stuff, just in case
                instructionsText.text = "";

                // Tell the battery manager what happened
                if (quitting) {
                    quitting = false;
                    BatteryManager.AbortBattery ();
                    return;
                }
                BatteryManager.AdvanceBatteryStage ();
                return;


            case TaskState.PreStimulusInterval:
                // Check for algorithm completion
                if (algorithm.IsDone ()) {
                    newTaskState = TaskState.PostTaskDelay;
                    goto case TaskState.PostTaskDelay;
                }

                trialStartTime = Epoch.Time;
                presentationTime = -1;

                // allow response input
                taskButton.interactable = true;

                // create stimulus AFTER response processing is configured
                stim.BuildSet (targetSet);

                // Wait for n seconds then proceed to response window

				// no timeout if the last trial timed out
				if (priorTrialTimeout) {
					// Setting the deadline to now lets Update move on as soon as the sounds are
					// built.
					stateTimer = Time.time;
					priorTrialTimeout = false;
				} else {
					// A new interval is drawn for every trial.
					stateTimer = Time.time + (float)openIntervalTask.GetPreStimulusInterval ();
				}
									
                // Populate the GUI parameter display
                if (showParams) {
                    ParameterDisplay.text = assessment.GetControlledParameterDisplay();
                }

            break;


            // New state to initiate response window while calling PrepareStreamAsync() so it doesn't block for quite as long
            case TaskState.InitiatingResponseWindow:
                // Trigger the sound prior to the display and start timing
                stimulus = stim.GetClips().First();
                // The stream is prepared asynchronously; if it is not complete yet, the state is
                // committed as InitiatingResponseWindow and Update polls the task until it
                // finishes.
                stimulusPreparationTask = clipPlayer.PrepareStreamAsync(stimulus, false);
                
                // Abort GUI start until the stimulus is actually playing
                if (!stimulusPreparationTask.IsCompleted)
                    break;
                
                newTaskState = TaskState.ResponseWindow;
                goto case TaskState.ResponseWindow;
                // 	goto semantics allows us to avoid spin in state loop
            
                
            case TaskState.ResponseWindow:
                // Display the response and timestamp it (make sure not to advance past this until the sound is actually loaded/playing)
                presentationTime = Epoch.Time;
                clipPlayer.Play ();

                // The response window opens at playback; if no press arrives before this deadline,
                // Update logs a miss through HandleTimeout.
                stateTimer = Time.time + (float)openIntervalTask.ResponseTimeInterval;
                
                // clear stimulus preparation
                stimulusPreparationTask = null;

            break;


            case TaskState.PostTaskDelay:
                stateTimer = Time.time + 1.0f; // let stats report for a sec

                // Save Open Interval specific data
                double rtAvg = responseTimes.Count > 0 ? responseTimes.Average() : -1;
                openIntervalTask.NotifyStats (trialNum, rtAvg, falseAlarmCount);

                // Save the output data...
                JsonArray outputs = assessment.PopulateOutputs (scriptContext);
                // Outputs are logged under the sanitized assessment name and the task start time
                // recorded in BeginTask.
                LogManager.LogAssessment(assessmentName, taskStartTime, outputs, scriptContext.Serialize());

                // After responses conclude tell the accounting system...
                PlayerData.Save ();

                // after each open interval trial stop playing the background noise
                ContinuousClipPlayer.Stop ();
            break;


            case TaskState.ErrorForcedDelay:
                // The confirm button stays disabled until this delay expires and Update moves to
                // ErrorButtonWait.
                stateTimer = Time.time + (float)openIntervalTask.ErrorTextDuration;

                errorText.text = openIntervalTask.ErrorText;
                errorTextPanel.SetActive (true);
                errorConfirmButton.interactable = false;
            break;

            case TaskState.ErrorButtonWait:
                errorConfirmButton.interactable = true;
            break;


            case TaskState.LapseAdmonishment:
                // Records when the engagement panel opened so EngagementYesClicked can measure how
                // long the answer took.
                stateTimer = Time.time;

                // Lapse found, invoke engagement delay panel
                engagementPanel.SetActive (true);
            break;


            case TaskState.PostTrialCleanup:
                // wait until the current stimulus is over
                if (stim.AllSoundsReady && !clipPlayer.IsPlaying) {
                    newTaskState = TaskState.PreStimulusInterval;
                    goto case TaskState.PreStimulusInterval;
                }
                break;


            default:
                Debug.LogError (string.Format ("Unexpected TaskState: {0}", newTaskState));
            break;
        }

        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }


    /// <summary>
    /// Must run before any trial. It works on a clone of the assessment and leaves the first
    /// transition to the next Update through newTaskState.
    /// </summary>
    public void BeginTask (AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext) {
        this.scriptContext = scriptContext;

        assessment = assessmentInfo.Clone();

        // Interface all parameters with the script context
        assessment.InitializeParameters (scriptContext);

        // Try to cast the test stimulus, bring up info and go back if unable
        openIntervalTask = assessment.TaskConfiguration as IOpenIntervalTask;
        
        // Runs before the null check, so the configured texts are applied even when the task type
        // is wrong.
        ApplyConfiguration();

        // Configure the progress bar
        progressBarUI.ApplyConfiguration (scriptContext);

        //Display Error and back to primary config screen
        if (openIntervalTask == null) {
            ModalDialog.ShowSimpleModal (ModalDialog.Mode.Error, "Unknown Failure", 
                "OpenIntervalTask received inappropriate Stimulus type.  Report to developer.",
                (_) => BatteryManager.AdvanceBatteryStage());
            return;
        }

        // Create the instance of Stimulus for presentation
        stim = assessment.StimulusCollection.ConstructSound (1);

        // Apply all data and logic bindings
        assessment.InitializeScripts (scriptContext);

        algorithm = openIntervalTask.GetAlgorithm ();
        // The algorithm is reset here, so results from an earlier run don't carry over.
        algorithm.Initialize (0);

        assessment.InitializeAssessment ();

        // log assessment begin time
        trialNum = 0;
        taskStartTime = Epoch.Time;
        feedbackEndTime = 0;
	    priorTrialTimeout = false;

        // filename
        assessmentName = assessment.Name;
        if (string.IsNullOrEmpty(assessmentName))
            assessmentName = $"Custom_{string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle))}";
        assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomAssessment");

        // Assessment started. Create the logs
        trialLog = LogManager.CreateNewAssessmentLogFile (assessmentName,
            TaskType.OpenInterval, assessment, scriptContext.Serialize());

        newTaskState = TaskState.PreStimulusInterval;

        // Set up trial parameter display, if any
        showParams = assessment.TestingFeatures.GetDisplayParameters();
        ParameterDisplay.gameObject.SetActive(showParams);
        if (showParams) {
            ParameterDisplay.text = assessment.GetControlledParameterDisplay();
        }

        // Clean up prior assessment, if any
        errorTextPanel.SetActive(false);
        engagementPanel.SetActive(false);
        ShowFeedback(false);
        // This direct assignment comes after the localized text set in ApplyConfiguration and
        // places the task's own instructions in the same text field.
        instructionsText.text = openIntervalTask.InstructionsText;

        // Counters are reset only here, so each started task gets fresh false-alarm and
        // reaction-time statistics.
        falseAlarmCount = 0;
        responseTimes.Clear();
    }


    void QuitButtonPressed () {
        ModalDialog.ShowSimpleModal (ModalDialog.Mode.OkCancel, "Confirm Quit", "Are you sure you want to quit the current battery?",
            (response) => {
                switch(response) {
                    case ModalDialog.Response.Ok:
                        // Only an Ok answer quits; Cancel leaves the task running unchanged.
                        ConfirmQuit ();
                        break;
                    case ModalDialog.Response.Cancel:
                        break;
                    default:
                        Debug.LogError (string.Format ("Unexpected ModalDialog.Response: {0}", response));
                        break;
                }
            });
    }


    /// <summary>
    /// Stops both the clip and the background noise now, while the battery abort waits for the next
    /// frame's HandleTaskTransition.
    /// </summary>
    void ConfirmQuit() {
        clipPlayer.Stop (fadeOut:false);
        ContinuousClipPlayer.Stop ();
        quitting = true;
    }


    /// <summary>
    /// Logs the trial as a presented stimulus without a response, counts it, and reports a failed
    /// trial to the algorithm. It returns true only when the algorithm is a Hughson-Westlake one
    /// that reports a lapse; any other algorithm never triggers the engagement panel.
    /// </summary>
    bool HandleTimeout() {
        // Generate a miss stimulus and let the algorithm know
        GeneralPartLog log = trialLog;
        log.LogJsonObject (new JsonObject {
            { "Trial",              trialNum },
            { "Correct",            false},
            { "Responsed",          false},
            { "StimulusPresented",  true},
            { "TrialStartTime",     trialStartTime },
            { "PresentationTime",   presentationTime },
            { "ResponseTime",       -1 },
            { "Parameters",         assessment.GetLoggedParameters() }
        });
        trialNum++;

        // Update the algorithm...
        algorithm.SubmitTrialResult (false);
	    // Makes the following trial start without a pre-stimulus wait.
	    priorTrialTimeout = true;

        // do lapse detection if applicable
        ModifiedHughsonWestlakeAlgorithm hw = algorithm as ModifiedHughsonWestlakeAlgorithm;
        if (hw != null && hw.HadLapse())
            return true;
        return false;
    }


    /// <summary>
    /// The two images are toggled in opposite directions so exactly one of them is visible.
    /// </summary>
    void ShowFeedback (bool show) {
        responseLightNeutral.gameObject.SetActive(!show);
        responseLightIlluminated.gameObject.SetActive(show);
    }

    /// <summary>
    /// Scores a press against presentationTime: after playback began it counts as a hit, before
    /// that as a false alarm. Only hits are sent to the algorithm, so false alarms never move the
    /// adaptive track.
    /// </summary>
    void ResponseClicked () {
        // disable input while stim processing is underway
        taskButton.interactable = false;

        bool correct = presentationTime != -1;

        // Log the trial response
        GeneralPartLog log = trialLog;
        log.LogJsonObject (new JsonObject {
            { "Trial",              trialNum },
            { "Correct",            correct},
            { "Responsed",          true},
            { "StimulusPresented",  true},
            { "TrialStartTime",     trialStartTime },
            { "PresentationTime",   presentationTime },
            { "ResponseTime",       Epoch.Time },
            { "Parameters",         assessment.GetLoggedParameters() }
        });
        trialNum++;

        // Set before the false-alarm check so that the error path can replace it.
        newTaskState = TaskState.PostTrialCleanup;

        feedbackEndTime = Time.time + (float)openIntervalTask.FeedbackDuration;
        ShowFeedback (true);
            
        if (correct) {
            // Example: playback at 100.0 and a press at 100.45 records 0.45 as the reaction time.
            responseTimes.Add (Epoch.Time - presentationTime);
            algorithm.SubmitTrialResult (true);
        } else {
            falseAlarmCount++;
            // Example: with 2 false alarms forgiven, the third one opens the error panel; the
            // first two go straight to cleanup.
            if (falseAlarmCount > openIntervalTask.GetFalseAlarmsForgiven())
                newTaskState = TaskState.ErrorForcedDelay;
        }
    }

    void ErrorConfirmClicked() {
        errorTextPanel.SetActive (false);
        errorConfirmButton.interactable = false;
        // Returns to the normal flow; the next trial starts once playback has ended.
        newTaskState = TaskState.PostTrialCleanup;
    }

    void EngagementYesClicked() {
        engagementPanel.SetActive (false);

        // Slow "Yes" answers, more than ENGAGEMENT_TIMEOUT after the panel opened, are reported to
        // a Hughson-Westlake algorithm with LapseAbort(false); fast answers just continue.
        if (Time.time > stateTimer + ENGAGEMENT_TIMEOUT) {
            ModifiedHughsonWestlakeAlgorithm hw = algorithm as ModifiedHughsonWestlakeAlgorithm;
            if (hw != null)
                hw.LapseAbort(false);
        }

        newTaskState = TaskState.PostTrialCleanup;
    }

    void EngagementNoClicked() {
        engagementPanel.SetActive (false);

        // Any "No" answer is passed on with LapseAbort(true); other algorithm types only resume
        // the trial flow.
        ModifiedHughsonWestlakeAlgorithm hw = algorithm as ModifiedHughsonWestlakeAlgorithm;
        if (hw != null)
            hw.LapseAbort(true);

        newTaskState = TaskState.PostTrialCleanup;
    }

    public override void FocusAcquired() {}

    /// <summary>
    /// Releases the clip players, the assessment and the references built in BeginTask, so a later
    /// task must go through BeginTask again before Update touches them.
    /// </summary>
    public override void FocusLost() {
        responseTimes.Clear();
        clipPlayer.Clear ();
        ContinuousClipPlayer.Clear ();
        assessment.Cleanup ();

        errorTextPanel.SetActive(false);
        
        trialLog = null;
        stimulus = null;
        stim = null;
        assessment = null;
        algorithm = null;
        openIntervalTask = null;
    }

    /// <summary>
    /// Reads the Open Interval options from the battery configuration and copies each string onto
    /// its text element or button label.
    /// </summary>
    void ApplyConfiguration() {
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

        instructionsText.GetComponent<LocalizedText>().SetText(configurationOptions.InstructionsText);
        errorText.GetComponent<LocalizedText>().SetText(configurationOptions.ErrorText);
        errorConfirmButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ErrorConfirmedText);
        quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);

        engagementTitleText.text = configurationOptions.EngagementTitleText;
        engagementBodyText.text = configurationOptions.EngagementBodyText;
        engagementYesButton.GetComponentInChildren<Text>().text = configurationOptions.EngagementYesButtonText;
        engagementNoButton.GetComponentInChildren<Text>().text = configurationOptions.EngagementNoButtonText;
    }
}
