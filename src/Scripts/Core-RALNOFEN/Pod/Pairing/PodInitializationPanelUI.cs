/*
 * Shows the pod setup screen that runs before a battery stage and either advances the battery or
 * offers retry or abort. StartPodInitialization must be called first: it stores the context,
 * initializes parameters and starts an attempt. If no calibration profile exists, the attempt ends
 * at once with an error state. Otherwise a thread-pool task awaits PodManager.Initialize and
 * writes the mapped result into state under stateLock. Update polls that state each frame on the
 * main thread and turns a result into on-screen text and buttons once; on success it schedules an
 * automatic stage advance.
 */
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Utility;
using Stimuli;
using Stimuli.Pod;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Pod
{
	public class PodInitializationPanelUI : ModePanel
	{
		/// <summary>
		/// Outcome of the latest attempt. AppliedResult marks a result already on screen, and MAX
		/// is the idle value set when focus is lost.
		/// </summary>
		private enum State
		{
			AwaitingResult,
			ErrorNoPodCalibration,
			ErrorPodNotFound,
			ErrorPodNotConnected,
			ErrorGenericPodFailure,
			InitializationSucceeded,
			AppliedResult,
			MAX,
		}

		/// <summary>
		/// Guards state, because CheckInitialization writes it from a background thread while
		/// Update reads it.
		/// </summary>
		private readonly object stateLock = new object();
		
		[Header("Break UI Elements"), SerializeField]
		private Text messageText;
		[SerializeField]
		private Button quitButton;
		[SerializeField]
		private Button abortButton;
		[SerializeField]
		private Button retryButton;
		[SerializeField]
		private GameObject abortButtonPanel;
		[SerializeField]
		private GameObject retryButtonPanel;

		private GlobalRuntimeContext scriptContext;
		private PodInitializationStageInfo podInitInfo;
		/// <summary>
		/// Epoch.Time deadline for the automatic advance after success. Zero means none is pending,
		/// and while it is positive Update stops polling state.
		/// </summary>
		private double autoAdvanceTime;

		private State state;

		private void Awake()
		{
			quitButton.onClick.AddListener(QuitButtonPressed);
			abortButton.onClick.AddListener(AbortButtonPressed);
			retryButton.onClick.AddListener(RetryButtonPressed);

			// Hide the quit button while the battery is locked.
			if (RALNOFEN.Users.PlayerData.GlobalData.IsLocked) {
				quitButton.gameObject.SetActive(false);
			}
		}

		private void Update()
		{
			// The deadline is cleared before advancing, so AdvanceBatteryStage runs once per
			// success.
			if (autoAdvanceTime > 0) {
				if (autoAdvanceTime < Epoch.Time) {
					autoAdvanceTime = 0;
					BatteryManager.AdvanceBatteryStage();
				}
			}
			else {
				// Copy the state under the lock so a concurrent write from CheckInitialization is
				// not read halfway through.
				State localState;
				lock (stateLock) {
					localState = state;
				}
				string message = GetStateMessage(localState);
				// Null means no UI change is needed. Since HandleStateMessage moves state to
				// AppliedResult, each result is applied on one frame only.
				if (message != null) {
					HandleStateMessage(message);
				}
			}
		}

		/// <summary>
		/// Maps a state to its user text. Both the not-connected and the generic failure give the
		/// same retry advice, and waiting, applied and idle states give null.
		/// </summary>
		private static string GetStateMessage(State state)
		{
			string message = null;
			switch (state) {
				case State.ErrorNoPodCalibration:
					message = "No pod calibration found.";
					break;
				case State.ErrorPodNotFound:
					message = "A pod is required for this test, but none was found.";
					break;
				case State.ErrorPodNotConnected:
				case State.ErrorGenericPodFailure:
					message = "Could not connect to the pod.\n\nTry pressing the button on the side of the pod, " +
						"wait a few seconds, then press retry.";
					break;
				case State.InitializationSucceeded:
					message = "Pod initialization successful.";
					break;
				case State.AwaitingResult:
				case State.AppliedResult:
				case State.MAX:
					// Stub.
					break;
				default:
					Debug.LogError($"Unexpected State: {state}");
					break;
			}
			return message;
		}

		/// <summary>
		/// Picks the follow-up control from the state. For example, ErrorPodNotFound shows the
		/// abort panel and sets the text; then state becomes AppliedResult, so the next frame's
		/// GetStateMessage returns null.
		/// </summary>
		private void HandleStateMessage(string message)
		{
			if (state == State.InitializationSucceeded) {
				// 2000 is added on the same Epoch.Time clock that Update compares against, so the
				// success text stays up until that deadline passes.
				autoAdvanceTime = Epoch.Time + 2000;
			}
			else if (state == State.ErrorPodNotConnected || state == State.ErrorGenericPodFailure) {
				retryButtonPanel.gameObject.SetActive(true);	// Pod is present, but may not be responding.
			}
			else {
				abortButtonPanel.gameObject.SetActive(true);	// Pod is missing or no calibration.
			}
			
			messageText.text = message;
			state = State.AppliedResult;
		}

		/// <summary>
		/// Entry point from the battery. Parameters are initialized against the given context
		/// before the first attempt starts.
		/// </summary>
		public void StartPodInitialization(PodInitializationStageInfo podInitInfo, GlobalRuntimeContext scriptContext)
		{
			this.scriptContext = scriptContext;
			this.podInitInfo = podInitInfo;

			this.scriptContext = scriptContext;
			podInitInfo.InitializeParameters(this.scriptContext);
			StartInitialization();
		}

		private void HideAllButtons()
		{
			abortButtonPanel.gameObject.SetActive(false);
			retryButtonPanel.gameObject.SetActive(false);
		}

		/// <summary>
		/// Shared by the first attempt and by retry. Hiding both button panels first clears the
		/// controls left by an earlier failure.
		/// </summary>
		private void StartInitialization()
		{
			HideAllButtons();

			if (!AudiometricCalibration.HasCalibrationProfile()) {
				state = State.ErrorNoPodCalibration;
			}
			else {
				state = State.AwaitingResult;
				messageText.text = "Please Wait\n\nInitializing";
				// Runs off the main thread, so the task must touch only state, and only under the
				// lock. Update does all the UI work.
				Task.Run(async () => await CheckInitialization());
			}
		}

		private async Task CheckInitialization()
		{
			// Any result other than the three named ones becomes ErrorGenericPodFailure, which
			// offers retry like a failed connection.
			var initResult = await PodManager.Initialize(9600);

			lock (stateLock) {
				if (initResult != PodManager.InitializeResult.Success) {
					Debug.LogError($"Pod initialization error: {initResult}");
				}
				state = initResult switch {
					PodManager.InitializeResult.Success => State.InitializationSucceeded,
					PodManager.InitializeResult.NoPairedPodFound => State.ErrorPodNotFound,
					PodManager.InitializeResult.PairedPodCouldNotConnect => State.ErrorPodNotConnected,
					_ => State.ErrorGenericPodFailure,
				};
			}
		}

		private void AbortButtonPressed()
		{
			// Abort button functionality
			BatteryManager.AbortBattery();
		}

		/// <summary>
		/// Retry repeats the whole sequence, including the calibration check.
		/// </summary>
		private void RetryButtonPressed()
		{
			StartInitialization();
		}

		private void QuitButtonPressed()
		{
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit",
				"Are you sure you want to quit this battery?",
				response => {
					switch (response) {
						case ModalDialog.Response.Yes:
							// Abort button functionality
							BatteryManager.AbortBattery();
							break;
						case ModalDialog.Response.No:
							break;
						default:
							Debug.LogError($"Unexpected ModalDialog.Response: {response}");
							break;
					}
				});
		}

		public override void FocusAcquired()
		{
			// Stub.
		}

		/// <summary>
		/// Clears the context and the pending auto-advance, and sets state to MAX, which
		/// GetStateMessage maps to null, so Update stops changing the UI.
		/// </summary>
		public override void FocusLost()
		{
			HideAllButtons();
			scriptContext = null;
			podInitInfo = null;
			autoAdvanceTime = 0;
			state = State.MAX;
		}
	}
}
