/*
 * Runs a trial-by-trial selection task as a state machine polled once per frame. BeginTask
 * prepares the stage, its response-collection algorithm, the trial log and up to four labelled
 * buttons, then requests the ITI state. Each frame, Update checks the current state and records
 * any next state in newTaskState. HandleTaskTransition then applies that state and its entry work,
 * such as starting a timer or stimulus playback. Responses, from clicks or automatic presses, log
 * the trial, feed the algorithm and queue ITI. When the algorithm finishes or a quit is confirmed,
 * the engine waits for stimulus preparation and playback to end, then enters Menu and advances or
 * aborts the battery.
 */
using System;
using System.Threading.Tasks;
using RALNOFEN.Scripting;
using RALNOFEN.Users;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Utility;
using RALNOFEN.Settings;
using LightJson;
using Stimuli;
using Stimuli.Pod;
using Stimuli.PreBuiltNoise;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

namespace Pod
{
	/// <summary>
	/// The UI behavior for the Stimuli \ UI component.
	/// </summary>
	public class PodCustomSelectionTaskEngine : RALNOFEN.UI.Panels.ModePanel
	{

		/// <summary>
		/// MAX is not a real state; newTaskState holds it to mean that no transition is pending.
		/// </summary>
		public enum TaskState
		{
			Menu,
			ITI,
			AwaitingStimulusPreparation,
			Stimulus,
			ISI,
			WaitForExit,
			MAX
		}

		[Header("Engine References"), SerializeField]
		private Stimuli.Pod.PodAwareClipPlayer clipPlayer;

		[Header("Task Displays"), SerializeField]
		private Text instructionsText;
		[SerializeField]
		private Text button1Text;
		[SerializeField]
		private Text button2Text;
		[SerializeField]
		private Text button3Text;
		[SerializeField]
		private Text button4Text;

		[Header("Control Elements"), SerializeField]
		private UnityEngine.UI.Button button1;
		[SerializeField]
		private UnityEngine.UI.Button button2;
		[SerializeField]
		private UnityEngine.UI.Button button3;
		[SerializeField]
		private UnityEngine.UI.Button button4;
		[SerializeField]
		private Button quitButton;

		/// <summary>
		/// Set by ConfirmQuit. While true, every transition is redirected to Menu, and the flag is
		/// cleared when Menu is finally reached and the battery is aborted.
		/// </summary>
		private bool quitting = false;

		private GeneralPartLog trialLog;
		private PodCustomSelectionStageInfo stageInfo = null;
		private ICustomSelectionTask customSelectionTask = null;
		private IResponseCollectionAlgorithm algorithm = null;
		private GlobalRuntimeContext scriptContext = null;
		/// <summary>
		/// Holds the task returned by PlayStimulusAsync. Non-null means preparation may still be
		/// running, which blocks entering Menu.
		/// </summary>
		private Task stimulusPreparationTask;
		private bool automate = false;
		/// <summary>
		/// A Time.timeAsDouble deadline for an automatic response. Zero means none is armed, and
		/// every transition resets it to zero.
		/// </summary>
		private double pressButtonTime = 0.0;

		private double taskStartTime = -1;
		private int trialNum;

		private TaskState taskState;
		private TaskState newTaskState;
		/// <summary>
		/// A Time.time deadline, used only by the ITI and ISI states.
		/// </summary>
		private float stateTimer;

		private void Awake()
		{
			taskState = TaskState.Menu;
			// No transition is pending until BeginTask queues ITI, so the panel stays idle in
			// Menu.
			newTaskState = TaskState.MAX;
			trialNum = 0;

			button1.onClick.AddListener(() => SubmitResponse(1));
			button2.onClick.AddListener(() => SubmitResponse(2));
			button3.onClick.AddListener(() => SubmitResponse(3));
			button4.onClick.AddListener(() => SubmitResponse(4));
			quitButton.onClick.AddListener(QuitButtonPressed);

			// When the global data is locked the user gets no quit button, so only the algorithm
			// finishing can end the stage.
			if (PlayerData.GlobalData.IsLocked)
			{
				quitButton.gameObject.SetActive(false);
			}
		}

