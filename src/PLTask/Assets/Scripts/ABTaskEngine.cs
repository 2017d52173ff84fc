/*
 * Runs a two-choice orientation judgement as a per-frame state machine on a UI panel. BeginTask
 * prepares the assessment, algorithm, log and stimulus objects. Update then moves through
 * fixation, presentation, response, feedback and inter-trial states whenever the current state's
 * timer runs out. HandleTaskTransition does the work of entering a state and sets the next
 * deadline in stateTimer. When a configured duration is zero, it chains straight into later states
 * with goto. A left or right response is compared with the target side, logged as JSON and
 * submitted to the adaptive algorithm, which decides when the run ends and control returns to the
 * battery; FocusLost tears down what the run created.
 */
namespace PL
{
	using UnityEngine;
	using UnityEngine.UI;
	using System;
	using RALNOFEN.Audio;
	using RALNOFEN.Parameters;
	using RALNOFEN.Parameters.Algorithms;
	using RALNOFEN.Mathematics;
	using RALNOFEN.IO;
	using RALNOFEN.Scripting;
	using RALNOFEN.UI.Dialogs;
	using RALNOFEN.Users;
	using RALNOFEN.Utility;
	using Stimuli.PL;
	using Stimuli.PL.ABTask;

	public class ABTaskEngine : LinearModePanel
	{
		#region FIELDS
		/// <summary>
		/// Per-run settings copied from the task parameters in BeginTask; MAX marks them as not yet
		/// set.
		/// </summary>
		private FixationType fixationType = FixationType.MAX;
		private ResponseType responseType = ResponseType.MAX;
		private VisualFeedbackType visualFeedback = VisualFeedbackType.MAX;
		private AuditoryFeedbackType auditoryFeedback = AuditoryFeedbackType.MAX;
		/// <summary>
		/// Per-trial values start at -1 as an unset marker. The time fields hold Epoch.Time stamps
		/// that are written into each trial's log entry.
		/// </summary>
		private double taskStartTime = -1;
		private double fixationTime = -1;
		private double presentationTime = -1;
		private double responseTime = -1;
		private int targetOrientation = -1;
		/// <summary>
		/// Stays -1 when the response window runs out without a click, so the log records -1 and
		/// the trial counts as incorrect.
		/// </summary>
		private int responsePosition = -1;
		private double spatialFrequency = -1;
		private double contrast = -1;
		private double noise = -1;
		private double dither = -1;
		private double phase = -1;
		private double orientationCenter = -1;
		private double orientationDelta = -1;
		
		[Header("Engine References")]
		[SerializeField] private RALNOFENClipPlayer clipPlayer = null;
		
		[Header("Task Displays")]
		[SerializeField] private Text parameterDisplay = null;
		[SerializeField] private RectTransform stimulusContainer = null;
		[SerializeField] private GameObject gaborTemplate = null;
		[SerializeField] private GameObject noiseZoneTemplate = null;

		[Header("Fixation Images")]
		[SerializeField] private GameObject fixationCross = null;
		[SerializeField] private GameObject fixationBullseye = null;
		[SerializeField] private GameObject fixationPoint = null;
		[SerializeField] private GameObject fixationTarget = null;

		[Header("Feedback Images")]
		[SerializeField] private Image happyEmoticon = null;
		[SerializeField] private Image sadEmoticon = null;
		[SerializeField] private Image solidCircle = null;
		[SerializeField] private RectTransform feedbackStimulusContainer = null;

		[Header("Control Elements")]
		[SerializeField] private Button quitButton = null;
		[SerializeField] private Button leftButton = null, rightButton = null;
		[SerializeField] private Button leftGaborButton = null, rightGaborButton = null;
		[SerializeField] private Text leftButtonText = null, rightButtonText = null;
		[SerializeField] private GameObject leftButtonLine = null, rightButtonLine = null;
		/// <summary>
		/// Added in Awake; every response calls its DisableAllButtons.
		/// </summary>
		private ButtonModifier mod;

		private bool quitting = false;
		/// <summary>
		/// When true, response buttons stay visible between response windows and are only made
		/// non-interactable.
		/// </summary>
		private bool alwaysShowResponseButtons = false;

