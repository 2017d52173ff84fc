/*
 * Runs a two-choice listening task as a Unity panel: each trial plays an opening cue, two
 * alternatives (one of them the randomly chosen target) and a closing cue, then waits for the
 * listener to pick Alt1 or Alt2. BeginTask prepares the assessment, stimuli, adaptive algorithm
 * and log file, then queues the ITI state. From then on Update runs a per-frame state machine.
 * Changes are requested by writing newTaskState or newTrialState and are applied by
 * HandleTaskTransition and HandleTrialTransition. AltInput logs each answer and feeds its
 * correctness to the algorithm; when the algorithm reports done, results are logged, player data
 * is saved and the battery advances. A quit only sets a flag, which Update turns into a Menu
 * transition that aborts the battery.
 */
using PreBuiltNoise = Stimuli.PreBuiltNoise;
using System;
using System.Linq;
using LightJson;
using LightJson.Serialization;
using RALNOFEN.Scripting;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Localization;
using static LogManager;

using IPropertyGroup = RALNOFEN.Parameters.IPropertyGroup;
using CommonPropertyGroup = RALNOFEN.Parameters.CommonPropertyGroup;

public class QAAQTaskEngine : ModePanel
{
	#region Task Parameter Definition

	/// <summary>
	/// Battery-stage settings holding the texts for the parameter readout and the quit button;
	/// ApplyConfiguration fetches them from BatteryManager and writes them into the localized
	/// components.
	/// </summary>
	[PropertyChoiceTitle("QAAQ Options", "QAAQOptions")]
	[StringFieldDisplay("ParameterDisplayText", "Parameter Display Text", "Parameters")]
	[StringFieldDisplay("QuitButtonText", "Quit Button Text", "Quit")]
	public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
	{
		public string BatteryStageName
		{
			get { return "QCCQ"; }
		}

		[DisplayInputField("ParameterDisplayText")] public string ParameterDisplayText { get; set; }
		[DisplayInputField("QuitButtonText")] public string QuitButtonText { get; set; }
	}

	#endregion

	[Header("Engine References")] [SerializeField] RALNOFENClipPlayer clipPlayer;

	/* Classic buttons */
	[Header("Classic Task Buttons")] [SerializeField] GameObject classicTaskButtonContainer;
	[SerializeField] PsuedoButton preCueButton;
	[SerializeField] PsuedoButton alt1Button;
	[SerializeField] PsuedoButton alt2Button;
	[SerializeField] PsuedoButton postCueButton;

	/// <summary>
	/// Returns the pre-cue button from the set that matches the style read in BeginTask; an unknown
	/// style logs an error and falls back to the sterile button, as do the three properties below.
	/// </summary>
	private PsuedoButton PreCueButton
	{
		get
		{
			switch (style)
			{
				case IntervalStyle.Sterile:
				{
					return preCueButton;
				}
				case IntervalStyle.Cartoon:
				{
					return preCueFunButton;
				}
				case IntervalStyle.Stylish:
				{
					return preCueStylishButton;
				}
				default:
				{
					Debug.LogError(string.Format("Unexpected IntervalStyle: {0}", style));
					return preCueButton;
				}
			}
		}
	}

	private PsuedoButton Alt1Button
	{
		get
		{
			switch (style)
			{
				case IntervalStyle.Sterile:
				{
					return alt1Button;
				}
				case IntervalStyle.Cartoon:
				{
					return alt1FunButton;
				}
				case IntervalStyle.Stylish:
				{
					return alt1StylishButton;
				}
				default:
				{
					Debug.LogError(string.Format("Unexpected IntervalStyle: {0}", style));
					return alt1Button;
				}
			}
		}
	}

	private PsuedoButton Alt2Button
	{
		get
		{
			switch (style)
			{
				case IntervalStyle.Sterile:
				{
					return alt2Button;
				}
				case IntervalStyle.Cartoon:
				{
					return alt2FunButton;
				}
				case IntervalStyle.Stylish:
				{
					return alt2StylishButton;
				}
				default:
				{
					Debug.LogError(string.Format("Unexpected IntervalStyle: {0}", style));
					return alt2Button;
				}
			}
		}
	}