		private void Update()
		{

			// A pending transition is applied before any state logic runs. While quitting, this
			// path runs every frame until the WaitForExit state takes over polling.
			if ((quitting && taskState != TaskState.WaitForExit) || newTaskState != TaskState.MAX)
			{
				HandleTaskTransition();
				return;
			}

			switch (taskState)
			{
				// In this state we wait until all known outstanding tasks have been completed, at which point we transition to the Menu state.
				case TaskState.WaitForExit:
					if (stimulusPreparationTask != null && stimulusPreparationTask.IsCompleted)
					{
						stimulusPreparationTask = null;
						clipPlayer.Stop();
						ContinuousClipPlayer.Stop();
					}

					if (stimulusPreparationTask != null || clipPlayer.IsPlaying)
						break;

					newTaskState = TaskState.Menu;
					break;

				// In this state we count down the inter trial delay before preparing the next trial.
				case TaskState.ITI:
					if (Time.time <= stateTimer)
						break;

					// Results are logged and saved only after the inter-trial delay that follows
					// the final response.
					if (algorithm.IsDone())
					{
						double value = algorithm.GetOutputStepValue();
						customSelectionTask.SubmitAverageResponse(value);

						stageInfo.PopulateOutputs(scriptContext);
						LogManager.LogControlled(stageInfo, taskStartTime, scriptContext.Serialize());
						PlayerData.Save();
						newTaskState = TaskState.Menu;
						ContinuousClipPlayer.Stop();
						break;
					}

					// Buttons come back on here because SubmitResponse disables them after each
					// answer.
					SetButtonsInteractable(true);
					stageInfo.PrepareTrial();
					newTaskState = TaskState.AwaitingStimulusPreparation;
					break;

				// In this state we wait for the stimulus preparation to finish.
				case TaskState.AwaitingStimulusPreparation:
					if (stimulusPreparationTask.IsCompleted)
						newTaskState = TaskState.Stimulus;
					break;

				// In this state we wait for the stimulus to finish playing.
				case TaskState.Stimulus:
					// Without a response, the stimulus end leads to ISI and then back to stimulus
					// preparation, so the stimulus repeats until a button is pressed.
					if (!clipPlayer.IsPlaying)
					{
						if (pressButtonTime > 0.0)
						{
							// A successful press queues ITI through SubmitResponse, so ISI is
							// skipped. If no button is active, the flow falls through to ISI.
							if (PressAutomaticButton())
								break;
						}

						newTaskState = TaskState.ISI;
						break;
					}

					// If an automatic response should be given, we do so one second after the stimulus starts.
					if (pressButtonTime > 0.0 && Time.time > pressButtonTime)
					{
						PressAutomaticButton();
						break;
					}

					break;

				// In this state we wait for the inter stimulus delay, then transition to the AwaitingStimulusPreparation state.
				case TaskState.ISI:
					if (Time.time <= stateTimer)
						break;

					newTaskState = TaskState.AwaitingStimulusPreparation;

					break;

				case TaskState.Menu: break;

				default:
					Debug.LogError($"Unexpected TaskState: {taskState}");
					break;
			}

			// A transition requested during this frame takes effect immediately rather than on the
			// next Update.
			if (newTaskState != TaskState.MAX)
			{
				HandleTaskTransition();
			}
		}

		/// <summary>
		/// Prefers an active button whose lowercased label is exactly "right", otherwise the first
		/// active button. For labels "Left" and "Right" it submits response 2. It returns false
		/// only when no button is active.
		/// </summary>
		private bool PressAutomaticButton()
		{
			var buttonData = new (Button button, string text)[]
			{
				(button1, button1Text.text.ToLowerInvariant()),
				(button2, button2Text.text.ToLowerInvariant()),
				(button3, button3Text.text.ToLowerInvariant()),
				(button4, button4Text.text.ToLowerInvariant())
			};

			// First try to find and press a button with "right" text
			for (int i = 0; i < buttonData.Length; i++)
			{
				var (button, text) = buttonData[i];
				if (button != null && button.gameObject.activeSelf && text == "right")
				{
					SubmitResponse(i + 1);
					return true;
				}
			}

			// If no "right" button found, press the first active button
			for (int i = 0; i < buttonData.Length; i++)
			{
				var (button, text) = buttonData[i];
				if (button != null && button.gameObject.activeSelf)
				{
					SubmitResponse(i + 1);
					return true;
				}
			}

			return false;
		}

		public void HandleTaskTransition()
		{
			// A confirmed quit overrides whatever transition was requested.
			if (quitting)
				newTaskState = TaskState.Menu;

			pressButtonTime = 0.0;
			switch (newTaskState)
			{
				case TaskState.Menu:
					// We need to wait until all dependent processes are complete before transitioning to the Menu state.

					if (stimulusPreparationTask != null && stimulusPreparationTask.IsCompleted)
					{
						stimulusPreparationTask = null;
					}

					// If an asynchronous operation is still ongoing, we need to stop it.
					if (stimulusPreparationTask == null && clipPlayer.IsPlaying)
					{
						clipPlayer.Stop();
						ContinuousClipPlayer.Stop();
					}

					// Menu is entered only when nothing is outstanding. Otherwise the state
					// becomes WaitForExit, which stops the players and requests Menu again once
					// the task completes.
					if (stimulusPreparationTask == null && !clipPlayer.IsPlaying)
					{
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
					}
					else
					{
						newTaskState = TaskState.WaitForExit;
						break;
					}

					// Returns early because taskState has already been set and the shared
					// assignment at the end must not overwrite it.
					return;

				case TaskState.ITI:
					// Time.time is a float, so the configured duration is narrowed to float.
					stateTimer = Time.time + (float)customSelectionTask.InterTrialDuration;
					break;

				case TaskState.ISI:
					stateTimer = Time.time + (float)customSelectionTask.InterStimulusDelay;
					break;

				case TaskState.AwaitingStimulusPreparation:
					stimulusPreparationTask = stageInfo.PlayStimulusAsync(clipPlayer);

					// If the stimulus was ready immediately, skip AwaitingStimulusPreparation
					if (stimulusPreparationTask.IsCompleted)
					{
						newTaskState = TaskState.Stimulus;
						// If the task is already complete, the jump runs the Stimulus entry work
						// in this same call.
						goto case TaskState.Stimulus;
					}
					break;

				case TaskState.Stimulus:
					stimulusPreparationTask = null;

					if (automate)
					{
						// Schedules the automatic response for one second after the stimulus state
						// begins.
						pressButtonTime = Time.timeAsDouble + 1.0;
					}
					break;

				default:
					Debug.LogError($"Unexpected TaskState: {newTaskState}");
					break;
			}

			taskState = newTaskState;
			newTaskState = TaskState.MAX;
		}

