/*
 * Runs a Landolt C orientation task as a frame-driven state machine. BeginTask loads the
 * assessment, algorithm and trial log, sets up the response buttons and requests the ITI state.
 * Each trial then walks the TaskState values in order, from Fixation through Feedback and ITI to
 * Loopback, and each state sets an absolute deadline in stateTimer. Update moves to the next state
 * once that deadline passes, or when a response or quit has queued one in newTaskState. Loopback
 * either starts another Fixation or logs the results and returns to Menu. FocusAcquired must
 * create the main and feedback stimuli before any Presentation, and FocusLost destroys them.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Users;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Mathematics;
using RALNOFEN.Utility;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using Stimuli.PL;
using Stimuli.PL.LandoltC;

namespace PL.LandoltC
{
	public class LandoltCTaskEngine : LinearModePanel
	{

		/// <summary>
		/// Update and ResponseClicked advance with taskState + 1, so the declaration order is the
		/// trial order and must not be rearranged. MAX in newTaskState means no transition is
		/// pending.
		/// </summary>
		public enum TaskState
		{
			Menu,
			Fixation,
			PostFixationBlank,
			Presentation,
			PostPresentationBlank,
			ResponseWindow,
			PostResponseBlank,
			Feedback,
			ITI,
			Loopback,
			MAX
		}

		[Header("Engine References")]
		[SerializeField]
		private RALNOFENClipPlayer clipPlayer;

		[Header("Task Displays")]
		[SerializeField]
		private Text parameterDisplay;
		[SerializeField]
		private RectTransform stimulusContainer;

		[Header("Fixation Images")]
		[SerializeField]
		private GameObject fixationCross;
		[SerializeField]
		private GameObject fixationBullseye;
		[SerializeField]
		private GameObject fixationPoint;
		[SerializeField]
		private GameObject fixationTarget;

		[Header("Feedback Images")]
		[SerializeField]
		private Image happyEmoticon;
		[SerializeField]
		private Image sadEmoticon;
		[SerializeField]
		private Image solidCircle;
		[SerializeField]
		private RectTransform feedbackStimulusContainer;

		[Header("Control Elements")]
		[SerializeField]
		private Button quitButton;
		[SerializeField]
		private Button rightButton;
		[SerializeField]
		private Button upButton;
		[SerializeField]
		private Button leftButton;
		[SerializeField]
		private Button downButton;
		[SerializeField]
		private Button rightStimulusButton;
		[SerializeField]
		private Button upStimulusButton;
		[SerializeField]
		private Button leftStimulusButton;
		[SerializeField]
		private Button downStimulusButton;
		[SerializeField]
		private Text rightButtonText;
		[SerializeField]
		private Text upButtonText;
		[SerializeField]
		private Text leftButtonText;
		[SerializeField]
		private Text downButtonText;
		[SerializeField]
		private GameObject rightButtonArrow;
		[SerializeField]
		private GameObject upButtonArrow;
		[SerializeField]
		private GameObject leftButtonArrow;
		[SerializeField]
		private GameObject downButtonArrow;

		/// <summary>
		/// Added in Awake, where it binds the arrow and WASD keys to the responses. ResponseClicked
		/// uses it to disable the buttons after the first answer.
		/// </summary>
		private ButtonModifier mod;

		[Header("Control Elements")]
		[SerializeField]
		private GameObject landoltCTemplate;

		/// <summary>
		/// Set by ConfirmQuit. The next Update sees it and forces a transition to Menu, which
		/// aborts the battery.
		/// </summary>
		private bool quitting;
		private bool alwaysShowResponseButtons;

		/// <summary>
		/// These MAX values fall into the logging default branches of ShowFixation, ShowResponses
		/// and ShowFeedback until BeginTask caches the configured types.
		/// </summary>
		private FixationType fixationType = FixationType.MAX;
		private ResponseType responseType = ResponseType.MAX;
		private VisualFeedbackType visualFeedback = VisualFeedbackType.MAX;
		private AuditoryFeedbackType auditoryFeedback = AuditoryFeedbackType.MAX;

		private string assessmentName = "";
		private GeneralPartLog trialLog;
		private bool lastTrialCorrect;
		/// <summary>
		/// Reset in BeginTask and post-incremented on each correct trial under Counting feedback,
		/// so the first correct trial uses 0.
		/// </summary>
		private int hitCount;

		private bool showParams;

		/// <summary>
		/// Per-trial values start at -1. ITI resets the response fields to -1, so a trial with no
		/// answer logs -1 as its Response and ResponseTime.
		/// </summary>
		private double taskStartTime = -1.0;
		private double fixationTime = -1.0;
		private double presentationTime = -1.0;
		private double responseTime = -1.0;
		private int targetOrientation = -1;
		private int responsePosition = -1;

		private double stimulusSize = -1.0;
		private double stimulusColor = -1.0;
		private double stimulusContrast = -1.0;
		/// <summary>
		/// Computed at Fixation as 0.25 per response index plus half the orientation delta. It is
		/// in the same units as the reference Cs built in Awake, which use 0, 0.25, 0.5 and 0.75.
		/// </summary>
		private double orientation = -1.0;

		private PLAssessmentInfo assessment;
		private ILandoltCTask landoltCTaskParameters;
		private IBinaryOutcomeAlgorithm algorithm;
		private GlobalRuntimeContext scriptContext;
		private LandoltCStim mainStimulus;
		private LandoltCStim feedbackStimulus;

		private LandoltCStim rightLandoltC;
		private LandoltCStim upLandoltC;
		private LandoltCStim leftLandoltC;
		private LandoltCStim downLandoltC;

		private int trialNum;
		/// <summary>
		/// taskState is the state now running, newTaskState is the pending one (MAX when none), and
		/// stateTimer is the Time.time at which the current state ends.
		/// </summary>
		private TaskState taskState;
		private TaskState newTaskState;
		private float stateTimer;

		/// <summary>
		/// Response indices are 0 right, 1 up, 2 left and 3 down throughout. The same index is
		/// compared against targetOrientation in ResponseClicked.
		/// </summary>
		void Awake()
		{
			taskState = TaskState.Menu;
			newTaskState = TaskState.MAX;
			trialNum = 0;

			quitButton.onClick.AddListener(QuitButtonPressed);


			// The quit button is hidden when the global data is locked, so a locked battery can't
			// be aborted from this panel.
			if ( PlayerData.GlobalData.IsLocked )
			{
				quitButton.gameObject.SetActive(false);
			}

			fixationCross.SetActive(false);
			fixationBullseye.SetActive(false);
			fixationPoint.SetActive(false);
			fixationTarget.SetActive(false);
			rightButton.onClick.AddListener(() => ResponseClicked(0));
			rightStimulusButton.onClick.AddListener(() => ResponseClicked(0));
			upButton.onClick.AddListener(() => ResponseClicked(1));
			upStimulusButton.onClick.AddListener(() => ResponseClicked(1));
			leftButton.onClick.AddListener(() => ResponseClicked(2));
			leftStimulusButton.onClick.AddListener(() => ResponseClicked(2));
			downButton.onClick.AddListener(() => ResponseClicked(3));
			downStimulusButton.onClick.AddListener(() => ResponseClicked(3));

			// Each reference C fills the middle 60% of its stimulus button: zero sizeDelta with
			// 0.2 to 0.8 anchors, centred.
			rightLandoltC = Instantiate(landoltCTemplate, rightStimulusButton.transform, false).GetComponent<LandoltCStim>();
			rightLandoltC.RectTransform.sizeDelta = new Vector2(0f, 0f);
			rightLandoltC.RectTransform.anchorMin = new Vector2(0.2f, 0.2f);
			rightLandoltC.RectTransform.anchorMax = new Vector2(0.8f, 0.8f);
			rightLandoltC.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			rightLandoltC.RectTransform.localPosition = Vector2.zero;
			// SetFeatures takes contrast, color, orientation and size, as in the Presentation
			// call. Only the orientation differs between the four reference Cs, and it matches the
			// button's index.
			rightLandoltC.SetFeatures(1f, 1f, 0f, 1f);

			upLandoltC = Instantiate(landoltCTemplate, upStimulusButton.transform, false).GetComponent<LandoltCStim>();
			upLandoltC.RectTransform.sizeDelta = new Vector2(0f, 0f);
			upLandoltC.RectTransform.anchorMin = new Vector2(0.2f, 0.2f);
			upLandoltC.RectTransform.anchorMax = new Vector2(0.8f, 0.8f);
			upLandoltC.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			upLandoltC.RectTransform.localPosition = Vector2.zero;
			upLandoltC.SetFeatures(1f, 1f, 0.25f, 1f);

			leftLandoltC = Instantiate(landoltCTemplate, leftStimulusButton.transform, false).GetComponent<LandoltCStim>();
			leftLandoltC.RectTransform.sizeDelta = new Vector2(0f, 0f);
			leftLandoltC.RectTransform.anchorMin = new Vector2(0.2f, 0.2f);
			leftLandoltC.RectTransform.anchorMax = new Vector2(0.8f, 0.8f);
			leftLandoltC.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			leftLandoltC.RectTransform.localPosition = Vector2.zero;
			leftLandoltC.SetFeatures(1f, 1f, 0.5f, 1f);

			downLandoltC = Instantiate(landoltCTemplate, downStimulusButton.transform, false).GetComponent<LandoltCStim>();
			downLandoltC.RectTransform.sizeDelta = new Vector2(0f, 0f);
			downLandoltC.RectTransform.anchorMin = new Vector2(0.2f, 0.2f);
			downLandoltC.RectTransform.anchorMax = new Vector2(0.8f, 0.8f);
			downLandoltC.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			downLandoltC.RectTransform.localPosition = Vector2.zero;
			downLandoltC.SetFeatures(1f, 1f, 0.75f, 1f);

			if ( PlayerData.GlobalData.IsLocked )
			{
				quitButton.gameObject.SetActive(false);
			}

			// Each direction gets both of its buttons, its callback and two keys, so arrow keys
			// and WASD answer the same way as clicks.
			mod = gameObject.AddComponent<ButtonModifier>();
			mod.MakeButton(rightButton, rightStimulusButton, () => ResponseClicked(0), KeyCode.RightArrow, KeyCode.D);
			mod.MakeButton(upButton, upStimulusButton, () => ResponseClicked(1), KeyCode.UpArrow, KeyCode.W);
			mod.MakeButton(leftButton, leftStimulusButton, () => ResponseClicked(2), KeyCode.LeftArrow, KeyCode.A);
			mod.MakeButton(downButton, downStimulusButton, () => ResponseClicked(3), KeyCode.DownArrow, KeyCode.S);
		}

		void Update()
		{
			// A queued transition is applied before any timer check, so a response made since the
			// last frame ends the state at once rather than waiting for its deadline.
			if ( quitting || newTaskState != TaskState.MAX )
			{
				HandleTaskTransition();
				return;
			}

			// Every timed state advances to the next enum value once its deadline passes. Menu
			// idles. Loopback should never be current, because its transition always jumps
			// straight to Fixation or Menu.
			switch ( taskState )
			{
				case TaskState.Fixation:
				case TaskState.PostFixationBlank:
				case TaskState.Presentation:
				case TaskState.PostPresentationBlank:
				case TaskState.ResponseWindow:
				case TaskState.PostResponseBlank:
				case TaskState.Feedback:
				case TaskState.ITI:
				{
					if ( Time.time > stateTimer )
					{
						newTaskState = taskState + 1;
					}
				} break;

				case TaskState.Menu:break;

				case TaskState.Loopback:
				default:
				{
					Debug.LogError("Unexpected TaskState: " + taskState);
				} break;
			}

			// Applies a transition in the same frame its timer expired, which avoids a one-frame
			// lag on each state.
			if ( newTaskState != TaskState.MAX )
			{
				HandleTaskTransition();
			}
		}

		/// <summary>
		/// Enters newTaskState: it shows or hides that state's display and sets its deadline.
		/// States with zero duration chain on with goto, and they set newTaskState first so that
		/// the assignment at the end records the last state actually entered. For example, a
		/// PostPresentationBlank of 0 hides the stimulus and then opens the ResponseWindow in the
		/// same call.
		/// </summary>
		public void HandleTaskTransition()
		{
			// A quit overrides any pending state.
			if ( quitting )
			{
				newTaskState = TaskState.Menu;
			}

			switch ( newTaskState )
			{
				// Returns early because it clears newTaskState itself. A quit aborts the battery;
				// normal completion advances it.
				case TaskState.Menu:
				{
					taskState = newTaskState;
					newTaskState = TaskState.MAX;

					if ( quitting )
					{
						quitting = false;
						BatteryManager.AbortBattery();
					}
					else
					{
						BatteryManager.AdvanceBatteryStage();
					}
				} return;

				case TaskState.Fixation:
				{
					// The trial is prepared before its values are read. Those values are held in
					// fields so that Presentation, Feedback and the log all see the same trial.
					assessment.PrepareTrial();
					float duration = (float) landoltCTaskParameters.FixationDuration;
					stateTimer = Time.time + duration;

					ShowFixation(true);

					// Capture and log trial info
					fixationTime = Epoch.Time;
					targetOrientation = landoltCTaskParameters.GetResponse;
					stimulusSize = landoltCTaskParameters.StimulusSize;
					stimulusContrast = landoltCTaskParameters.StimulusContrast;
					stimulusColor = landoltCTaskParameters.StimulusColor;
					// For example, target 2 (left) with a delta of 0.1 gives 0.5 + 0.05 = 0.55.
					orientation = 0.25 * targetOrientation + 0.5 * landoltCTaskParameters.OrientationDelta;

					// With a zero fixation duration the fixation is shown and hidden in the same
					// call, then control falls through to PostFixationBlank.
					if ( duration == 0 )
					{
						newTaskState = TaskState.PostFixationBlank;
					}
					else
					{
						break;
					}
				} goto case TaskState.PostFixationBlank;

				case TaskState.PostFixationBlank:
				{
					ShowFixation(false);
					float duration = (float) landoltCTaskParameters.PostFixationBlankDuration;

					if ( duration == 0 )
					{
						newTaskState = TaskState.Presentation;
						goto case TaskState.Presentation;
					}

					stateTimer = Time.time + duration;
				} break;

				case TaskState.Presentation:
				{
					// Capture and log trial info
					presentationTime = Epoch.Time;

					float duration = (float) landoltCTaskParameters.PresentationDuration;
					stateTimer = Time.time + duration;

					// Converts the size in degrees into a fraction of the stimulus rect width. For
					// example, 2 degrees on a 512-pixel rect at 0.02 degrees per pixel gives 2 /
					// 10.24 ≈ 0.195.
					float calculatedStimulusSize = (float)(stimulusSize / (mainStimulus.RectTransform.rect.width * VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Custom)));
					Debug.Log("Calculated Size: " + calculatedStimulusSize);
					mainStimulus.SetFeatures((float)stimulusContrast, (float)stimulusColor, (float)orientation, calculatedStimulusSize);
					mainStimulus.gameObject.SetActive(true);
				} break;

				case TaskState.PostPresentationBlank:
				{
					mainStimulus.gameObject.SetActive(false);
					float duration = (float) landoltCTaskParameters.PostPresentationBlankDuration;

					if ( duration == 0 )
					{
						newTaskState = TaskState.ResponseWindow;
						goto case TaskState.ResponseWindow;
					}

					stateTimer = Time.time + duration;
				} break;

				// Has no zero-duration shortcut. It ends either at its deadline, leaving the
				// response at -1 and lastTrialCorrect false, or through ResponseClicked.
				case TaskState.ResponseWindow:
				{
					stateTimer = Time.time + (float) landoltCTaskParameters.ResponseWindowDuration;

					ShowResponses(true);
				} break;

				case TaskState.PostResponseBlank:
				{
					ShowResponses(false);
					float duration = (float) landoltCTaskParameters.PostResponseBlankDuration;

					if ( duration == 0 )
					{
						newTaskState = TaskState.Feedback;
						goto case TaskState.Feedback;
					}

					stateTimer = Time.time + duration;
				} break;

				// Logs before trialNum is incremented, so the first trial is logged as 0. The
				// algorithm then receives this trial's outcome before feedback is shown.
				case TaskState.Feedback:
				{
					// Log trial info

					trialLog.LogJsonObject(
						new LightJson.JsonObject
						{
							{"Trial", trialNum},
							{"Target", targetOrientation},
							{"Response", responsePosition},
							{"Correct", lastTrialCorrect},
							{"Size", stimulusSize},
							{"Contrast", stimulusContrast},
							{"Color", stimulusColor},
							{"Orientation", orientation},

							{"FixationTime", fixationTime},
							{"PresentationTime", presentationTime},
							{"ResponseTime", responseTime},
							{"FeedbackTime", Epoch.Time},

							{"Parameters", assessment.GetLoggedParameters()}
						}
					);
					trialNum++;
					algorithm.SubmitTrialResult(lastTrialCorrect);

					float duration = (float) landoltCTaskParameters.FeedbackDuration;
					stateTimer = Time.time + duration;

					ShowFeedback(true);
				} break;

				// Clears the response fields so the next trial starts unanswered and counts as
				// incorrect unless a response arrives. It also refreshes the parameter display,
				// which may change between trials.
				case TaskState.ITI:
				{
					ShowFeedback(false);
					float duration = (float) landoltCTaskParameters.InterTrialInterval;
					stateTimer = Time.time + duration;

					responsePosition = -1;
					responseTime = -1.0;
					lastTrialCorrect = false;

					if ( showParams )
					{
						parameterDisplay.text = assessment.GetControlledParameterDisplay();
					}
				} break;

				// BeginTask enters ITI, so IsDone is checked once before the first trial as well
				// as after each one.
				case TaskState.Loopback:
				{
					bool done = algorithm.IsDone();

					if ( done )
					{
						// Log results of the assessment to PLAssessment directory along with initial run context
						LogManager.LogPLAssessment(assessmentName, PLTaskType.LandoltCTask, taskStartTime, assessment.PopulateOutputs(scriptContext), scriptContext.Serialize());

						PlayerData.Save();
						newTaskState = TaskState.Menu;
						goto case TaskState.Menu;
					}
					else
					{
						newTaskState = TaskState.Fixation;
						goto case TaskState.Fixation;
					}
				}

				default:
				{
					Debug.LogError("Unexpected TaskState: " + newTaskState);
				} break;
			}

			// Commits the final state reached, including any chained through goto, and clears the
			// pending marker.
			taskState = newTaskState;
			newTaskState = TaskState.MAX;

		}

		/// <summary>
		/// Works on a clone of the assessment info. Parameters are initialized before
		/// PLTaskConfiguration is read. If the configuration is of the wrong type, a modal is shown
		/// and the battery advances without the task starting. The task itself starts on the next
		/// Update, through the queued ITI state.
		/// </summary>
		public void BeginTask(PLAssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
		{
			this.scriptContext = scriptContext;
			assessment = assessmentInfo.Clone();

			// Populate dervied parameters that may affect task configuration first
			assessment.InitializeParameters(scriptContext);

			landoltCTaskParameters = assessment.PLTaskConfiguration as ILandoltCTask;

			if ( landoltCTaskParameters == null )
			{
				ModalDialog.ShowSimpleModal(
					ModalDialog.Mode.Okay,
					"Unknown Failure",
					"LandoltCTask received inappropriate Task Parameters type.  Report to developer.",
					(ModalDialog.Response r) => BatteryManager.AdvanceBatteryStage()
				);
				return;
			}

			assessment.InitializeScripts(scriptContext);
			algorithm = landoltCTaskParameters.GetAlgorithm();
			algorithm.Initialize(0.5);

			assessment.InitializeAssessment();

			// Reset task tracking data
			trialNum = 0;
			hitCount = 0;
			taskStartTime = Epoch.Time;

			// Determine file name
			assessmentName = assessment.Name;

			if ( string.IsNullOrEmpty(assessmentName) )
			{
				assessmentName = "CustomLandoltCTask";
			}

			// The name is sanitized for use in a file name, and "CustomLandoltCTask" is passed as
			// the fallback.
			assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomLandoltCTask");

			// Create log file copying context, if any
			trialLog = LogManager.CreateNewAssessmentLogFile(assessmentName, PLTaskType.LandoltCTask, assessment, scriptContext.Serialize());

			// Transition to ITI task state
			newTaskState = TaskState.ITI;

			// Cache Visual/Auditory display settings
			showParams = assessment.PLTestingFeatures.GetDisplayParameters();
			fixationType = landoltCTaskParameters.FixationType;
			responseType = landoltCTaskParameters.ResponseType;
			visualFeedback = landoltCTaskParameters.VisualFeedbackType;
			auditoryFeedback = landoltCTaskParameters.AuditoryFeedbackType;
			alwaysShowResponseButtons = landoltCTaskParameters.AlwaysShowResponseButtons;

			// Set-up parameters that won't change per-trial
			parameterDisplay.gameObject.SetActive(showParams);
			if ( showParams )
			{
				parameterDisplay.text = assessment.GetControlledParameterDisplay();
			}

			fixationCross.SetActive(false);
			fixationBullseye.SetActive(false);
			fixationPoint.SetActive(false);
			fixationTarget.SetActive(false);

			rightButton.interactable = false;
			upButton.interactable = false;
			leftButton.interactable = false;
			downButton.interactable = false;
			rightStimulusButton.interactable = false;
			upStimulusButton.interactable = false;
			leftStimulusButton.interactable = false;
			downStimulusButton.interactable = false;
			// Buttons are visible before the response window only when alwaysShowResponseButtons
			// is set and the response type uses that set. Line and Text use the plain buttons;
			// Gabor uses the stimulus buttons. All of them stay non-interactable until
			// ResponseWindow.
			bool showButton = alwaysShowResponseButtons
				&& (responseType == ResponseType.Line || responseType == ResponseType.Text);
			bool showStimulusButton = alwaysShowResponseButtons
				&& responseType == ResponseType.Gabor;
			rightButton.gameObject.SetActive(showButton);
			upButton.gameObject.SetActive(showButton);
			leftButton.gameObject.SetActive(showButton);
			downButton.gameObject.SetActive(showButton);
			rightStimulusButton.gameObject.SetActive(showStimulusButton);
			upStimulusButton.gameObject.SetActive(showStimulusButton);
			leftStimulusButton.gameObject.SetActive(showStimulusButton);
			downStimulusButton.gameObject.SetActive(showStimulusButton);

			// Arrows label the plain buttons for Line responses, and text labels them for Text
			// responses.
			rightButtonArrow.SetActive(responseType == ResponseType.Line);
			upButtonArrow.SetActive(responseType == ResponseType.Line);
			leftButtonArrow.SetActive(responseType == ResponseType.Line);
			downButtonArrow.SetActive(responseType == ResponseType.Line);

			rightButtonText.gameObject.SetActive(responseType == ResponseType.Text);
			upButtonText.gameObject.SetActive(responseType == ResponseType.Text);
			leftButtonText.gameObject.SetActive(responseType == ResponseType.Text);
			downButtonText.gameObject.SetActive(responseType == ResponseType.Text);

			// These locals shadow the per-trial fields of the same name. The reference Cs are
			// coloured once per run from the task's starting contrast and color.
			float stimulusContrast = (float)landoltCTaskParameters.StimulusContrast;
			float stimulusColor = (float)landoltCTaskParameters.StimulusColor;

			rightLandoltC.UpdateColor(stimulusContrast, stimulusColor);
			upLandoltC.UpdateColor(stimulusContrast, stimulusColor);
			leftLandoltC.UpdateColor(stimulusContrast, stimulusColor);
			downLandoltC.UpdateColor(stimulusContrast, stimulusColor);
		}

		/// <summary>
		/// A quit only takes effect if the dialog returns Okay.
		/// </summary>
		void QuitButtonPressed()
		{
			ModalDialog.ShowSimpleModal(
				ModalDialog.Mode.OkayCancel,
				"Confirm Quit",
				"Are you sure you want to quit the current battery?",
				(ModalDialog.Response response) =>
				{
					switch ( response )
					{
						case ModalDialog.Response.Okay: ConfirmQuit(); break;
						case ModalDialog.Response.Cancel: break; // Do nothing
						default: Debug.LogError("Unexpected ModalDialog.Response: " + response); break;
					}
				}
			);
		}

		/// <summary>
		/// Stops any feedback audio and leaves the actual abort to the next Update.
		/// </summary>
		void ConfirmQuit()
		{
			clipPlayer.Stop();
			quitting = true;
		}

		/// <summary>
		/// Records the answer and counts it as correct only when the index equals
		/// targetOrientation. It then queues the next state, which from ResponseWindow is
		/// PostResponseBlank.
		/// </summary>
		public void ResponseClicked(int position)
		{
			clipPlayer.Stop();
			mod.DisableAllButtons();
			responsePosition = position;
			responseTime = Epoch.Time;
			lastTrialCorrect = position == targetOrientation;
			newTaskState = taskState + 1;
		}

		/// <summary>
		/// Toggles only the image for the configured fixation type. None shows nothing.
		/// </summary>
		void ShowFixation(bool show)
		{
			switch ( fixationType )
			{
				case FixationType.Cross: fixationCross.SetActive(show); break;
				case FixationType.Bullseye: fixationBullseye.SetActive(show); break;
				case FixationType.Point: fixationPoint.SetActive(show); break;
				case FixationType.Target: fixationTarget.SetActive(show); break;
				case FixationType.None: break;
				default: Debug.LogError("Unexpected FixationType: " + fixationType); break;
			}
		}

		/// <summary>
		/// Interactivity is toggled on all eight buttons. Visibility changes only for the set that
		/// matches the response type, and alwaysShowResponseButtons keeps that set visible outside
		/// the window.
		/// </summary>
		void ShowResponses(bool show)
		{
			rightButton.interactable = show;
			upButton.interactable = show;
			leftButton.interactable = show;
			downButton.interactable = show;
			rightStimulusButton.interactable = show;
			upStimulusButton.interactable = show;
			leftStimulusButton.interactable = show;
			downStimulusButton.interactable = show;

			switch ( responseType )
			{
				case ResponseType.Gabor:
				{
					rightStimulusButton.gameObject.SetActive(alwaysShowResponseButtons | show);
					upStimulusButton.gameObject.SetActive(alwaysShowResponseButtons | show);
					leftStimulusButton.gameObject.SetActive(alwaysShowResponseButtons | show);
					downStimulusButton.gameObject.SetActive(alwaysShowResponseButtons | show);
				} break;
				case ResponseType.Line:
				case ResponseType.Text:
				{
					rightButton.gameObject.SetActive(alwaysShowResponseButtons | show);
					upButton.gameObject.SetActive(alwaysShowResponseButtons | show);
					leftButton.gameObject.SetActive(alwaysShowResponseButtons | show);
					downButton.gameObject.SetActive(alwaysShowResponseButtons | show);
				} break;
				default: Debug.LogError("Unexpected ResponseType: " + responseType); break;
			}
		}

		/// <summary>
		/// Visual feedback is toggled both ways, but audio is played only when showing.
		/// </summary>
		void ShowFeedback(bool show)
		{
			switch ( visualFeedback )
			{
				case VisualFeedbackType.Stimulus:
				{
					if ( show )
					{
						// Redraws the trial's C at full contrast and size 1 with the trial's color
						// and orientation, so the participant sees the target again.
						feedbackStimulus.SetFeatures(1f, (float)stimulusColor, (float)orientation, 1f);
					}

					feedbackStimulus.gameObject.SetActive(show);
				} break;

				case VisualFeedbackType.Color:
				{
					if ( show )
					{
						solidCircle.color = lastTrialCorrect ? Color.green : Color.red;
					}

					solidCircle.gameObject.SetActive(show);
				} break;

				case VisualFeedbackType.Emoticon:
				{
					if ( !show )
					{
						happyEmoticon.gameObject.SetActive(false);
						sadEmoticon.gameObject.SetActive(false);
					}
					else if ( lastTrialCorrect )
					{
						happyEmoticon.gameObject.SetActive(show);
					}
					else
					{
						sadEmoticon.gameObject.SetActive(show);
					}
				} break;

				case VisualFeedbackType.None: break;
				default: Debug.LogError("Unexpected FeedbackType: " + visualFeedback); break;
			}

			if ( show == false )
			{
				return;
			}

			switch ( auditoryFeedback )
			{
				case AuditoryFeedbackType.Counting:
				{
					if ( lastTrialCorrect )
					{
						// Uses hitCount before it is incremented, passed through PingPong(21), to
						// build the success sound. An incorrect trial plays the two-tone failure
						// sound instead.
						clipPlayer.PlayStream(new HarmonicComplex(hitCount++.PingPong(21)).stream);
					}
					else
					{
						clipPlayer.PlayStream(TwoTone.TwoToneFailure().stream);
					}
				} break;

				case AuditoryFeedbackType.TwoTone:
				{
					if ( lastTrialCorrect )
					{
						clipPlayer.PlayStream(TwoTone.TwoToneSuccess().stream);
					}
					else
					{
						clipPlayer.PlayStream(TwoTone.TwoToneFailure().stream);
					}
				} break;

				case AuditoryFeedbackType.None: break;
				default: Debug.LogError("Unexpected AuditoryFeedbackType: " + auditoryFeedback); break;
			}
		}

		/// <summary>
		/// Each stimulus is sized to the largest power of two that fits the smaller side of its
		/// container. For example, 700 by 500 gives 500, and log2 of that floors to 8, so the side
		/// is 256. Presentation and ShowFeedback rely on both objects created here.
		/// </summary>
		public override void FocusAcquired()
		{
			base.FocusAcquired();

			mainStimulus = Instantiate(landoltCTemplate, stimulusContainer, false).GetComponent<LandoltCStim>();
			float size = Math.Min(stimulusContainer.rect.width, stimulusContainer.rect.height);
			float size2 = (float)Math.Pow(2f, Math.Floor(Math.Log(size, 2f)));
			mainStimulus.RectTransform.sizeDelta = new Vector2(size2, size2);
			mainStimulus.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			mainStimulus.RectTransform.localPosition = Vector2.zero;
			mainStimulus.gameObject.SetActive(false);

			size = Math.Min(feedbackStimulusContainer.rect.width, feedbackStimulusContainer.rect.height);
			size2 = (float)Math.Pow(2f, Math.Floor(Math.Log(size, 2f)));
			feedbackStimulus = Instantiate(landoltCTemplate, feedbackStimulusContainer, false).GetComponent<LandoltCStim>();
			feedbackStimulus.RectTransform.sizeDelta = new Vector2(size2, size2);
			feedbackStimulus.RectTransform.pivot = new Vector2(0.5f, 0.5f);
			feedbackStimulus.RectTransform.localPosition = Vector2.zero;
			feedbackStimulus.gameObject.SetActive(false);

			happyEmoticon.gameObject.SetActive(false);
			sadEmoticon.gameObject.SetActive(false);
			solidCircle.gameObject.SetActive(false);

			fixationCross.SetActive(false);
			fixationBullseye.SetActive(false);
			fixationPoint.SetActive(false);
			fixationTarget.SetActive(false);
		}

		/// <summary>
		/// Stops audio, cleans up and drops the per-run assessment state, and destroys the stimuli
		/// that FocusAcquired created. It then hides every feedback and fixation image before
		/// handing off to the base class.
		/// </summary>
		public override void FocusLost()
		{
			clipPlayer.Clear();

			// Reset all parameters
			assessment.Cleanup();

			trialLog = null;
			assessment = null;
			algorithm = null;
			landoltCTaskParameters = null;

			Destroy(mainStimulus.gameObject);
			mainStimulus = null;
			Destroy(feedbackStimulus.gameObject);
			feedbackStimulus = null;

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