		/// <summary>
		/// Set by SetUpStimuli: the largest square that fits the stimulus container, and the size
		/// for the first spatial frequency. gaborSizeChanges latches true the first time a trial
		/// needs a different size; after that the size is recomputed on every trial.
		/// </summary>
		private float maxGaborSize = -1;
		private double initialSpatialFrequency = -1;
		private float initialGaborSize = -1;
		private bool gaborSizeChanges = false;

		private bool showParams;
		private string assessmentName = "";
		private PLAssessmentInfo assessment = null;
		private IABTask abTaskParameters = null;
		private IBinaryOutcomeAlgorithm algorithm = null;
		private GeneralPartLog trialLog = null;
		private GlobalRuntimeContext scriptContext = null;
		
		/// <summary>
		/// trialNum counts logged trials from 0. hitCount counts correct trials and drives the tone
		/// chosen for counting audio feedback.
		/// </summary>
		private int trialNum = 0;
		private bool lastTrialCorrect = false;
		private int hitCount = 0;

		/// <summary>
		/// Created by SetUpStimuli and destroyed in FocusLost.
		/// </summary>
		private NoiseZone mainNoiseZone = null;
		private Gabor mainStimulus = null;
		private Gabor feedbackStimulus = null;
		#endregion

		#region TASK STATES
		/* TaskState enumerates the several states of the AB Task.  Each one corresponds
		 * to a single frame on the display.  */
		public enum TaskState
		{
			/// <summary>
			/// Order matters: Update and ResponseClicked advance by adding one to the current
			/// state, so each timed state must be followed by the state that comes next in a trial.
			/// </summary>
			Menu = 0,
			Fixation,
			PostFixationBlank,
			Presentation,
			PostPresentationBlank,
			ResponseWindow,
			PostResponseBlank,
			Feedback,
			ITI,
			Loopback,
			/// <summary>
			/// MAX doubles as the value meaning no transition is pending in newTaskState.
			/// </summary>
			MAX
		};

		/* Currently running task state */
		private TaskState taskState = TaskState.Menu;

		/* Task state to use next frame.  Initialized to self.  */
		private TaskState newTaskState = TaskState.MAX;

		/* Time to allocate for current task state.  Initialized to Time.time. */
		private float stateTimer = 0.0f;
		#endregion


		/// <summary>
		/// Wires up the response controls once for the component's lifetime; per-run visibility and
		/// interactability are set later in BeginTask.
		/// </summary>
		void Awake ()
		{
			// Initialize all the task display elements to a known configuration
			taskState = TaskState.Menu;
			newTaskState = TaskState.MAX;
			trialNum = 0;
			quitButton.onClick.AddListener(this.QuitButtonPressed);
			
			if (PlayerData.GlobalData.IsLocked) 
			{
				quitButton.gameObject.SetActive(false);
			}

			fixationCross.SetActive(false);
			fixationBullseye.SetActive(false);
			fixationPoint.SetActive(false);
			fixationTarget.SetActive(false);

			// The plain button and the Gabor-styled button on each side report the same
			// StimulusPosition value, so the response type only changes how the choice looks.
			leftButton.onClick.AddListener(
				delegate { this.ResponseClicked((int)StimulusPosition.Left); }
			);
			leftGaborButton.onClick.AddListener(
				delegate { this.ResponseClicked((int)StimulusPosition.Left); }
			);
			rightButton.onClick.AddListener(
				delegate { this.ResponseClicked((int)StimulusPosition.Right); }
			);
			rightGaborButton.onClick.AddListener(
				delegate { this.ResponseClicked((int)StimulusPosition.Right); }
			);

			// Set up response buttons
			Gabor lGab = Instantiate(
				gaborTemplate, leftGaborButton.transform, false
				).GetComponent<Gabor>();
			// A zero sizeDelta with anchors at 0.2 and 0.8 makes the icon fill the middle 60% of
			// the button in each direction.
			lGab.RectTransform.sizeDelta = new Vector2(0, 0);
			lGab.RectTransform.anchorMin = new Vector2(0.2f, 0.2f);
			lGab.RectTransform.anchorMax = new Vector2(0.8f, 0.8f);
			lGab.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			lGab.RectTransform.localPosition = Vector2.zero;
			// The right-hand icon gets the opposite orientation value (-0.25 against 0.25), so
			// each icon shows the tilt its side stands for.
			lGab.SetFeatures(1.0f, 1.0f, 0.25f, 0.0f, 5.0f);

			Gabor rGab = Instantiate(
				gaborTemplate, rightGaborButton.transform, false
				).GetComponent<Gabor>();
			rGab.RectTransform.sizeDelta = new Vector2(0, 0);
			rGab.RectTransform.anchorMin = new Vector2(0.2f, 0.2f);
			rGab.RectTransform.anchorMax = new Vector2(0.8f, 0.8f);
			rGab.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			rGab.RectTransform.localPosition = Vector2.zero;
			rGab.SetFeatures(1.0f, 1.0f, -0.25f, 0.0f, 5.0f);


			if (PlayerData.GlobalData.IsLocked)
			{
				quitButton.gameObject.SetActive(false);
			}

			// The modifier is added at runtime and is given each side's two buttons, its response
			// callback and two key codes.
			mod = this.gameObject.AddComponent<ButtonModifier>();
			mod.MakeButton(leftButton, leftGaborButton,
				delegate { this.ResponseClicked((int)StimulusPosition.Left); },
				KeyCode.LeftArrow, KeyCode.A);
			mod.MakeButton(rightButton, rightGaborButton,
				delegate { this.ResponseClicked((int)StimulusPosition.Right); },
				KeyCode.RightArrow, KeyCode.D);
		}