	private PsuedoButton PostCueButton
	{
		get
		{
			switch (style)
			{
				case IntervalStyle.Sterile:
				{
					return postCueButton;
				}
				case IntervalStyle.Cartoon:
				{
					return postCueFunButton;
				}
				case IntervalStyle.Stylish:
				{
					return postCueStylishButton;
				}
				default:
				{
					Debug.LogError(string.Format("Unexpected IntervalStyle: {0}", style));
					return postCueButton;
				}
			}
		}
	}

	/* Fun buttons */
	[Header("Fun Task Buttons")] [SerializeField]
	GameObject funTaskButtonContainer;
	[SerializeField] PsuedoButton preCueFunButton;
	[SerializeField] PsuedoButton alt1FunButton;
	[SerializeField] PsuedoButton alt2FunButton;
	[SerializeField] PsuedoButton postCueFunButton;

	/* Stylish buttons */
	[Header("Stylish Buttons")] [SerializeField]
	GameObject stylishButtonContainer;
	[SerializeField] PsuedoButton preCueStylishButton;
	[SerializeField] PsuedoButton alt1StylishButton;
	[SerializeField] PsuedoButton alt2StylishButton;
	[SerializeField] PsuedoButton postCueStylishButton;

	/* Task Displays */
	[Header("Task Displays")] [SerializeField]
	Text ParameterDisplay;
	[SerializeField] Image funBackground;

	/* Control Elements */
	[Header("Control Elements")] [SerializeField]
	Button quitButton;

	/// <summary>
	/// Alt1 = 3 and Alt2 = 5 equal the integer values of TrialState.Alt1 and TrialState.Alt2, which
	/// HandleTrialTransition relies on when it compares the two enums as ints to pick the target
	/// clip.
	/// </summary>
	public enum TaskChoice
	{
		Alt1 = 3,
		Alt2 = 5,
		None = 8
	}

	/// <summary>
	/// MAX is used as the "no pending transition" marker for newTaskState, and as the state before
	/// any task starts.
	/// </summary>
	public enum TaskState
	{
		Menu,
		Trial,
		Response,
		Feedback,
		ITI,
		AwaitingStimulus,
		MAX
	}

