/*
 * Runs a pod-based yes/no listening task as a per-frame state machine. BeginTask clones the stage
 * info, builds and initializes the algorithm, resets counters and requests ITI. Each frame, Update
 * polls timers and the current state and sets newTaskState. HandleTaskTransition then applies it,
 * sets up UI and timers and commits it, with MAX meaning no transition is pending. Trials cycle
 * through ITI, stimulus preparation, Stimulus and AwaitingResponse. A response or timeout logs the
 * trial and returns to ITI, or goes through the error or timeout screens and possibly the
 * engagement prompt. Once the algorithm reports done at the end of an ITI, stats, outputs and the
 * log are saved, and Menu advances the battery; quitting forces Menu and aborts instead.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Localization;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.ModifiedHughsonWestlake;
using RALNOFEN.Scripting;
using RALNOFEN.Settings;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using JetBrains.Annotations;
using LightJson;
using Stimuli;
using Stimuli.Pod;
using Stimuli.PreBuiltNoise;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;


namespace Pod
{
	public class PodYesNoTaskEngine : ModePanel
	{
		[Header("Engine References"), SerializeField]
		private PodAwareClipPlayer clipPlayer;

		[Header("Task Displays"), SerializeField]
		private Text instructionsText;

		[SerializeField]
		private Text errorText;

		[SerializeField]
		private GameObject errorTextPanel;

		[SerializeField]
		private ProgressBarUI progressBarUI;

		[SerializeField]
		private Text engagementTitleText;

		[SerializeField]
		private Text engagementBodyText;

		[SerializeField]
		private GameObject engagementPanel;

		[Header("Control Elements"), SerializeField]
		private Button yesButton;

		[SerializeField]
		private Button noButton;

		[SerializeField]
		private Button quitButton;

		[SerializeField]
		private Button errorConfirmButton;

		[SerializeField]
		private Button engagementYesButton;

		[SerializeField]
		private Button engagementNoButton;

		/// <summary>
		/// Set by ConfirmQuit. While it is true, Update goes straight to HandleTaskTransition,
		/// which forces Menu and aborts the battery.
		/// </summary>
		private bool quitting;

		private YesNoTaskEngine.ConfigurationOptions configurationOptions;

		/// <summary>
		/// Epoch.Time at BeginTask, passed to the controlled log written when the task finishes.
		/// </summary>
		private double taskStartTime = -1;


		private GeneralPartLog trialLog;

		private PodYesNoStageInfo stageInfo;
		private IYesNoTask yesNoTask;
		private IBinaryOutcomeAlgorithm algorithm;

		/// <summary>
		/// Epoch.Time at which the Stimulus state was entered, logged with each trial.
		/// </summary>
		private double presentationTime = -1;

		private double responseWindowStartTime = -1;

		private GlobalRuntimeContext scriptContext;

		/// <summary>
		/// Trials left before the next catch trial; zero means the current trial is a catch trial,
		/// and -1 is the cleared value. For example, if GetNextCatchTrial returns 2, two normal
		/// trials decrement it to 0 and the third trial is silent.
		/// </summary>
		private int catchTrialCountdown = -1;

		/// <summary>
		/// Completion of the current stimulus setup, polled in AwaitingStimulusPreparation and set
		/// to null on entering Stimulus.
		/// </summary>
		private Task stimulusPreparationTask;

		private bool hasCatchTrials;

		/// <summary>
		/// For a silent catch trial, the Epoch.Time at which its presentation counts as over: setup
		/// time plus DurationMS.
		/// </summary>
		private double catchTrialPlayingEndTime;

		private Stopwatch trialLengthWatch = new Stopwatch();

		private int catchTrialCount = 0;

		private int catchTrialFalseAlarmCount = 0;

		private int timeoutCount = 0;

		/// <summary>
		/// Comes from the EnableAutomation setting. When it is true, each response window gets a
		/// simulated press one second in, scheduled in pressButtonTime; zero there means no press
		/// is pending.
		/// </summary>
		private bool automate = false;

		private double pressButtonTime = 0;

		//Different from YesNoTask, adding this constant here
		private const int ENGAGEMENT_TIMEOUT = 5;

		private bool IsCatchTrial => catchTrialCountdown == 0;

		private readonly List<double> responseTimes = new List<double>();

		private int trialNum;
		public enum TaskState {
			Menu,
			Stimulus,
			AwaitingResponse,
			ErrorForcedDelay,
			TimeoutForcedDelay,
			ErrorButtonWait,
			LapseAdmonishment,
			ITI,
			AwaitingStimulus,
			AwaitingStimulusPreparation,
			MAX,
		}


		/// <summary>
		/// State whose per-frame logic Update runs.
		/// </summary>
		private TaskState taskState;
		/// <summary>
		/// Requested next state; MAX means no transition is pending.
		/// </summary>
		private TaskState newTaskState;
		/// <summary>
		/// Time.time deadline for the current timed state. In AwaitingResponse, -1 means no
		/// timeout. In ErrorButtonWait it holds the moment the confirm button was enabled.
		/// </summary>
		private float stateTimer;

		private Image yesButtonImage;
		private Image noButtonImage;
		private Color buttonBaseColor;
		private Color buttonHighlightColor;
		private Color buttonDisabledColor;
		/// <summary>
		/// Time.time at which a response highlight ends and both buttons go back to the disabled
		/// colour; zero means no highlight is active.
		/// </summary>
		private float highlightEndTimer;

		/// <summary>
		/// The button colours derive from the yes button's colour: highlight is 20% toward white
		/// and disabled is 40% toward black.
		/// </summary>
		private void Awake()
		{
			taskState = TaskState.Menu;
			newTaskState = TaskState.MAX;
			
			trialNum = 0;

			quitButton.onClick.AddListener(QuitButtonPressed);
			yesButton.onClick.AddListener(() => ResponseClicked(true));
			noButton.onClick.AddListener(() => ResponseClicked(false));
			errorConfirmButton.onClick.AddListener(ErrorConfirmClicked);

			yesButtonImage = yesButton.GetComponent<Image>();
			noButtonImage = noButton.GetComponent<Image>();
			buttonBaseColor = yesButtonImage.color;
			buttonHighlightColor = Color.Lerp(buttonBaseColor, Color.white, 0.2f);
			buttonDisabledColor = Color.Lerp(buttonBaseColor, Color.black, 0.4f);
			
			engagementYesButton.onClick.AddListener(EngagementYesClicked);
			engagementNoButton.onClick.AddListener(EngagementNoClicked);

			// Hide the quit button while the battery is locked.
			if (PlayerData.GlobalData.IsLocked) {
				quitButton.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A transition requested this frame is applied at the end of the same frame, so chained
		/// states do not each wait an extra frame.
		/// </summary>
		private void Update()
		{
			if (quitting || newTaskState != TaskState.MAX) {
				HandleTaskTransition();
			}
			else {
				if (highlightEndTimer != 0f && Time.time > highlightEndTimer) {
					highlightEndTimer = 0f;
					yesButtonImage.color = buttonDisabledColor;
					noButtonImage.color = buttonDisabledColor;
				}
				switch (taskState) {
					case TaskState.ITI:
						if (Time.time > stateTimer) {
							SetResponseVisibility(false);
							// Completion is checked only once the inter-trial interval has
							// elapsed, so the last response still gets its full ITI.
							if (algorithm.IsDone()) {
								// Timeouts add no response time, so if every trial timed out the
								// mean reported is -1.
								var meanResponseTime = responseTimes.Count > 0 ? responseTimes.Average() : -1;
								
								yesNoTask.NotifyStats(trialNum, meanResponseTime, timeoutCount, 
									catchTrialCount, catchTrialFalseAlarmCount);
								
								stageInfo.PopulateOutputs(scriptContext);
								
								LogManager.LogControlled(stageInfo, taskStartTime, scriptContext.Serialize());
								PlayerData.Save();
								// Menu advances the battery, since quitting is false here.
								newTaskState = TaskState.Menu;
								ContinuousClipPlayer.Stop();
							}
							else {
								newTaskState = TaskState.AwaitingStimulusPreparation;
							}
						}

						break;
					case TaskState.AwaitingStimulus:
						newTaskState = TaskState.AwaitingStimulusPreparation;
						break;
					case TaskState.AwaitingStimulusPreparation:
						if (stimulusPreparationTask.IsCompleted) {
							newTaskState = TaskState.Stimulus;
						}
						break;
					case TaskState.Stimulus:
						// Catch trials play no clip, so they end on the clock; other trials end
						// when the clip player stops.
						if ((IsCatchTrial && Epoch.Time >= catchTrialPlayingEndTime) || (!IsCatchTrial && !clipPlayer.IsPlaying)) {
							catchTrialPlayingEndTime = 0;
							newTaskState = TaskState.AwaitingResponse;
						}
						break;
					case TaskState.AwaitingResponse:
						if(pressButtonTime > 0)
						{
							if (Time.timeAsDouble > pressButtonTime) {
								// The simulated answer is yes only for a non-catch trial with a
								// positive presentation level, so automation never produces a
								// false alarm.
								ResponseClicked(!IsCatchTrial && stageInfo.PresentationLevel > 0);
							}
						}
						// -1 stateTimer is infinite wait time.
						else if (stateTimer != -1 && Time.time > stateTimer) {
							HandleTimeout();
						}

						break;
					case TaskState.ErrorForcedDelay:
					case TaskState.TimeoutForcedDelay:
						if (Time.time > stateTimer) {
							newTaskState = TaskState.ErrorButtonWait;
						}

						break;
					case TaskState.Menu:
					case TaskState.ErrorButtonWait:
					case TaskState.LapseAdmonishment:
						break;
					default:
						Debug.LogError($"Unexpected TaskState: {taskState}");
						break;
				}

				if (newTaskState != TaskState.MAX) {
					HandleTaskTransition();
				}
			}
		}

		/// <summary>
		/// When HideButtons is false the buttons stay active and only their interactability
		/// changes; when it is true they are active only while shown.
		/// </summary>
		private void SetResponseVisibility(bool show) {
		   // Default to showing the buttons if we do not want the buttons hidden.
		   yesButton.gameObject.SetActive(!yesNoTask.HideButtons || show);
		   noButton.gameObject.SetActive(!yesNoTask.HideButtons || show);
		   
		   // Set button interactability based on whether we are in the middle of presenting.
		   yesButton.interactable = show;
		   noButton.interactable = show;
		}

		/// <summary>
		/// Handles transitioning to and from TaskStates.  Also handles UI and timing management at state transition.
		/// </summary>
		public void HandleTaskTransition()
		{
			// Quitting overrides any pending state. Every case except Menu falls through to the
			// shared commit at the end, while Menu commits itself and returns.
			if (quitting) {
				newTaskState = TaskState.Menu;
			}

			pressButtonTime = 0;	// Clear pressButtonTime in case we are "automating" and switching states other than AwaitingResponse
			switch (newTaskState) {
				case TaskState.Menu:
					SetResponseVisibility(false);
					
					highlightEndTimer = 0f;
					yesButtonImage.color = buttonDisabledColor;
					noButtonImage.color = buttonDisabledColor;
					
					taskState = newTaskState;
					newTaskState = TaskState.MAX;

					instructionsText.text = "";
					if (quitting) {
						quitting = false;
						BatteryManager.AbortBattery();
					}
					else
					{
						BatteryManager.AdvanceBatteryStage();
					}

					return;
				case TaskState.ITI:
					// The next trial is prepared at the start of the ITI, before its stimulus
					// setup begins.
					stageInfo.PrepareTrial();
					stateTimer = Time.time + (float)yesNoTask.InterTrialInterval;

					instructionsText.text = "";
					break;
				case TaskState.AwaitingStimulusPreparation:
					
					// A catch trial plays nothing; an already completed task lets the transition
					// go on at once, and the end time is set on the Epoch.Time clock.
					if(!IsCatchTrial)
					{
						stimulusPreparationTask = stageInfo.PlayStimulusAsync(clipPlayer);
					}
					else
					{
						catchTrialPlayingEndTime = Epoch.Time + stageInfo.DurationMS;
						stimulusPreparationTask = Task.CompletedTask;
					}
					trialLengthWatch.Restart();

					// When setup finished synchronously (always for catch trials), Stimulus is
					// entered in the same call instead of on a later frame.
					if (stimulusPreparationTask.IsCompleted) {
						newTaskState = TaskState.Stimulus;
						goto case TaskState.Stimulus;
					}

					break;
				case TaskState.Stimulus:
					instructionsText.text = yesNoTask.PresentationText;
					presentationTime = Epoch.Time;
					stimulusPreparationTask = null;
					break;
				case TaskState.AwaitingStimulus:
					break;
				case TaskState.AwaitingResponse:
					SetResponseVisibility(true);

					responseWindowStartTime = Epoch.Time;
					
					instructionsText.text = yesNoTask.ResponseText;
					highlightEndTimer = 0f;
					yesButtonImage.color = buttonBaseColor;
					noButtonImage.color = buttonBaseColor;
					
					if (yesNoTask.HasTimeout()) {
						// The timeout is added as seconds on Time.time, the clock Update compares
						// stateTimer against.
						stateTimer = Time.time + (float)yesNoTask.Timeout;
					}
					else {
						stateTimer = -1;
					}

					// Pressing the button automatically after 1 second.
					if(automate)
					{
						pressButtonTime = Time.timeAsDouble + 1;
					}

					break;
				case TaskState.ErrorForcedDelay:

					stateTimer = Time.time + (float)yesNoTask.ErrorTextDuration;
					errorText.text = yesNoTask.ErrorText;
					errorTextPanel.SetActive(true);
					errorConfirmButton.interactable = false;

					break;
				
				case TaskState.TimeoutForcedDelay:
					stateTimer = Time.time + (float)yesNoTask.TimeoutTextDuration;
					errorText.text = yesNoTask.TimeoutText;
					errorTextPanel.SetActive(true);
					errorConfirmButton.interactable = false;

					break;
				case TaskState.ErrorButtonWait:
					//Immediately bring up the return button.
					stateTimer = Time.time;
					errorConfirmButton.interactable = true;
					
					break;
				case TaskState.LapseAdmonishment:
					stateTimer = Time.time;
					engagementPanel.SetActive(true);
					break;
				default:
					Debug.LogError($"Unexpected TaskState: {newTaskState}");
					break;
			}

			taskState = newTaskState;
			newTaskState = TaskState.MAX;
		}


		/// <summary>
		/// Order matters: parameters are initialized on the clone before it is used as the task,
		/// and scripts are initialized before the algorithm is fetched. The first trial begins on
		/// the next Update, when the requested ITI is applied.
		/// </summary>
		public void BeginTask(PodYesNoStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
		{
			this.scriptContext = scriptContext;

			automate = BaseSettingsMenu.GetSettingBool("EnableAutomation");
			
			//Clone the given stageInfo (the one from the script) so we don't edit script values or break reproducibility.
			stageInfo = baseStageInfo.Clone();
			stageInfo.InitializeParameters(scriptContext);
			yesNoTask = stageInfo;

			ApplyConfiguration();

			progressBarUI.ApplyConfiguration(scriptContext);

			// Without a task, a modal is shown and any response advances the battery, skipping the
			// rest of setup.
			if (yesNoTask == null) {
				ModalDialog.ShowSimpleModal(ModalDialog.Mode.OkCancel, "Unknown Failure",
					"YesNoTask received inappropriate Stimulus type.  Report to developer.",
					_ => BatteryManager.AdvanceBatteryStage());
				return;
			}

			hasCatchTrials = yesNoTask.HasCatchTrials();
			
			//init before trialing
			stageInfo.InitializeScripts(scriptContext);
			algorithm = yesNoTask.GetAlgorithm();
			algorithm.Initialize(0);
			stageInfo.Initialize();
			trialNum = 0;

			taskStartTime = Epoch.Time;
			
			trialLog = LogManager.CreateGeneralLog("PodYesNoTask", stageInfo.Serialize(), scriptContext.Serialize());
			// ITI is requested here; the ITI transition calls PrepareTrial.
			newTaskState = TaskState.ITI;

			SetResponseVisibility(false);
			highlightEndTimer = 0f;
			yesButtonImage.color = buttonDisabledColor;
			noButtonImage.color = buttonDisabledColor;
		
			instructionsText.text = "";
			errorText.text = yesNoTask.ErrorText;

			// The countdown to the first catch trial is fetched here; later values are fetched
			// after each catch trial.
			catchTrialCountdown = yesNoTask.GetNextCatchTrial();

			errorTextPanel.SetActive(false);
			engagementPanel.SetActive(false);

			timeoutCount = 0;
			catchTrialCount = 0;
			catchTrialFalseAlarmCount = 0;

			responseTimes.Clear();
		}

		private void QuitButtonPressed()
		{
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit",
				"Are you sure you want to quit the current battery?",
				response => {
					switch (response) {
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
		/// Stops audio now and leaves the state change to the next Update, where quitting forces
		/// Menu and aborts the battery.
		/// </summary>
		private void ConfirmQuit()
		{
			clipPlayer.Stop(false);
			ContinuousClipPlayer.Stop();
			quitting = true;
		}

		/// <summary>
		/// Response is 1 for yes, 0 for no and -1 for a timeout. The response time logged is the
		/// current Epoch.Time.
		/// </summary>
		private void LogTrial(int response)
		{
			trialLog.LogJsonObject(new JsonObject()
			{
				{"Trial", trialNum},
				{"Response", response},
				{"IsCatch", IsCatchTrial},
				{"PresentationTime", presentationTime},
				{"ResponseWindowStartTime", responseWindowStartTime},
				{"ResponseTime", Epoch.Time},
				{"Parameters", stageInfo.GetLoggedParameters()}
			});
		}

		/// <summary>
		/// A timeout counts as a trial and moves the catch countdown like a response does. It is
		/// not submitted to the algorithm and adds no response time.
		/// </summary>
		private void HandleTimeout()
		{
			yesButton.interactable = false; 
			noButton.interactable = false;

			clipPlayer.Stop(false);
			
			LogTrial(-1);
			if (IsCatchTrial) {
				catchTrialCount++;
				catchTrialCountdown = yesNoTask.GetNextCatchTrial();
			}
			else if(hasCatchTrials)
			{
				catchTrialCountdown--;
			}
			trialNum++;

			timeoutCount++;

			newTaskState = TaskState.TimeoutForcedDelay;
		}

		/// <summary>
		/// Both buttons are disabled at once, so a trial takes only one answer; the chosen button
		/// stays highlighted for 0.25 seconds.
		/// </summary>
		private void ResponseClicked(bool response)
		{
			yesButton.interactable = false;
			noButton.interactable = false;

			clipPlayer.Stop(false);

			LogTrial(response ? 1 : 0);
			
			responseTimes.Add(Epoch.Time - responseWindowStartTime);

			if (response) {
				highlightEndTimer = Time.time + 0.25f;
				yesButtonImage.color = buttonHighlightColor;
				noButtonImage.color = buttonDisabledColor;
			}
			else {
				highlightEndTimer = Time.time + 0.25f;
				yesButtonImage.color = buttonDisabledColor;
				noButtonImage.color = buttonHighlightColor;
			}

			// A yes on a catch trial is a false alarm. For example, with GetFalseAlarmsForgiven at
			// 1, the first false alarm continues to ITI and the second goes to the error screen.
			if (IsCatchTrial) {
				if (response)
				{
					catchTrialFalseAlarmCount++;

					if(catchTrialFalseAlarmCount <= yesNoTask.GetFalseAlarmsForgiven())
					{
						newTaskState = TaskState.ITI;
					}
					else
					{
						newTaskState = TaskState.ErrorForcedDelay;
					}
				}
				else
				{
					newTaskState = TaskState.ITI;
				}
				catchTrialCount++;
				catchTrialCountdown = yesNoTask.GetNextCatchTrial();
			}
			else {
					// submit trial and do ITI
					algorithm.SubmitTrialResult(response);
					newTaskState = TaskState.ITI;
					if(hasCatchTrials)
					{
						catchTrialCountdown--;
					}
			}
			trialNum++;
		}

		private void ErrorConfirmClicked()
		{
			// reenable UI
			errorTextPanel.SetActive(false);
			SetResponseVisibility(false);

			// stateTimer was set when the confirm button was enabled, so confirming more than
			// ENGAGEMENT_TIMEOUT seconds later shows the engagement prompt. For example, enabled
			// at 100.0 and confirmed at 106.2 gives LapseAdmonishment.
			if (Time.time > stateTimer + ENGAGEMENT_TIMEOUT) {
				newTaskState = TaskState.LapseAdmonishment;
			}
			else {
				newTaskState = TaskState.ITI;
			}
		}

		/// <summary>
		/// Yes passes false to LapseAbort and No passes true, only when the algorithm is a
		/// ModifiedHughsonWestlakeAlgorithm; either answer resumes at ITI.
		/// </summary>
		private void EngagementYesClicked()
		{
			engagementPanel.SetActive(false);
			if (algorithm is ModifiedHughsonWestlakeAlgorithm mhw) {
				mhw.LapseAbort(false);
			}
			newTaskState = TaskState.ITI;
		}

		private void EngagementNoClicked()
		{
			engagementPanel.SetActive(false);
			if (algorithm is ModifiedHughsonWestlakeAlgorithm mhw) {
				mhw.LapseAbort(true);
			}
			newTaskState = TaskState.ITI;
		}

		/// <summary>
		/// Nulls objects and clears lists to avoid a memory leak.
		/// </summary>
		public override void FocusLost()
		{
			// The -1 countdown matches the field's initial value.
			trialLog = null;
			catchTrialCountdown = -1;
			responseTimes.Clear();
			clipPlayer.Clear();
			
			ContinuousClipPlayer.Clear();
			
			// The null-conditional lets this run when no task was begun.
			stageInfo?.Cleanup();
			stageInfo = null;

			algorithm = null;
			yesNoTask = null;

			automate = false;
			pressButtonTime = 0;
		}

		public override void FocusAcquired()
		{
			// stub
		}

		/// <summary>
		/// Assigns membership values based on ConfigurationOptions and fills text assets accordingly.
		/// </summary>
		private void ApplyConfiguration()
		{
			// Texts come from the battery configuration for YesNoTaskEngine options, and the quit
			// button is set through its LocalizedButton.
			this.configurationOptions = BatteryManager.GetConfiguration<YesNoTaskEngine.ConfigurationOptions>();
			
			quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);

			errorConfirmButton.GetComponentInChildren<Text>().text = configurationOptions.ErrorConfirmedText;

			engagementTitleText.text = configurationOptions.EngagementTitleText;
			engagementBodyText.text = configurationOptions.EngagementBodyText;
			
			engagementYesButton.GetComponentInChildren<Text>().text = configurationOptions.EngagementYesButtonText;
			engagementNoButton.GetComponentInChildren<Text>().text = configurationOptions.EngagementNoButtonText;
		}
	}
}