		// Update is called once per frame
		void Update ()
		{
			// A pending transition, whether from a click, BeginTask or a quit, is processed first,
			// and the timer is not checked in that frame.
			if (quitting || (newTaskState != TaskState.MAX))
			{
				this.HandleTaskTransition();
			}
			else
			{
				switch (taskState)
				{
					case TaskState.Fixation:
					case TaskState.PostFixationBlank:
					case TaskState.Presentation:
					case TaskState.PostPresentationBlank:
					case TaskState.ResponseWindow:
					case TaskState.PostResponseBlank:
					case TaskState.Feedback:
					case TaskState.ITI:
						// The deadline must be strictly passed; the state then steps by one enum
						// value. For example, ResponseWindow with no click moves on to
						// PostResponseBlank once ResponseWindowDuration has elapsed.
						if (Time.time > stateTimer)
						{
							newTaskState = taskState + 1;
						}
						break;
					case TaskState.Loopback:
						/* Should not be here.  Handled by condition above. */
						Debug.LogError(string.Format(
							"Unexpected TaskState: {0}", taskState));
						break;
					case TaskState.Menu:
						/* Don't care.  Nothing happens in this state, but we 
						 * bounce along to HandleTaskTransition(), and that 
						 * routine is expecting it. */
						break;
					default:
						Debug.LogError(string.Format(
							"Unexpected TaskState: {0}", taskState));
						break;
				}

				/* If the transition check above updated the state, handle it
				 * here so the results are displayed. */
				if (newTaskState != TaskState.MAX)
				{
					this.HandleTaskTransition();
				}
			}
		}