	/// <summary>
	/// The order of these members matters: Update advances a trial by adding 1 to the integer
	/// value, so playback runs Cue1, pause, Alt1, pause, Alt2, pause, Cue2, and reaching MAX ends
	/// the trial.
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
		MAX
	}

	/* Response Metadata */
	private double a1time = -1;
	/// <summary>
	/// Epoch timestamps of each presentation, set by HighlightTrialButton. They start at -1 and are
	/// never reset between trials, so each log entry carries the most recent value of each.
	/// </summary>
	private double q1time = -1, q2time = -1;
	private double a2time = -1;

	/// <summary>
	/// Epoch time at BeginTask, passed to LogAssessment when the run finishes.
	/// </summary>
	private double taskStartTime = -1;
	private string assessmentName = "";

	/* Non Action-Specific */
	private bool quitting = false;

	/* Task Configuration */
	private readonly bool[] trialSet = new bool[] {true, false, false, false};

	private ConfigurationOptions configurationOptions;

	/* Displays */
	private bool showParams = false;

	private bool showFeedback = false;

	/// <summary>
	/// Chooses which of the three button sets the PreCueButton/Alt1Button/Alt2Button/PostCueButton
	/// properties return, so it must be set before those properties are used.
	/// </summary>
	private IntervalStyle style;

	/* Logging */
	private GeneralPartLog trialLog = null;

	/* Task Data */
	private AssessmentInfo assessment = null;
	private IIntervalTaskParameters intervalTask = null;
	private IBinaryOutcomeAlgorithm algorithm = null;
	private StimulusCollectionRenderer stim = null;

	private GlobalRuntimeContext scriptContext = null;

	/// <summary>
	/// Which alternative holds the target clip in the current trial, drawn at random on each entry
	/// to Trial.
	/// </summary>
	private TaskChoice targetTrial = TaskChoice.None;
	/// <summary>
	/// Clips for the current trial: index 0 is the target, 1 the non-target, 2 the opening cue, 3
	/// the closing cue.
	/// </summary>
	private IBGCStream[] stimuli = null;
	private int trialNum = 0;

	/// <summary>
	/// Pending transitions requested during a frame; MAX means nothing is pending.
	/// </summary>
	private TaskState newTaskState = TaskState.MAX;
	private TrialState newTrialState = TrialState.MAX;

	/* Active Task Data */
	private TaskState taskState = TaskState.MAX;
	private TrialState trialState = TrialState.MAX;
	/// <summary>
	/// Single deadline in Time.time seconds, reused in turn by the ITI, the inter-stimulus pauses
	/// and the feedback period.
	/// </summary>
	private float fStateTimer = 0f;

	/// <summary>
	/// Only the alternative buttons of each style get click handlers; the cue buttons never take
	/// input. When global data is locked, the quit button is hidden so the battery cannot be left.
	/// </summary>
	void Awake()
	{
		quitButton.onClick.AddListener(QuitButtonPressed);
		alt1Button.onClick += () => AltInput(TaskChoice.Alt1);
		alt2Button.onClick += () => AltInput(TaskChoice.Alt2);
		alt1FunButton.onClick += () => AltInput(TaskChoice.Alt1);
		alt2FunButton.onClick += () => AltInput(TaskChoice.Alt2);
		alt1StylishButton.onClick += () => AltInput(TaskChoice.Alt1);
		alt2StylishButton.onClick += () => AltInput(TaskChoice.Alt2);

		if (PlayerData.GlobalData.IsLocked)
		{
			quitButton.gameObject.SetActive(false);
		}
	}

	void Update()
	{
		// A pending transition or the quit flag is handled first, and the frame ends there without
		// running any state logic.
		if (quitting || newTaskState != TaskState.MAX)
		{
			HandleTaskTransition();
			return;
		}

		switch (taskState)
		{
			case TaskState.ITI:
			{
				if (Time.time > fStateTimer)
				{
					// The algorithm has converged: outputs are written, data is saved, and the
					// Menu transition advances the battery.
					if (algorithm.IsDone())
					{
						JsonArray ResultJson = assessment.PopulateOutputs(scriptContext);
						LogAssessment(assessmentName, taskStartTime, ResultJson, scriptContext.Serialize());
						PlayerData.Save();

						newTaskState = TaskState.Menu;
						PreBuiltNoise.ContinuousClipPlayer.Stop();
						break;
					}

					// Once all sounds are ready, an error report triggers a quit and is cleared so
					// the modal appears only once. While cachedExceptions holds entries, neither
					// branch runs and the state stays unchanged.
					if (stim.AllSoundsReady)
					{
						if (!string.IsNullOrEmpty(stim.errorReport))
						{
							ConfirmQuit();
							ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport);
							stim.errorReport = null;
						}
						else if (stim.cachedExceptions.Count <= 0)
						{
							newTaskState = TaskState.Trial;
						}
					}
					else
					{
						// Stimuli were not ready when the ITI ended; AwaitingStimulus repeats the
						// readiness checks every frame with no timer.
						newTaskState = TaskState.AwaitingStimulus;
					}
				}

				break;
			}
			case TaskState.AwaitingStimulus:
			{
				if (stim.AllSoundsReady)
				{
					if (!string.IsNullOrEmpty(stim.errorReport))
					{
						ConfirmQuit();
						ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport);
						stim.errorReport = null;
					}
					else if (stim.cachedExceptions.Count <= 0)
					{
						newTaskState = TaskState.Trial;
					}
				}

				break;
			}
			case TaskState.Trial:
			{
				if (CheckTrialStateStatus(trialState))
				{
					// Example: after Alt1Pause (4) finishes, the next state is Alt2 (5).
					// PreTrialFrame always reports done, so the first frame of a trial moves
					// straight to Cue1.
					newTrialState = (TrialState)((int)trialState + 1);
					HandleTrialTransition();
				}

				break;
			}
			case TaskState.Feedback:
			{
				if (Time.time > fStateTimer)
					newTaskState = TaskState.ITI;
				break;
			}
			default:
			{
				// Just checking to see if we have any unknown states
				if (taskState != TaskState.Response && taskState != TaskState.Menu)
					Debug.LogError(string.Format("Unexpected TaskState: {0}", taskState));
				break;
			}
		}

		// Applies any transition requested above in the same frame rather than waiting for the
		// next Update.
		if (newTaskState != TaskState.MAX)
		{
			HandleTaskTransition();
		}
	}

	/// <summary>
	/// Only a Yes response quits; Cancel leaves the task running.
	/// </summary>
	void QuitButtonPressed()
	{
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesCancelled, "Confirm Quit",
			"Are you sure you want to quit the current battery?", (response) =>
			{
				switch (response)
				{
					case ModalDialog.Response.Yes:
					{
						ConfirmQuit();
						break;
					}
					case ModalDialog.Response.Cancel:
					{
						break;
					}
					default:
					{
						Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
						break;
					}
				}
			});
	}

	/// <summary>
	/// Does not change state directly; the next Update sees the flag and routes through
	/// HandleTaskTransition to abort the battery.
	/// </summary>
	void ConfirmQuit()
	{
		// Stop any playing noise and flag that we're quitting so that we trigger a clean shud-down
		clipPlayer.Stop(false);
		PreBuiltNoise.ContinuousClipPlayer.Stop();
		quitting = true;
	}

	/* QAQC Task Specific Behaviors */
	public void HandleTrialTransition()
	{
		// Starts the state in newTrialState: playback states highlight their button and start a
		// clip, pause states arm the timer, and MAX clears the highlights and requests Response.
		switch (newTrialState)
		{
			case TrialState.PreTrialFrame:
			{
				Debug.LogError(string.Format("Invalid newTrialState: {0}", newTrialState));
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
				/* Start Alt Playback */
				HighlightTrialButton(newTrialState);
				// Example: in Alt1 (3) with targetTrial Alt1 (3) the target clip at index 0 plays;
				// in Alt2 (5) the same check fails and the non-target at index 1 plays.
				clipPlayer.PlayStream(stimuli[(int)newTrialState == (int)targetTrial ? 0 : 1]);
				break;
			}
			case TrialState.Cue1Pause:
			case TrialState.Alt1Pause:
			case TrialState.Alt2Pause:
			{
				HighlightTrialButton(newTrialState);
				fStateTimer = Time.time + (float)this.intervalTask.InterStimulusInterval;
				break;
			}
			case TrialState.MAX:
			{
				// MAX lies inside HighlightTrialButton's accepted range and matches no button, so
				// every cue highlight is switched off.
				HighlightTrialButton(newTrialState);
				newTaskState = TaskState.Response;
				break;
			}
			default:
			{
				Debug.LogError(string.Format("Unexpected TrialState: {0}", newTrialState));
				break;
			}
		}

		trialState = newTrialState;
		newTrialState = TrialState.MAX;
	}

	/// <summary>
	/// The quit flag overrides whatever transition was requested.
	/// </summary>
	public void HandleTaskTransition()
	{
		// User wants to quit
		if (quitting)
		{
			newTaskState = TaskState.Menu;
		}

		switch (newTaskState)
		{
			case TaskState.Menu:
			{
				// Menu resets the buttons, clears the pending state and returns early, skipping
				// the common assignment at the end. The flag is cleared before the abort so a
				// later run does not start out quitting.
				this.PreCueButton.BeginITI();
				this.Alt1Button.BeginITI();
				this.Alt2Button.BeginITI();
				this.PostCueButton.BeginITI();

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
			}
			case TaskState.ITI:
			{
				// Starts building the next trial's stimuli during the inter-trial interval, so
				// they are often ready by the time it ends.
				stim.BuildSet(trialSet);
				fStateTimer = Time.time + (float)this.intervalTask.InterTrialInterval;

				this.PreCueButton.BeginITI();
				this.Alt1Button.BeginITI();
				this.Alt2Button.BeginITI();
				this.PostCueButton.BeginITI();

				if (showParams)
				{
					ParameterDisplay.text = assessment.GetControlledParameterDisplay();
				}

				break;
			}
			case TaskState.Trial:
			{
				// Fetches the built clips for this trial and fixes the array layout used by
				// HandleTrialTransition. Random.value above 0.5 picks Alt2, otherwise Alt1, giving
				// a roughly even split.
				stimuli = stim.GetClips().EqualizeAndCenter(intervalTask.MinimumStimulusInterval).ToArray();
				targetTrial = UnityEngine.Random.value > 0.5f ? TaskChoice.Alt2 : TaskChoice.Alt1;
				// Setting PreTrialFrame makes the next Update advance straight to Cue1.
				trialState = TrialState.PreTrialFrame;
				break;
			}
			case TaskState.Response:
			{
				// Only the two alternative buttons are switched into an answerable state.
				this.PreCueButton.BeginResponse(false);
				this.Alt1Button.BeginResponse(true);
				this.Alt2Button.BeginResponse(true);
				this.PostCueButton.BeginResponse(false);
				break;
			}
			// Nothing to start here: AltInput has already set the feedback timer and button
			// feedback before requesting this state.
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
				Debug.LogError(string.Format("Unexpected TaskState: {0}", newTaskState));
				break;
			}
		}

		taskState = newTaskState;
		newTaskState = TaskState.MAX;
	}

	/// <summary>
	/// Reports whether the current trial step is over: playback steps end when the clip player
	/// stops, pauses end when the timer passes, and any other value logs an error and returns true
	/// so the trial still advances.
	/// </summary>
	private bool CheckTrialStateStatus(TrialState state)
	{
		switch (state)
		{
			case TrialState.PreTrialFrame: return true;
			case TrialState.Cue1:
			case TrialState.Alt1:
			case TrialState.Alt2:
			case TrialState.Cue2: return !clipPlayer.IsPlaying;
			case TrialState.Cue1Pause:
			case TrialState.Alt1Pause:
			case TrialState.Alt2Pause: return Time.time > fStateTimer;
			default:
				Debug.LogError(string.Format("Unexpected TrialState: {0}", state));
				return true;
		}
	}

	/// <summary>
	/// Each button is highlighted only during its own playback state, so pause states and MAX turn
	/// every highlight off. PreTrialFrame falls outside the range and only logs an error.
	/// </summary>
	public void HighlightTrialButton(TrialState state)
	{
		if (state >= TrialState.Cue1 && state <= TrialState.MAX)
		{
			this.PreCueButton.Cue(state == TrialState.Cue1);
			this.Alt1Button.Cue(state == TrialState.Alt1);
			this.Alt2Button.Cue(state == TrialState.Alt2);
			this.PostCueButton.Cue(state == TrialState.Cue2);
		}
		else
		{
			Debug.LogError(string.Format("Unexpected TrialState: {0}", state));
		}

		switch (state)
		{
			// Records the epoch time at which each presentation begins, for the PresentationTimes
			// array in the trial log.
			case TrialState.Cue1:
			{
				this.q1time = Epoch.Time;
				break;
			}
			case TrialState.Alt1:
			{
				this.a1time = Epoch.Time;
				break;
			}
			case TrialState.Alt2:
			{
				this.a2time = Epoch.Time;
				break;
			}
			case TrialState.Cue2:
			{
				this.q2time = Epoch.Time;
				break;
			}
		}
	}

	/// <summary>
	/// ApplyConfiguration runs before the null check, so the quit and parameter texts are set even
	/// when the configuration has the wrong type.
	/// </summary>
	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		this.scriptContext = scriptContext;

		assessment = assessmentInfo.Clone();
		assessment.InitializeParameters(scriptContext);

		intervalTask = assessment.TaskConfiguration as IIntervalTaskParameters;
		ApplyConfiguration();

		// A configuration that is not an interval task shows a modal and advances the stage when
		// it is dismissed; no task state is queued.
		if (intervalTask == null)
		{
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Unknown Failure",
				"QAAQTaskEngine received inappropriate Stimulus type.  Report to developer.",
				(_) => { BatteryManager.AdvanceBatteryStage(); });
		}
		else
		{
			stim = assessment.StimulusCollection.ConstructSound();
			assessment.InitializeScripts(scriptContext);
			algorithm = intervalTask.GetAlgorithm();
			algorithm.Initialize(0.5);
			assessment.InitializeAssessment();

			trialNum = 0;
			this.taskStartTime = Epoch.Time;
			assessmentName = assessment.Name;
			// With no name, titles are joined. Example: stimuli titled A and B give "Custom_A_B";
			// sanitizing then falls back to "CustomAssessment" if needed.
			if (string.IsNullOrEmpty(assessmentName))
			{
				assessmentName = "Custom_" + string.Join("_",
					                 assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
			}

			assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomAssessment");
			trialLog = CreateNewAssessmentLogFile(assessmentName, TaskType._4I2A, assessment,
				scriptContext.Serialize());

			// Set before the BeginITI calls below, which resolve buttons through this style.
			style = this.intervalTask.IntervalStyle;
			funBackground.gameObject.SetActive(style == IntervalStyle.Cartoon);
			funTaskButtonContainer.SetActive(style == IntervalStyle.Cartoon);
			stylishButtonContainer.SetActive(style == IntervalStyle.Stylish);
			classicTaskButtonContainer.SetActive(style == IntervalStyle.Sterile);
			// The sterile style gets a black background, the others a dark grey.
			this.GetComponent<Image>().color =
				style == IntervalStyle.Sterile ? Color.black : new Color(0.1568f, 0.1568f, 0.1568f);

			// Applied by the next Update, which arms the first inter-trial interval and builds the
			// first stimulus set.
			newTaskState = TaskState.ITI;

			showParams = assessment.TestingFeatures.GetDisplayParameters();
			showFeedback = assessment.TestingFeatures.GetDisplayFeedback();
			ParameterDisplay.gameObject.SetActive(showParams);
			if (showParams)
			{
				ParameterDisplay.text = assessment.GetControlledParameterDisplay();
			}

			this.PreCueButton.BeginITI();
			this.Alt1Button.BeginITI();
			this.Alt2Button.BeginITI();
			this.PostCueButton.BeginITI();
		}
	}

	/// <summary>
	/// Called only by the alternative buttons' click handlers. It stops playback, logs the answer,
	/// updates the algorithm and queues either Feedback or the next ITI.
	/// </summary>
	public void AltInput(TaskChoice choice)
	{
		clipPlayer.Stop(false);

		/* Log Response */
		var correct = choice == targetTrial;
		int cIntTarget;
		// Choices are logged 0-indexed. Example: target Alt2 and choice Alt1 log TargetInterval 1,
		// ResponseInterval 0 and CorrectResponse false.
		switch (targetTrial)
		{
			case TaskChoice.Alt1:
			{
				cIntTarget = 0;
				break;
			}
			case TaskChoice.Alt2:
			{
				cIntTarget = 1;
				break;
			}
			default:
			{
				Debug.LogError(string.Format("Unexpected TaskChoice: {0}", targetTrial));
				cIntTarget = 0;
				break;
			}
		}

		int cIntChoice;
		switch (choice)
		{
			case TaskChoice.Alt1:
			{
				cIntChoice = 0;
				break;
			}
			case TaskChoice.Alt2:
			{
				cIntChoice = 1;
				break;
			}
			default:
			{
				cIntChoice = -1;
				break;
			}
		}

		trialLog.LogJsonObject(new JsonObject
		{
			{ "Trial", trialNum },
			{ "TargetInterval", cIntTarget }, //0-Indexed,
			{ "ResponseInterval", cIntChoice }, //0-Indexed
			{ "CorrectResponse", correct },
			{
				"PresentationTimes", new JsonArray
				{
					q1time,
					a1time,
					a2time,
					q2time
				}
			},
			{ "ResponseTime", Epoch.Time },
			{ "Parameters", assessment.GetLoggedParameters() },
		});

		/* Update Algorithm */
		algorithm.SubmitTrialResult(correct);

		/* Experimental Feedback */
		if (showFeedback)
		{
			// Only the pressed button shows feedback; the other one is cleared.
			float feedbackTime = (float)intervalTask.FeedbackDuration;

			switch (choice)
			{
				case TaskChoice.Alt1:
				{
					Alt1Button.Feedback(correct, feedbackTime);
					Alt2Button.NoFeedback();
					break;
				}
				case TaskChoice.Alt2:
				{
					Alt1Button.NoFeedback();
					Alt2Button.Feedback(correct, feedbackTime);
					break;
				}
				default:
				{
					Debug.LogError(string.Format("Unrecognized TaskChoice: {0}", choice));
					break;
				}
			}

			// Update leaves Feedback for ITI once this deadline passes.
			fStateTimer = Time.time + feedbackTime;
			newTaskState = TaskState.Feedback;
		}
		else
		{
			newTaskState = TaskState.ITI;
		}

		// Incremented after logging, so the first logged trial is number 0.
		trialNum++;
	}

	public override void FocusAcquired()
	{
	}

	/// <summary>
	/// Releases the player clips and per-assessment objects. It expects BeginTask to have set
	/// assessment, since Cleanup is called on it.
	/// </summary>
	public override void FocusLost()
	{
		clipPlayer.Clear();
		PreBuiltNoise.ContinuousClipPlayer.Clear();

		/* Cleanup */
		assessment.Cleanup();
		trialLog = null;
		stimuli = null;
		stim = null;
		assessment = null;
		algorithm = null;
		intervalTask = null;
	}


	/// <summary>
	/// Expects the quit button to carry a LocalizedButton and the parameter display a LocalizedText
	/// component.
	/// </summary>
	void ApplyConfiguration()
	{
		this.configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();
		this.quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);
		this.ParameterDisplay.GetComponent<LocalizedText>().SetText(configurationOptions.ParameterDisplayText);
	}
}