		/// <summary>
		/// Begins the custom selection task.
		/// </summary>
		public void BeginTask(PodCustomSelectionStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
		{
			this.scriptContext = scriptContext;
			automate = BaseSettingsMenu.GetSettingBool("EnableAutomation");

			// Parameters, scripts and per-run state are set up on the object returned by Clone,
			// not on baseStageInfo itself.
			stageInfo = baseStageInfo.Clone();
			stageInfo.InitializeParameters(scriptContext);
			customSelectionTask = stageInfo as ICustomSelectionTask;

			// With an unsupported stage type no state is queued; closing the dialog advances the
			// battery.
			if (customSelectionTask == null)
			{
				ModalDialog.ShowSimpleModal(ModalDialog.Mode.Close, "Unknown Failure", "CustomSelectionTask received inappropriate Stimulus type.  Report to developer.",
					(ModalDialog.Response response) => { BatteryManager.AdvanceBatteryStage(); }, null, true);
				return;
			}

			stageInfo.InitializeScripts(scriptContext);
			algorithm = customSelectionTask.GetAlgorithm();
			algorithm.Initialize();

			stageInfo.Initialize();

			trialNum = 0;
			taskStartTime = Epoch.Time;
			trialLog = LogManager.CreateGeneralLog("PodCustomSelectionTask", stageInfo.Serialize(), scriptContext.Serialize());

			// Only queued here. The first Update enters ITI and starts its timer, so the first
			// trial also waits InterTrialDuration.
			newTaskState = TaskState.ITI;

			instructionsText.text = customSelectionTask.InstructionsText;
			button1Text.text = customSelectionTask.Button1Text;
			button2Text.text = customSelectionTask.Button2Text;
			button3Text.text = customSelectionTask.Button3Text;
			button4Text.text = customSelectionTask.Button4Text;

			// A null or empty label hides its button, which also excludes it from automatic
			// presses.
			button1.gameObject.SetActive(!string.IsNullOrEmpty(customSelectionTask.Button1Text));
			button2.gameObject.SetActive(!string.IsNullOrEmpty(customSelectionTask.Button2Text));
			button3.gameObject.SetActive(!string.IsNullOrEmpty(customSelectionTask.Button3Text));
			button4.gameObject.SetActive(!string.IsNullOrEmpty(customSelectionTask.Button4Text));


		}

		private void QuitButtonPressed()
		{
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.ConfirmCancel, "Confirm Quit", "Are you sure you want to quit the current battery?",
				(response) =>
				{
					switch (response)
					{
						case ModalDialog.Response.Yes: ConfirmQuit(); break;
						case ModalDialog.Response.No: break;
						default: Debug.LogError($"Unexpected ModalDialog.Response: {response}"); break;
					}
				}, null, true);
		}

		private void ConfirmQuit()
		{
			// Only sets the flag; Update and HandleTaskTransition carry out the shutdown on later
			// frames.
			quitting = true;
		}

		private void SetButtonsInteractable(bool interactable)
		{
			button1.interactable = interactable;
			button2.interactable = interactable;
			button3.interactable = interactable;
			button4.interactable = interactable;
		}

		/// <summary>
		/// The response is the 1-based button number. Disabling the buttons limits each trial to
		/// one answer until ITI re-enables them.
		/// </summary>
		public void SubmitResponse(int response)
		{
			SetButtonsInteractable(false);

			trialLog.LogJsonObject(new JsonObject
			{
				{ "Trial", (double)trialNum },
				{ "SubmissionTime", Epoch.Time },

				// Results
				{ "Response", (double)response },
				{ "Parameters", stageInfo.GetLoggedParameters() }
			});

			algorithm.SubmitTrialResult(response);

			newTaskState = TaskState.ITI;
			trialNum++;
		}

		public override void FocusAcquired()
		{

		}

		public override void FocusLost()
		{
			// Drops per-run references so a later BeginTask starts fresh. The null-conditional
			// call covers losing focus before any task began.
			trialLog = null;
			clipPlayer.Clear();
			ContinuousClipPlayer.Clear();
			stageInfo?.Cleanup();
			stageInfo = null;
			algorithm = null;
			customSelectionTask = null;
		}
	}
}