		/// <summary>
		/// Enters newTaskState: it shows or hides display elements, records timestamps and sets
		/// stateTimer for that state. A zero duration falls through by goto, so several states can
		/// be entered in one call. newTaskState is updated before each goto, so the final
		/// assignment leaves taskState on the last state entered.
		/// </summary>
		public void HandleTaskTransition ()
		{
			// A quit overrides any pending state and sends the run to Menu.
			if (quitting) {
				newTaskState = TaskState.Menu;
			}
			switch (newTaskState)
			{
				default:
					Debug.LogError(string.Format(
						"Unexpected TaskState: {0}", newTaskState));
					break;
				case TaskState.Menu:
					/* We don't give the user a choice as to when to return to the main menu, so
					 * when we go to the next stage, we will only be entering the Menu one.  We
					 * assert in this section that there is not an unexpected TaskState, but let
					 * this section return to the main menu regardless. (Though we are supposed to
					 * have already cleaned things up, so a bug could exist.)  */
					taskState = newTaskState;
					newTaskState = TaskState.MAX;

					// Quitting aborts the whole battery, while a normal finish moves on to the
					// battery's next stage.
					if (quitting) {
						quitting = false;
						BatteryManager.AbortBattery();
					} else {
						BatteryManager.AdvanceBatteryStage();
					}
					// Returns early because taskState and newTaskState are already set above.
					return;
				case TaskState.Fixation:
					/* Fixate and pick up the stimulus parameters for this trial. */
					{
						// PrepareTrial runs before any parameter is read, so the values copied
						// below belong to this trial.
						assessment.PrepareTrial();
						float fixationDuration = (float)abTaskParameters.FixationDuration;
						stateTimer = Time.time + fixationDuration;
						this.ShowFixation(true);
						fixationTime = Epoch.Time;

						// GetResponse picks the target side: true means Left, false means Right.
						targetOrientation = abTaskParameters.GetResponse ? (int)StimulusPosition.Left : (int)StimulusPosition.Right;
						spatialFrequency = abTaskParameters.SpatialFrequency;
						contrast = abTaskParameters.StimulusContrast;
						noise = abTaskParameters.StimulusNoiseContrast;
						dither = abTaskParameters.StimulusDither;
						phase = abTaskParameters.GaborPhase;
						orientationCenter = abTaskParameters.OrientationCenter;
						orientationDelta = abTaskParameters.OrientationDelta;
	
						// The size is recomputed only once the spatial frequency differs from its
						// first value, or after a resize has already happened. If the recomputed
						// size still equals initialGaborSize, the flag stays false and later
						// trials at that frequency keep skipping the resize.
						if (gaborSizeChanges || (initialSpatialFrequency != spatialFrequency))
						{
							float newGaborSize = (float)abTaskParameters.GetGaborSize(maxGaborSize, spatialFrequency);

							if (gaborSizeChanges || (newGaborSize != initialGaborSize))
							{
								gaborSizeChanges = true;
								mainStimulus.RectTransform.sizeDelta = new Vector2(newGaborSize, newGaborSize);
							}
						}
	
						// With no fixation time, the fixation image is turned on here and off
						// again in PostFixationBlank within the same call, so it never appears.
						if (fixationDuration == 0f)
						{
							newTaskState = TaskState.PostFixationBlank; // Don't show the blank screen
						}
						else
						{
							break; // Otherwise we're done here
						}
					}
					goto case TaskState.PostFixationBlank;
				case TaskState.PostFixationBlank:
					/* Remove the fixation dot, and wait. */
					this.ShowFixation(false);
					{
						float postFixationTime = (float)abTaskParameters.PostFixationBlankDuration;

						if (postFixationTime == 0f)
						{
							newTaskState = TaskState.Presentation; // Don't show the blank screen
						}
						else
						{
							stateTimer = Time.time + postFixationTime;
							break; // Otherwise we're done here
						}
					}
					goto case TaskState.Presentation;
				case TaskState.Presentation:
					/* Record when the stimulus is presented. */
					presentationTime = Epoch.Time;

					/* Display the stimulus, then wait until the display duration is over. */
					stateTimer = Time.time + (float)abTaskParameters.PresentationDuration;

					mainNoiseZone.SetNewFeatures((float)noise);

					// Orientation is center plus delta for a Left target and center minus delta
					// for a Right one; for example, center 0 and delta 10 give 10 or -10. The last
					// argument turns the patch width in pixels into degrees and multiplies by
					// spatialFrequency: 200 px at 0.05 degrees per pixel is 10 degrees, and a
					// frequency of 2 gives 20.
					mainStimulus.SetFeatures((float)dither, (float)contrast,
						(float)(orientationCenter + ((targetOrientation == (int)StimulusPosition.Left) ? orientationDelta : -orientationDelta)), 
						(float)phase,
						(float)(mainStimulus.GetComponent<RectTransform>().rect.width * spatialFrequency * VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Custom))
					);

					mainNoiseZone.gameObject.SetActive(true);
					mainStimulus.gameObject.SetActive(true);
					break;
				case TaskState.PostPresentationBlank:
					/* Get rid of the stimulus. */
					mainNoiseZone.gameObject.SetActive(false);
					// Hidden before the response window opens, so the stimulus is gone while the
					// subject chooses.
					mainStimulus.gameObject.SetActive(false);

					/* Wait for a post-presentation blank if it's configured to exist; otherwise,
					 * head on into the response window.  */
					{
						float postPresentationBlankTime = (float)abTaskParameters.PostPresentationBlankDuration;

						if (postPresentationBlankTime == 0f)
						{
							newTaskState = TaskState.ResponseWindow; // Don't show the post-presentation blank screen
							goto case TaskState.ResponseWindow;
						}
						stateTimer = Time.time + postPresentationBlankTime;
					}

					break;

				case TaskState.ResponseWindow:
					/* Display response lines and wait for a response. */
					stateTimer = Time.time + (float)abTaskParameters.ResponseWindowDuration;
	
					// Makes the buttons clickable. ResponseClicked then moves on to
					// PostResponseBlank, or the timer does so with no response recorded.
					this.ShowResponses(true);
					break;
				case TaskState.PostResponseBlank:
					/* A response has been recorded, so remove and response indicators. */
					this.ShowResponses(false);

					{
						float postResponseBlankTime = (float)abTaskParameters.PostResponseBlankDuration;

						if (postResponseBlankTime == 0f)
						{
							newTaskState = TaskState.Feedback; // Don't show the post-response blank screen
							goto case TaskState.Feedback;
						}

						/* If configured to wait post-response, do so. */
						stateTimer = Time.time + postResponseBlankTime;
					}
					break;

				case TaskState.Feedback:
					/* Log the trial, present feedack about whether the response was correct and
					 * wait a bit. */
					var log = trialLog;

					// One JSON record per trial, written before trialNum is incremented, so the
					// first trial is logged as 0.
					var trialObject = new LightJson.JsonObject();
					trialObject.Add ("Trial", trialNum);
					trialObject.Add ("Target", targetOrientation);
					trialObject.Add ("Response", responsePosition);
					trialObject.Add ("Correct", lastTrialCorrect);
					trialObject.Add ("SpatialFrequency", spatialFrequency);
					trialObject.Add ("Contrast", contrast);
					trialObject.Add ("Noise", noise);
					trialObject.Add ("Dither", dither);
					trialObject.Add ("Phase", phase);
					trialObject.Add ("FixationTime", fixationTime);
					trialObject.Add ("PresentationTime", presentationTime);
					trialObject.Add ("ResponseTime", responseTime);
					trialObject.Add ("FeedbackTime", Epoch.Time);
					trialObject.Add ("Parameters", assessment.GetLoggedParameters ());
					log.LogJsonObject(trialObject);

					trialNum++;
					// The logged parameters are read before the result is submitted, so the record
					// holds the values this trial was run with.
					algorithm.SubmitTrialResult(lastTrialCorrect);
	
					stateTimer = Time.time + (float)abTaskParameters.FeedbackDuration;
					// The feedback shown depends on lastTrialCorrect, which ITI clears only after
					// this display has been set up.
					this.ShowFeedback(true);
					break;
				case TaskState.ITI:
					/* Remove feedback displays and wait. */
					this.ShowFeedback(false);
	
					stateTimer = Time.time + (float)abTaskParameters.InterTrialInterval;
	
					// Clear trial data for next iteration
					responsePosition = -1;
					responseTime = -1;
					lastTrialCorrect = false;

					if (showParams)
					{
						parameterDisplay.text = assessment.GetControlledParameterDisplay ();
					}
					break;
				case TaskState.Loopback:
					// Done?
					if (algorithm.IsDone())
					{
						// Writes the run summary with outputs filled from the script context,
						// saves player data, and then takes the same Menu path that advances the
						// battery.
						LogManager.LogPLAssessment(assessmentName, PLTaskType.ABTask,
							taskStartTime, assessment.PopulateOutputs(scriptContext),
							scriptContext.Serialize());

						PlayerData.Save();
						newTaskState = TaskState.Menu;
						goto case TaskState.Menu;
					}

					// Not done, continue with the next trial's fixation
					newTaskState = TaskState.Fixation;
					goto case TaskState.Fixation;

			}
			taskState = newTaskState;
			newTaskState = TaskState.MAX;
		}

