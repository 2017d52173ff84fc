/*
 * Runs an open-interval listening task as a UI panel. After a pre-stimulus delay a stimulus plays
 * and the participant has a limited window to press a button; each press or timeout is logged and
 * passed to an adaptive algorithm until it reports done. Update polls timers and records the next
 * state in newTaskState, and HandleTaskTransition runs the entry actions for that state, using
 * goto to pass straight through states whose wait is already over. Button handlers only set
 * newTaskState, so their effect is applied in the next Update. BeginTask starts a run and
 * FocusLost drops the per-run references.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Stimuli;
using Stimuli.Pod;
using PreBuiltNoise = Stimuli.PreBuiltNoise;
using RALNOFEN.Localization;
using RALNOFEN.Utility;
using RALNOFEN.Users;
using RALNOFEN.UI;
using RALNOFEN.UI.Panels;
using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Settings;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.ModifiedHughsonWestlake;

using System.Threading.Tasks;
using System.Linq;
using LightJson;

namespace Pod {
    public class PodOpenIntervalTaskEngine : ModePanel
    {
        void Awake()
        {
            taskState = TaskState.Menu;
            // MAX means no transition is pending; Update calls HandleTaskTransition only when
            // newTaskState differs from it.
            newTaskState = TaskState.MAX;
            trialNum = 0;
            feedbackEndTime = 0.0f;
            quitButton.onClick.AddListener(QuitButtonPressed);
            taskButton.onClick.AddListener(ResponseClicked);
            errorConfirmButton.onClick.AddListener(ErrorConfirmClicked);
            engagementYesButton.onClick.AddListener(EngagementYesClicked);
            engagementNoButton.onClick.AddListener(EngagementNoClicked);
            // A locked player gets no quit button, so a locked battery can only end through the
            // task finishing.
            if (PlayerData.GlobalData.IsLocked)
                quitButton.gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            // A pending transition from a button handler, or a quit, is applied first, and nothing
            // else runs in that frame.
            if (quitting || newTaskState != TaskState.MAX) {
                HandleTaskTransition();
                return;
            }

            // A feedbackEndTime of zero means no feedback light is lit; otherwise the light is
            // turned off once the time passes.
            if (feedbackEndTime > 0 && Time.time > feedbackEndTime) {
                feedbackEndTime = 0.0f;
                ShowFeedback(false);
            }

            switch (taskState) {
            case TaskState.PreStimulusInterval:
                if (Time.time > stateTimer) {
                    newTaskState = TaskState.InitiatingResponseWindow;
                }
                break;
            case TaskState.InitiatingResponseWindow:
                // Waits for the asynchronous stimulus start from InitiatingResponseWindow before
                // the response window is timed.
                if (stimulusPreparationTask.IsCompleted) {
                    newTaskState = TaskState.ResponseWindow;
                }
                break;
            case TaskState.ResponseWindow:
                // When automated and a press is scheduled, the timeout branch is skipped; the
                // press comes a third of the way in, so the window never times out on those
                // trials.
                if (automate && pressButtonTime > 0) {
                    if (Time.timeAsDouble > pressButtonTime) {
                        ResponseClicked();
                    }
                } else if (Time.time > stateTimer) {
                    // The button is disabled before logging so a late press cannot count against a
                    // trial that has already timed out.
                    taskButton.interactable = false;
                    if (HandleTimeout()) {
                        newTaskState = TaskState.LapseAdmonishment;
                    } else {
                        newTaskState = TaskState.PostTrialCleanup;
                    }
                }
                break;
            case TaskState.ErrorForcedDelay:
                if (Time.time > stateTimer) {
                    newTaskState = TaskState.ErrorButtonWait;
                }
                break;
            case TaskState.PostTrialCleanup:
                // The next trial does not start until audio from this trial has finished.
                if (!clipPlayer.IsPlaying) {
                    newTaskState = TaskState.PreStimulusInterval;
                }
                break;
            case TaskState.PostTaskDelay:
                if (Time.time > stateTimer) {
                    newTaskState = TaskState.Menu;
                }
                break;
            // These states wait only on the error-confirm or engagement buttons.
            case TaskState.Menu:
            case TaskState.ErrorButtonWait:
            case TaskState.LapseAdmonishment:
                break;
            default:
                Debug.LogError(string.Format("Unexpected TaskState: {0}", taskState));
                break;
            }

            // Applies a transition chosen in this frame at once, rather than one frame later.
            if (newTaskState != TaskState.MAX) {
                HandleTaskTransition();
            }
        }

        /// <summary>
        /// MAX is not a real state and serves as the "no transition pending" marker.
        /// </summary>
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
            MAX
        };

        /// <summary>
        /// Runs the entry actions for newTaskState and then commits it as taskState. A quit
        /// overrides any pending state with Menu. Cases that chain set newTaskState before jumping,
        /// so the final commit records the state that was actually entered.
        /// </summary>
        public void HandleTaskTransition()
        {
            if (quitting) {
                newTaskState = TaskState.Menu;
            }
            // Clear the automate timer so we don't get stray button press by the end of the trial.
            pressButtonTime = 0.0d;
            switch (newTaskState) {
            case TaskState.Menu:
                // Menu commits the state itself and returns early, so the shared commit at the end
                // is skipped.
                ShowFeedback(false);
                taskState = newTaskState;
                newTaskState = TaskState.MAX;
                instructionsText.text = "";
                // A quit aborts the whole battery; a normal finish advances to the next stage.
                if (quitting) {
                    quitting = false;
                    BatteryManager.AbortBattery();
                }
                else
                    BatteryManager.AdvanceBatteryStage();
                return;
            case TaskState.PreStimulusInterval:
                // The end of the task is checked at the start of each trial, so the last result
                // submitted decides whether another trial runs.
                if (algorithm.IsDone()) {
                    newTaskState = TaskState.PostTaskDelay;
                    goto case TaskState.PostTaskDelay;
                } else {
                    trialStartTime = Epoch.Time;
                    // A value of -1 means no stimulus has played yet. The button is active from
                    // here on, so an early press is logged as a false alarm.
                    presentationTime = -1d;
                    taskButton.interactable = true;
                    stageInfo.PrepareTrial();
                    if (priorTrialTimeout) {
                        // Short delay after timeouts to reset inter response times.
                        stateTimer = Time.time;
                        priorTrialTimeout = false;
                    }  else {
                        // Otherwise the delay comes from the task; for example, a value of 2.5
                        // starts the stimulus 2.5 seconds after this point.
                        stateTimer = Time.time + (float)openIntervalTask.GetPreStimulusInterval();
                    }
                }
                break;
            case TaskState.InitiatingResponseWindow:
                // If playback is ready at once, control moves straight into ResponseWindow in the
                // same frame; otherwise Update waits for the task to finish.
                stimulusPreparationTask = stageInfo.PlayStimulusAsync(clipPlayer);
                if (stimulusPreparationTask.IsCompleted) {
                    newTaskState = TaskState.ResponseWindow;
                    goto case TaskState.ResponseWindow;
                }
                break;
            case TaskState.ResponseWindow:
                presentationTime = Epoch.Time;
                // The window is timed from the point the stimulus is marked presented. For
                // example, with ResponseTimeInterval 3 the timeout comes 3 seconds later and an
                // automated press after 1 second.
                stateTimer = Time.time + (float)openIntervalTask.ResponseTimeInterval;
                stimulusPreparationTask = null; // task's done, null out to avoid holding references
                // Automation never presses on trials whose presentation level is zero or below, so
                // those trials run until they time out.
                if (automate && stageInfo.PresentationLevel > 0) {
                    // Press the button 1/3 of the way into the response window.
                    pressButtonTime = Time.timeAsDouble + openIntervalTask.ResponseTimeInterval / 3.0d;
                }
                break;
            case TaskState.PostTaskDelay:
                stateTimer = Time.time + 1.0f;
                // The mean is taken over correct responses only and is -1 when there were none.
                double meanTime = (responseTimes.Count > 0) ? responseTimes.Average() : -1.0d;
                openIntervalTask.NotifyStats(trialNum, meanTime, falseAlarmCount);
                stageInfo.PopulateOutputs(scriptContext);
                // Results are written to the log and the player data is saved before the
                // one-second delay that leads back to Menu.
                LogManager.LogControlled(stageInfo, taskStartTime, scriptContext.Serialize());
                PlayerData.Save();
                PreBuiltNoise.ContinuousClipPlayer.Stop();
                break;
            case TaskState.ErrorForcedDelay:
                // The error panel appears with its confirm button disabled until ErrorTextDuration
                // has passed; ErrorButtonWait then enables it.
                stateTimer = Time.time + (float)openIntervalTask.ErrorTextDuration;
                errorText.text = openIntervalTask.ErrorText;
                errorTextPanel.SetActive(true);
                errorConfirmButton.interactable = false;
                break;
            case TaskState.ErrorButtonWait:
                errorConfirmButton.interactable = true;
                break;
            case TaskState.LapseAdmonishment:
                stateTimer = Time.time; // Set state timer so we know how long from trial to ack press.
                engagementPanel.SetActive(true);
                break;
            case TaskState.PostTrialCleanup:
                // If no audio is playing, the next trial starts at once in the same transition.
                if (!clipPlayer.IsPlaying) {
                    newTaskState = TaskState.PreStimulusInterval;
                    goto case TaskState.PreStimulusInterval;
                }
                break;
            default:
                // bad state change!
                Debug.LogError(string.Format("Unexpected TaskState: {0}", newTaskState));
                break;
            }
            // Commits the state that was entered, including any state reached by a chained case.
            taskState = newTaskState;
            newTaskState = TaskState.MAX;
        }

        //
        // Stage Activation
        //

        public void BeginTask(PodOpenIntervalStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
        {
            // The context is kept because outputs and log entries are serialized from it when the
            // task ends.
            this.scriptContext = scriptContext;

            automate = BaseSettingsMenu.GetSettingBool("EnableAutomation");

            // All per-run work uses the object returned by Clone, and FocusLost calls Cleanup on
            // that object.
            stageInfo = baseStageInfo.Clone();
            stageInfo.InitializeParameters(scriptContext);
            // The same stage object also serves as the task interface that provides timings, texts
            // and the algorithm.
            openIntervalTask = stageInfo;
            ApplyConfiguration();
            progressBarUI.ApplyConfiguration(scriptContext);

            // Without a task interface the run does not start; the dialog moves the battery to its
            // next stage.
            if (openIntervalTask == null) {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Yes, "Unknown Failure", "OpenIntervalTask received inappropriate Stimulus type.  Report to developer.", (ModalDialog.Response _) => {
                    BatteryManager.AdvanceBatteryStage();
                });
                return;
            }
            stageInfo.InitializeScripts(scriptContext);
            algorithm = openIntervalTask.GetAlgorithm();
            algorithm.Initialize(0.0d);
            stageInfo.Initialize();
            trialNum = 0;
            taskStartTime = Epoch.Time;
            feedbackEndTime = 0.0f;
            priorTrialTimeout = false;
            JsonObject logExtra = null;
            if (automate) {
                logExtra = new JsonObject {
                    { "Automated", automate },
                };
            }
            trialLog = LogManager.CreateGeneralLog("PodOpenIntervalTask", stageInfo.Serialize(), scriptContext.Serialize(), logExtra);
            // Setting a pending state is what starts the run: the next Update enters
            // PreStimulusInterval.
            newTaskState = TaskState.PreStimulusInterval;
            errorTextPanel.SetActive(false);
            engagementPanel.SetActive(false);
            ShowFeedback(false);
            instructionsText.text = openIntervalTask.InstructionsText;
            // Counts and timings are reset for each run so the statistics reported at the end
            // cover this run only.
            falseAlarmCount = 0;
            responseTimes.Clear();
        }

        private void ApplyConfiguration()
        {
            // Texts come from the configuration registered for OpenIntervalTaskEngine and are
            // applied before the null check, so they are set even when the run does not start.
            configurationOptions = BatteryManager.GetConfiguration<OpenIntervalTaskEngine.ConfigurationOptions>();
            instructionsText.GetComponent<LocalizedText>().SetText(configurationOptions.InstructionsText);
            errorText.GetComponent<LocalizedText>().SetText(configurationOptions.ErrorText);
            errorConfirmButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ErrorConfirmedText);
            quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);
            engagementTitleText.text = configurationOptions.EngagementTitleText;
            engagementBodyText.text = configurationOptions.EngagementBodyText;
            engagementYesButton.GetComponentInChildren<Text>().text = configurationOptions.EngagementYesButtonText;
            engagementNoButton.GetComponentInChildren<Text>().text = configurationOptions.EngagementNoButtonText;
        }

        private void QuitButtonPressed()
        {
            // Quitting happens only after the participant confirms.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?", response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.No:
                        // do nothing
                        break;
                    default:
                        Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                        break;
                }
            });
        }

        // Async call back for ModalDialog.Response.Yes
        private void ConfirmQuit()
        {
            // Audio stops at once, but the battery is aborted on the next Update, when the
            // quitting flag sends the machine to Menu.
            clipPlayer.Stop(false);
            PreBuiltNoise.ContinuousClipPlayer.Stop();
            quitting = true;
        }

        /// <summary>
        /// Logs the trial as a miss with a ResponseTime of -1, submits a failed result and makes
        /// the next pre-stimulus delay zero. It returns true only when the algorithm is a
        /// ModifiedHughsonWestlakeAlgorithm that reports a lapse, and that result leads to the
        /// engagement prompt.
        /// </summary>
        private bool HandleTimeout()
        {
            trialLog.LogJsonObject(new JsonObject {
                { "Trial", trialNum },
                { "Correct", false },
                { "Responsed", false },
                { "StimulusPresented", true },
                { "TrialStartTime", trialStartTime },
                { "PresentationTime", presentationTime },
                { "CurrentTime", Epoch.Time },
                { "ResponseTime", -1 },
                { "Parameters", stageInfo.GetLoggedParameters() },
            });
            // The trial number is incremented after logging, so log entries start counting from
            // zero.
            ++trialNum;
            algorithm.SubmitTrialResult(false);
            priorTrialTimeout = true;
            if (algorithm is ModifiedHughsonWestlakeAlgorithm mhwAlgorithm && mhwAlgorithm.HadLapse()) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exactly one of the two lights is visible; calling with no argument shows the neutral
        /// one.
        /// </summary>
        private void ShowFeedback(bool show = false)
        {
            responseLightNeutral.gameObject.SetActive(!show);
            responseLightIlluminated.gameObject.SetActive(show);
        }

        public override void FocusAcquired() {}
        /// <summary>
        /// Drops the per-run references and stops audio, so a fresh BeginTask is needed before the
        /// panel runs again.
        /// </summary>
        public override void FocusLost()
        {
            trialLog = null;
            responseTimes.Clear();
            clipPlayer.Clear();
            PreBuiltNoise.ContinuousClipPlayer.Clear();
            errorTextPanel.SetActive(false);
            stageInfo?.Cleanup();
            stageInfo = null;
            algorithm = null;
            openIntervalTask = null;
            automate = false;
            pressButtonTime = 0.0d;
        }

        // Click Handlers
        private void ResponseClicked()
        {
            // Disable interactions
            taskButton.interactable = false;

            // A press counts as correct only if the stimulus was marked presented in this trial.
            // For example, a press during the pre-stimulus interval still has -1 and is a false
            // alarm.
            bool correctResponse = (presentationTime != -1);

            trialLog.LogJsonObject(new JsonObject {
                { "Trial", trialNum },
                { "Correct", correctResponse },
                { "Responsed", true },
                { "StimulusPresented", correctResponse },
                { "TrialStartTime", trialStartTime },
                { "PresentationTime", presentationTime },
                { "ResponseTime", Epoch.Time },
                { "Parameters", stageInfo.GetLoggedParameters() },
            });
            ++trialNum;

            // The next state defaults to cleanup, and the feedback light stays lit for
            // FeedbackDuration seconds.
            newTaskState = TaskState.PostTrialCleanup;
            feedbackEndTime = Time.time + (float)openIntervalTask.FeedbackDuration;

            ShowFeedback(true);

            if (correctResponse) {
                // The response time is measured from the moment the stimulus was marked presented,
                // in the units of Epoch.Time.
                responseTimes.Add(Epoch.Time - presentationTime);
                algorithm.SubmitTrialResult(true);
            } else {
                ++falseAlarmCount;
                // False alarms are never sent to the algorithm and add up over the run. With two
                // forgiven, the third and every later false alarm shows the error panel.
                if (falseAlarmCount > openIntervalTask.GetFalseAlarmsForgiven())
                    newTaskState = TaskState.ErrorForcedDelay;
            }
        }

        private void ErrorConfirmClicked()
        {
            // Hides the error panel and resumes with trial cleanup.
            errorTextPanel.SetActive(false);
            errorConfirmButton.interactable = false;
            newTaskState = TaskState.PostTrialCleanup;
        }

        private void EngagementYesClicked()
        {
            engagementPanel.SetActive(false);

            // If we waited more than 5s, then abort lapse algorithm (aborting allows lapse conditions other
            // than the participant saying they're still there: false alarm exceptions, etc., otherwise they're forced
            // to listen to katcha for 10+ min.)
            if (Time.time > stateTimer + ENGAGEMENT_TIMEOUT) {
                // stateTimer was set when the prompt appeared, so this measures how long the
                // participant took to answer it.
                if (algorithm is ModifiedHughsonWestlakeAlgorithm mhwAlgorithm) {
                    mhwAlgorithm.LapseAbort(externallyCalled: false);
                }
            }
            newTaskState = TaskState.PostTrialCleanup;
        }

        private void EngagementNoClicked()
        {
            engagementPanel.SetActive(false);

            // A "no" answer always aborts the lapse handling, with externallyCalled set to true,
            // unlike the late "yes" above.
            if (algorithm is ModifiedHughsonWestlakeAlgorithm mhwAlgorithm) {
                mhwAlgorithm.LapseAbort(externallyCalled: true);
            }
            newTaskState = TaskState.PostTrialCleanup;
        }

        // Members
        [Header("Engine References")]
        [SerializeField] PodAwareClipPlayer clipPlayer = null;

        [Header("Task Displays")]
        [SerializeField] Text instructionsText = null;
        /// <summary>
        /// The neutral and illuminated images are switched by ShowFeedback.
        /// </summary>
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

        // Miscellaneous State
        private bool quitting = false;
        private OpenIntervalTaskEngine.ConfigurationOptions configurationOptions = null;

        // Data Logging
        private double taskStartTime = -1.0d;
        private double trialStartTime = -1.0d;
        private double presentationTime = -1.0d;
        /// <summary>
        /// Holds one response time for each correct press in the current run.
        /// </summary>
        private readonly List<double> responseTimes = new List<double>();
        private int falseAlarmCount;
        private GeneralPartLog trialLog;

        // Task Engine State
        private int trialNum;
        private TaskState taskState;
        /// <summary>
        /// This is the pending state, or MAX when nothing is pending.
        /// </summary>
        private TaskState newTaskState;
        /// <summary>
        /// Its meaning depends on the state: a deadline in PreStimulusInterval, ResponseWindow,
        /// ErrorForcedDelay and PostTaskDelay, and the prompt start time in LapseAdmonishment.
        /// </summary>
        private float stateTimer;
        /// <summary>
        /// Time at which the feedback light goes off, or zero when none is lit.
        /// </summary>
        private float feedbackEndTime;
        private bool priorTrialTimeout;
        private bool automate;
        /// <summary>
        /// Scheduled time of the automated press, or zero when none is scheduled; every transition
        /// clears it.
        /// </summary>
        private double pressButtonTime;
        private const float ENGAGEMENT_TIMEOUT = 5.0f; // 5s

        // Stage Info
        private PodOpenIntervalStageInfo stageInfo;
        private IOpenIntervalTask openIntervalTask;
        private IBinaryOutcomeAlgorithm algorithm;
        private GlobalRuntimeContext scriptContext;
        /// <summary>
        /// Holds the stimulus playback task from InitiatingResponseWindow until ResponseWindow
        /// starts.
        /// </summary>
        private Task stimulusPreparationTask;
    }
}