		/// <summary>
		/// Sets up a run and schedules its start. The first transition is to ITI, so the run opens
		/// with an inter-trial wait before Loopback checks the algorithm and enters the first
		/// Fixation. Trial states use the assessment, parameters, algorithm, log and stimuli
		/// created here, so this must run before any trial does.
		/// </summary>
		public void BeginTask(PLAssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
		{
			this.scriptContext = scriptContext;

			// Clone and initialize the task object, which requires the
			// scriptContext to be initialized.
			this.assessment = assessmentInfo.Clone();

			assessment.InitializeParameters(scriptContext);

			this.abTaskParameters = this.assessment.PLTaskConfiguration as IABTask;
			// On the wrong configuration type, no stimuli are created and no transition is
			// scheduled; the dialog's OK advances the battery.
			if (this.abTaskParameters == null)
			{
				// Fatal error, user can't recover.  End battery.
				ModalDialog.ShowSimpleModal(
					ModalDialog.Mode.OK,
					"Unknown Failure",
					"ABTask received inappropriate Task Parameters type.  Report to developer.",
					response => BatteryManager.AdvanceBatteryStage());
				return;
			}
		
			assessment.InitializeScripts(scriptContext);
			this.algorithm = this.abTaskParameters.GetAlgorithm();

			// ALL algorithms must be initialized with an expected value.
			algorithm.Initialize(0.5);
			assessment.InitializeAssessment();

			trialNum = 0;
			hitCount = 0;
			this.taskStartTime = Epoch.Time;

			assessmentName = assessment.Name;
			// Empty names fall back to CustomABTask before the name is made filename-safe for the
			// log file.
			if (string.IsNullOrEmpty(assessmentName))
			{
				assessmentName = "CustomABTask";
			}
			assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomABTask");

			trialLog = LogManager.CreateNewAssessmentLogFile(
				assessmentName, PLTaskType.ABTask, assessment,
				scriptContext.Serialize());

			newTaskState = TaskState.ITI;

			showParams = assessment.PLTestingFeatures.GetDisplayParameters();

			fixationType = abTaskParameters.FixationType;
			responseType = abTaskParameters.ResponseType;
			visualFeedback = abTaskParameters.VisualFeedbackType;
			auditoryFeedback = abTaskParameters.AuditoryFeedbackType;
			alwaysShowResponseButtons = abTaskParameters.AlwaysShowResponseButtons;

			/* Turn off parameter display if debugging features are turned off. */
			parameterDisplay.gameObject.SetActive(showParams);

			if (showParams)
			{
				parameterDisplay.text = assessment.GetControlledParameterDisplay ();
			}

			fixationCross.SetActive(false);
			fixationBullseye.SetActive(false);
			fixationPoint.SetActive(false);
			fixationTarget.SetActive(false);

			// Every response button starts non-interactable; ShowResponses enables them only
			// during a response window.
			leftButton.interactable = false;
			rightButton.interactable = false;

			leftGaborButton.interactable = false;
			rightGaborButton.interactable = false;

			// With alwaysShowResponseButtons set, the buttons matching the response type are on
			// screen from the start. Otherwise ShowResponses shows them only in response windows.
			bool showStandardResponseButton = alwaysShowResponseButtons
				&& ( (responseType == ResponseType.Line) || (responseType == ResponseType.Text) );

			leftButton.gameObject.SetActive(showStandardResponseButton);
			rightButton.gameObject.SetActive(showStandardResponseButton);

			bool showGaborStandardResponseButton = alwaysShowResponseButtons
				&& (responseType == ResponseType.Gabor);

			leftGaborButton.gameObject.SetActive(showGaborStandardResponseButton);
			rightGaborButton.gameObject.SetActive(showGaborStandardResponseButton);

			// Line and text decorations are chosen once per run here; per trial, only the buttons'
			// visibility and interactability change.
			leftButtonLine.SetActive (responseType == ResponseType.Line);
			rightButtonLine.SetActive (responseType == ResponseType.Line);

			leftButtonText.gameObject.SetActive(responseType == ResponseType.Text);
			rightButtonText.gameObject.SetActive(responseType == ResponseType.Text);

			SetUpStimuli ();
		}

		/// <summary>
		/// Asks for confirmation. Only Yes sets the quit flag, which Update turns into a return to
		/// Menu and a battery abort.
		/// </summary>
		private void QuitButtonPressed()
		{
			ModalDialog.ShowSimpleModal(
				ModalDialog.Mode.YesNo,
				"Confirm Quit",
				"Are you sure you want to quit the current battery?",
				delegate(ModalDialog.Response response) {
					switch (response)
					{
						case ModalDialog.Response.Yes:
							this.ConfirmQuit();
							break;
						case ModalDialog.Response.No:
							/* Choice selected, but nothing to do besides dismiss, which
							 * happens automatically. */
							break;
						default:
							Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
							break;
					}
				}
			);
		}
		
		private void ConfirmQuit()
		{
			// Handle any tasks which must be completed prior to quitting
			clipPlayer.Stop(false);
			this.quitting = true;
		}

		/// <summary>
		/// Records the chosen side and its time, marks the trial correct when it matches
		/// targetOrientation, and requests the next state. The step is relative to taskState, so
		/// from ResponseWindow it leads to PostResponseBlank.
		/// </summary>
		public void ResponseClicked(int position)
		{
			/* Turn off sound. */
			clipPlayer.Stop(false);

			/* Remove response target, needed for all response types. */
			mod.DisableAllButtons();

			responsePosition = position;
			responseTime = Epoch.Time;
			lastTrialCorrect = (position == targetOrientation);
			newTaskState = taskState + 1;
		}

		/// <summary>
		/// Toggles only the image for the configured fixation type; None leaves every image
		/// untouched.
		/// </summary>
		private void ShowFixation(bool show)
		{
			switch (fixationType)
			{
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
					/* Do nothing. */
					break;
				default:
					Debug.LogError(string.Format(
						"Unexpected FixationType: {0}", fixationType));
					break;
			}				
		}

		/// <summary>
		/// Interactability is set on all four buttons whatever the type. Visibility changes only
		/// for the pair matching responseType, and stays on when alwaysShowResponseButtons is set.
		/// </summary>
		private void ShowResponses(bool show)
		{
			leftButton.interactable = show;
			rightButton.interactable = show;

			leftGaborButton.interactable = show;
			rightGaborButton.interactable = show;

			switch (responseType)
			{
				case ResponseType.Gabor:
					leftGaborButton.gameObject.SetActive(alwaysShowResponseButtons || show);
					rightGaborButton.gameObject.SetActive(alwaysShowResponseButtons || show);
					break;
				case ResponseType.Line:
				case ResponseType.Text:
					leftButton.gameObject.SetActive(alwaysShowResponseButtons || show);
					rightButton.gameObject.SetActive(alwaysShowResponseButtons || show);
					break;
				default:
					Debug.LogError(string.Format(
						"Unexpected ResponseType: {0}", responseType));
					break;
			}
		}

		/// <summary>
		/// Visual feedback follows show in both directions, but sound only starts when showing,
		/// because hiding returns before the audio switch.
		/// </summary>
		private void ShowFeedback(bool show)
		{
			switch (visualFeedback)
			{
				case VisualFeedbackType.Stimulus:
					if (show)
					{
						// The feedback copy reuses the presented orientation, phase and frequency,
						// with dither and contrast set to 1 instead of the trial's values.
						feedbackStimulus.SetFeatures(1, 1, mainStimulus.Orientation, mainStimulus.Offset, mainStimulus.SpatialFrequency);
					}
					feedbackStimulus.gameObject.SetActive(show);
					break;
				case VisualFeedbackType.Color:
					if (show)
					{
						solidCircle.color = lastTrialCorrect ? Color.green : Color.red;
					}
					solidCircle.gameObject.SetActive(show);
					break;
				case VisualFeedbackType.Emoticon:
					if (!show)
					{
						happyEmoticon.gameObject.SetActive(false);
						sadEmoticon.gameObject.SetActive(false);
					}
					else
					{
						(lastTrialCorrect ? happyEmoticon : sadEmoticon).gameObject.SetActive(show);
					}
					break;
				case VisualFeedbackType.None:
					break;
				default:
					Debug.LogError(string.Format(
						"Unexpected FeedbackType: {0}", visualFeedback));
					break;
			}

			if (!show)
			{
				return;
			}

			switch (auditoryFeedback)
			{
				case AuditoryFeedbackType.Counting:
					if (lastTrialCorrect)
					{
						// hitCount is used and then incremented, and passed through
						// GeneralMath.PingPong with 21 to pick the harmonic complex. The tone
						// therefore depends on how many hits came earlier in the run.
						HarmonicComplex cgen = new HarmonicComplex(
							GeneralMath.PingPong(hitCount++, 21),
							NoteProgression.Scale, 1, 3, .2);
						clipPlayer.PlayStream(cgen.stream);
					}
					else
					{
						clipPlayer.PlayStream(TwoTone.TwoToneFailure().stream);
					}
					break;
				case AuditoryFeedbackType.TwoTone:
					if (lastTrialCorrect)
					{
						clipPlayer.PlayStream(TwoTone.TwoToneSuccess().stream);
					}
					else
					{
						clipPlayer.PlayStream(TwoTone.TwoToneFailure().stream);
					}
					break;
				case AuditoryFeedbackType.None:
					/* Do nothing. */
					break;
				default:
					Debug.LogError(string.Format(
						"Unexpected AuditoryFeedbackType: {0}", auditoryFeedback));
					break;
			}
		}

		/// <summary>
		/// Creates the noise zone, the main Gabor and the feedback Gabor for this run, each
		/// centered in its container and hidden until a state shows it.
		/// </summary>
		private void SetUpStimuli()
		{
			this.mainNoiseZone = Instantiate(noiseZoneTemplate, stimulusContainer, false).GetComponent<NoiseZone>();
			this.mainStimulus = Instantiate(gaborTemplate, stimulusContainer, false).GetComponent<Gabor>();

			this.initialSpatialFrequency = abTaskParameters.SpatialFrequency;
			// The noise zone takes the largest square that fits the container; an 800 by 600
			// container gives 600. The first Gabor size is derived from that square and the
			// starting spatial frequency.
			this.maxGaborSize = Math.Min(stimulusContainer.rect.width, stimulusContainer.rect.height);
			this.initialGaborSize = (float)(abTaskParameters.GetGaborSize(maxGaborSize, initialSpatialFrequency));

			this.mainNoiseZone.RectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			this.mainNoiseZone.RectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			this.mainNoiseZone.RectTransform.sizeDelta = new Vector2(maxGaborSize, maxGaborSize);
			this.mainNoiseZone.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			this.mainNoiseZone.RectTransform.anchoredPosition = Vector2.zero;
			this.mainNoiseZone.gameObject.SetActive(false);
			
			this.mainStimulus.RectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			this.mainStimulus.RectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			this.mainStimulus.RectTransform.sizeDelta = new Vector2(initialGaborSize, initialGaborSize);
			this.mainStimulus.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			this.mainStimulus.RectTransform.anchoredPosition = Vector2.zero;
			this.mainStimulus.gameObject.SetActive(false);

			// The feedback Gabor is sized to the shorter side of its own container.
			float targetSize = Math.Min(feedbackStimulusContainer.rect.width, feedbackStimulusContainer.rect.height);
			this.feedbackStimulus = Instantiate(gaborTemplate, feedbackStimulusContainer, false).GetComponent<Gabor>();
			this.feedbackStimulus.RectTransform.sizeDelta = new Vector2(targetSize, targetSize);
			this.feedbackStimulus.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			this.feedbackStimulus.RectTransform.localPosition = Vector2.zero;
			this.feedbackStimulus.gameObject.SetActive(false);
		}

		/// <summary>
		/// Hides the feedback and fixation images, so nothing from a previous run is visible when
		/// the panel gains focus.
		/// </summary>
		public override void FocusAcquired()
		{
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
		/// Stops audio, cleans up the assessment and destroys the three stimulus objects made by
		/// SetUpStimuli, so the next BeginTask starts with new instances. The references are nulled
		/// to match, and the feedback and fixation images are hidden before the base class is told.
		/// </summary>
		public override void FocusLost()
		{
			clipPlayer.Clear();

			assessment.Cleanup();

			this.trialLog = null;
			this.assessment = null;
			this.algorithm = null;
			this.abTaskParameters = null;
			Destroy(this.mainNoiseZone.gameObject);
			this.mainNoiseZone = null;
			Destroy(this.mainStimulus.gameObject);
			this.mainStimulus = null;
			Destroy(this.feedbackStimulus.gameObject);
			this.feedbackStimulus = null;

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
