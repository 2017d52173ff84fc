/*
 * Runs an N-back task as a Unity panel: a per-frame state machine in Update moves between a
 * countdown or tutorial screen, stimulus presentation, a neutral gap and a feedback-clearing
 * pause, using Time.time deadlines stored in updateTime. BeginNBackTask has to run first; it loads
 * the configuration text, obtains the algorithm from the subclass, builds the trial list and then
 * enters the countdown. Taps arrive through the task button's onClick into SetClicked. The clicked
 * flag is cleared only when a stimulus appears, so each trial is scored once, either by the tap or
 * by the timeout in Update. Outcomes go to the algorithm, which decides at each ClearFeedback step
 * whether the block ended and whether the N-level moved up or down. Subclasses supply the stimuli,
 * algorithm, tutorial slides, logging and screen texts through the abstract members.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using RALNOFEN.Scripting;
using RALNOFEN.UI.Panels;
using RALNOFEN.Parameters;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using Stimuli;

namespace Jalvemex
{
	/// <summary>
	/// Shared N-back panel logic; it registers itself as an N-level listener on the algorithm so
	/// the on-screen level label follows level changes.
	/// </summary>
	public abstract class JalveMexBase : ModePanel, INLevelUpdateListener
	{
		#region Parameter Configuration
		/// <summary>
		/// Each attribute pairs a key with a display label and a default text, and the
		/// DisplayInputField attribute on the matching property uses the same key. Some texts carry
		/// brace placeholders; {L} and {N} in NBackFinishedButtonText are replaced in
		/// SetCurrentTaskState when a level change is shown.
		/// </summary>
		[PropertyChoiceTitle("N-Back Options", "NBackOptions")]
		[StringFieldDisplay ("NBackTutorialImagePanelPictureText1", "N-Back Tutorial Image Panel Picture Text 1", "Picture 1")]
		[StringFieldDisplay ("NBackTutorialImagePanelPictureText2", "N-Back Tutorial Image Panel Picture Text 2", "Picture 2")]
		[StringFieldDisplay ("NBackTutorialImagePanelPictureText3", "N-Back Tutorial Image Panel Picture Text 3", "Picture 3")]
		[StringFieldDisplay ("NBackTutorialImagePanelPictureText4", "N-Back Tutorial Image Panel Picture Text 4", "Picture 4")]
		[StringFieldDisplay ("NBackTutorialImagePanelPictureText5", "N-Back Tutorial Image Panel Picture Text 5", "Picture 5")]
		[StringFieldDisplay ("NBackTutorialImagePanelAudioText1", "N-Back Tutorial Image Panel Picture Text 1", "Audio 1")]
		[StringFieldDisplay ("NBackTutorialImagePanelAudioText2", "N-Back Tutorial Image Panel Picture Text 2", "Audio 2")]
		[StringFieldDisplay ("NBackTutorialImagePanelAudioText3", "N-Back Tutorial Image Panel Picture Text 3", "Audio 3")]
		[StringFieldDisplay ("NBackTutorialImagePanelAudioText4", "N-Back Tutorial Image Panel Picture Text 4", "Audio 4")]
		[StringFieldDisplay ("NBackTutorialImagePanelAudioText5", "N-Back Tutorial Image Panel Picture Text 5", "Audio 5")]
		[StringFieldDisplay ("NBackTutorialImagePanelClickHereText", "N-Back Tutorial Image Panel Click Here Text", "Tap on this picture. It's a match!")]
		[StringFieldDisplay ("NBackTutorialImagePanelAudioClickHereText", "N-Back Tutorial Image Panel Click Here Text", "Tap on this blue square if it's a match.")]
		[MultiLineStringFieldDisplay ("NBackTutorialInfographicInstructionsText", "N-Back Tutorial Infographic Instructions Text", "This screen will appear before each trial. The top right indicator will be present during image presentations in case you forget.")]
		[MultiLineStringFieldDisplay ("NBackTutorialInfographicNLevelTooltipTopText", "N-Back Tutorial Infographic N Level Tooltip Top Text", "This indicator will be present at all times")]
		[MultiLineStringFieldDisplay ("NBackTutorialInfographicStatusText", "N-Back Tutorial Infographic Status Text", "Press to begin\nSession Starts in 8s\nCurrent N - level: 1\n")]
		[MultiLineStringFieldDisplay ("NBackTutorialInfographicNLevelTooltipLeftText", "N-Back Tutorial Infographic N Level Tooltip Left Text", "Tells you the N for the current level")]
		[MultiLineStringFieldDisplay ("NBackTutorialInfographicCurrentNBackText", "N-Back Tutorial Infographic Current NBack Text", "nBack Level: 1")]
		[StringFieldDisplay ("NBackExitButtonText", "N-Back Exit Button Text", "Quit")]
		[StringFieldDisplay ("NBackPauseButtonText", "N-Back Pause Button Text", "Pause")]
		[StringFieldDisplay ("NBackNextSlideButtonText", "N-Back Next Slide Button Text", "Next")]
		[MultiLineStringFieldDisplay ("NBackFinishedButtonText", "N-Back Finished Button Text", "Level {L}\nN-Level = {N}")]
		[StringFieldDisplay ("NBackFinishedButtonTextUp", "N-Back Finished Button Text Up", "Up")]
		[StringFieldDisplay ("NBackFinishedButtonTextDown", "N-Back Finished Button Text Down", "Down")]
		[MultiLineStringFieldDisplay ("NBackVisualTutorialText", "N-Back Visual Tutorial Text", "Try <b>{0}-back</b>. Tap on the picture each time the current picture is exactly the same as the one <b>represented {1} before it</b>. Otherwise, you don't have to respond.")]
		[MultiLineStringFieldDisplay ("NBackAudioTutorialTextv2", "N-Back Audio Tutorial Text", "Try <b>{0}-back</b>. Tap on the blue square each time the current sound is exactly the same as the one <b>represented {1} before it</b>. Otherwise, you don't have to respond.")]
		[StringFieldDisplay ("NBackLevelOneNameText", "N-Back Level One Name Text", "Level 1 - Slide 1")]
		[StringFieldDisplay ("NBackLevelOneTitleText", "N-Back Level One Title Text", "N-BACK")]
		[StringFieldDisplay ("NBackAudioLevelOneInfoText1", "N-Back Audio Level One Info Text 1", " In this task, you will hear a series of different tones.")]
		[StringFieldDisplay ("NBackAudioLetterLevelOneInfoText1", "N-Back Audio Letter Level One Info Text 1", " In this task, you will hear a series of different letters.")]
		[MultiLineStringFieldDisplay ("NBackAudioLevelOneInfoText2v2", "N-Back Audio Level One Info Text 2", "Your goal is to tap the blue square when the current audio cue matches the one previously played.\nBe sure to respond as quickly and accurately as possible!\n")]
		[StringFieldDisplay ("NBackVisualLevelOneInfoText1", "N-Back Visual Level One Info Text 1", "You will see a series of pictures appearing one after another.")]
		[MultiLineStringFieldDisplay ("NBackVisualLevelOneInfoText2", "N-Back Visual Level One Info Text 2", "Your goal is to tap on the pictures only when they match the previously presented pictures.\nSince the presentation rate is fast, make sure you respond before the next picture appears.")]
		[StringFieldDisplay ("NBackLevelOneSlideTwoText", "N-Back Level One Slide Two Text", "Level 1 - Slide 2")]
		[StringFieldDisplay ("NBackLevelOneSlideThreeNameText", "N-Back Level One Slide Three Name Text", "Level 1 - Slide 3")]
		[StringFieldDisplay ("NBackLevelOneSlideThreeTitleText", "N-Back Level One Slide Three Title Text", "1-BACK")]
		[StringFieldDisplay ("NBackLevelOneSlideThreeInfoText1", "N-Back Level One Slide Three Info Text 1", "immediately")]
		[StringFieldDisplay ("NBackLevelTwoNameText", "N-Back Level Two Name Text", "Level 2 - Slide 1")]
		[StringFieldDisplay ("NBackLevelTwoTitleText", "N-Back Level Two Title Text", "2-BACK")]
		[StringFieldDisplay ("NBackLevelTwoInfoText1", "N-Back Level Two Info Text 1", "two positions")]
		[StringFieldDisplay ("NBackLevelThreeNameText", "N-Back Level Three Name Text", "Level 3 - Slide 1")]
		[StringFieldDisplay ("NBackLevelThreeTitleText", "N-Back Level Three Title Text", "3-BACK")]
		[StringFieldDisplay ("NBackLevelThreeInfoText1", "N-Back Level Three Info Text 1", "three positions")]
		[StringFieldDisplay ("NBackLevelThreeInfoText2", "N-Back Level Three Info Text 2", "The same logic applies in later levels, when N is 4, 5, 6 or more")]
		[MultiLineStringFieldDisplay ("NBackFinishedText", "N-Back Finished Text", "Press to Continue\nBreak ends in {R}s\nCurrent N-level: {A}\n")]
		[MultiLineStringFieldDisplay ("NBackFinishedFirstRunText", "N-Back Finished First Run Text", "Press to Begin\nBlock starts in {R}s\nCurrent N-level: {A}\n")]
		[MultiLineStringFieldDisplay ("NBackFinishedTutorialText", "N-Back Finished Tutorial Text", "Press to Start Practice\nPractice Starts in {R}s\nCurrent N-level: {A}\n")]
		[MultiLineStringFieldDisplay ("NBackFinishedDefaultText", "N-Back Finished Default Text", "Press to Begin\nBlock Starts in {R}s\nCurrent N-level: {A}\n")]
		[MultiLineStringFieldDisplay ("NBackFinishedSessionText", "N-Back Finished Session Text", "Congratulations,\nYou've completed the N-Back Task.\nHighest N-level: {A}")]
		[MultiLineStringFieldDisplay ("NBackFinishedSessionTextNoScore", "N-Back Finished Session Text No Score", "Congratulations,\nYou've completed the N-Back Task.\n")]
		public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
		{
			// Stage name reported for this configuration group; it is fixed rather than
			// configurable.
			public string BatteryStageName {
				get {
					return "N-Back";
				}
			}

            #region N-Back Tutorial Image Panel
			//*****Tutorial Image Panel*****
			[DisplayInputField ("NBackTutorialImagePanelPictureText1")]
			public string NBackTutorialImagePanelPictureText1 { get; set; }
			[DisplayInputField ("NBackTutorialImagePanelPictureText2")]
			public string NBackTutorialImagePanelPictureText2 { get; set; }
			[DisplayInputField ("NBackTutorialImagePanelPictureText3")]
			public string NBackTutorialImagePanelPictureText3 { get; set; }
			[DisplayInputField ("NBackTutorialImagePanelPictureText4")]
			public string NBackTutorialImagePanelPictureText4 { get; set; }
			[DisplayInputField ("NBackTutorialImagePanelPictureText5")]
			public string NBackTutorialImagePanelPictureText5 { get; set; }

			[DisplayInputField ("NBackTutorialImagePanelAudioText1")]
			public string NBackTutorialImagePanelAudioText1 { get; set; }
			[DisplayInputField ("NBackTutorialImagePanelAudioText2")]
			public string NBackTutorialImagePanelAudioText2 { get; set; }
			[DisplayInputField ("NBackTutorialImagePanelAudioText3")]
			public string NBackTutorialImagePanelAudioText3 { get; set; }
			[DisplayInputField ("NBackTutorialImagePanelAudioText4")]
			public string NBackTutorialImagePanelAudioText4 { get; set; }
			[DisplayInputField ("NBackTutorialImagePanelAudioText5")]
			public string NBackTutorialImagePanelAudioText5 { get; set; }

			[DisplayInputField ("NBackTutorialImagePanelClickHereText")]
			public string NBackTutorialImagePanelClickHereText { get; set; }
			[DisplayInputField ("NBackTutorialImagePanelAudioClickHereText")]
			public string NBackTutorialImagePanelAudioClickHereText { get; set; }
			//***** End Tutorial Image Panel *****
            #endregion

            #region N-Back Tutorial Infographic
            //*****Tutorial Infographic*****
			[DisplayInputField ("NBackTutorialInfographicInstructionsText")]
			public string NBackTutorialInfographicInstructionsText { get; set; }
			[DisplayInputField ("NBackTutorialInfographicNLevelTooltipTopText")]
			public string NBackTutorialInfographicNLevelTooltipTopText { get; set; }
			[DisplayInputField ("NBackTutorialInfographicStatusText")]
			public string NBackTutorialInfographicStatusText { get; set; }
			[DisplayInputField ("NBackTutorialInfographicNLevelTooltipLeftText")]
			public string NBackTutorialInfographicNLevelTooltipLeftText { get; set; }
			[DisplayInputField ("NBackTutorialInfographicCurrentNBackText")]
			public string NBackTutorialInfographicCurrentNBackText { get; set; }
			//***** End Tutorial Infographic *****
			#endregion

			//*****Buttons Texts*****
			[DisplayInputField ("NBackExitButtonText")]
			public string NBackExitButtonText { get; set; }
			[DisplayInputField ("NBackPauseButtonText")]
			public string NBackPauseButtonText { get; set; }
			[DisplayInputField ("NBackNextSlideButtonText")]
			public string NBackNextSlideButtonText { get; set; }
			[DisplayInputField ("NBackFinishedButtonText")]
			public string NBackFinishedButtonText { get; set; }
			[DisplayInputField ("NBackFinishedButtonTextUp")]
			public string NBackFinishedButtonTextUp { get; set; }
			[DisplayInputField ("NBackFinishedButtonTextDown")]
			public string NBackFinishedButtonTextDown { get; set; }
			//*****End Buttons Texts*****

			#region N-Back Infographic
			//*****N-Back Infographic*****
			[DisplayInputField ("NBackVisualTutorialText")]
			public string NBackVisualTutorialText { get; set; }
			// The key keeps its v2 suffix while the property name does not, so the text is stored
			// and looked up under the suffixed key.
			[DisplayInputField ("NBackAudioTutorialTextv2")]
			public string NBackAudioTutorialText { get; set; }

            #region N-Back Level One Tutorial
			//***** N-Back Level One Tutorial*****
			[DisplayInputField ("NBackLevelOneNameText")]
			public string NBackLevelOneNameText { get; set; }
			[DisplayInputField ("NBackLevelOneTitleText")]
			public string NBackLevelOneTitleText { get; set; }
			[DisplayInputField ("NBackAudioLevelOneInfoText1")]
			public string NBackAudioLevelOneInfoText1 { get; set; }
			[DisplayInputField ("NBackAudioLetterLevelOneInfoText1")]
			public string NBackAudioLetterLevelOneInfoText1 { get; set; }
			// As above, the key carries the v2 suffix that the property name drops.
			[DisplayInputField ("NBackAudioLevelOneInfoText2v2")]
			public string NBackAudioLevelOneInfoText2 { get; set; }
			[DisplayInputField ("NBackVisualLevelOneInfoText1")]
			public string NBackVisualLevelOneInfoText1 { get; set; }
			[DisplayInputField ("NBackVisualLevelOneInfoText2")]
			public string NBackVisualLevelOneInfoText2 { get; set; }

			[DisplayInputField ("NBackLevelOneSlideTwoText")]
			public string NBackLevelOneSlideTwoText { get; set; }
			[DisplayInputField ("NBackLevelOneSlideThreeNameText")]
			public string NBackLevelOneSlideThreeNameText { get; set; }
			[DisplayInputField ("NBackLevelOneSlideThreeTitleText")]
			public string NBackLevelOneSlideThreeTitleText { get; set; }
			[DisplayInputField ("NBackLevelOneSlideThreeInfoText1")]
			public string NBackLevelOneSlideThreeInfoText1 { get; set; }
			//***** End N-Back Level One Tutorial *****
			#endregion
			#region N-Back Level Two Tutorial
			//***** N-Back Level Two Tutorial*****
			[DisplayInputField ("NBackLevelTwoNameText")]
			public string NBackLevelTwoNameText { get; set; }
			[DisplayInputField ("NBackLevelTwoTitleText")]
			public string NBackLevelTwoTitleText { get; set; }
			[DisplayInputField ("NBackLevelTwoInfoText1")]
			public string NBackLevelTwoInfoText1 { get; set; }
			//***** End N-Back Level Two Tutorial *****
			#endregion
			#region N-Back Level Three Tutorial
			//***** NBackLevel Three Tutorial*****
			[DisplayInputField ("NBackLevelThreeNameText")]
			public string NBackLevelThreeNameText { get; set; }
			[DisplayInputField ("NBackLevelThreeTitleText")]
			public string NBackLevelThreeTitleText { get; set; }
			[DisplayInputField ("NBackLevelThreeInfoText1")]
			public string NBackLevelThreeInfoText1 { get; set; }

			[DisplayInputField ("NBackLevelThreeInfoText2")]
			public string NBackLevelThreeInfoText2 { get; set; }
			//***** End NBackLevel Three Tutorial *****
			#endregion
			//***** End N-Back Infographic *****
			#endregion

			#region N-Back Finished Text
			//********NBack Finished Infographic*****
			[DisplayInputField ("NBackFinishedText")]
			public string NBackFinishedText { get; set; }
			[DisplayInputField ("NBackFinishedFirstRunText")]
			public string NBackFinishedFirstRunText { get; set; }
			[DisplayInputField ("NBackFinishedTutorialText")]
			public string NBackFinishedTutorialText { get; set; }
			[DisplayInputField ("NBackFinishedDefaultText")]
			public string NBackFinishedDefaultText { get; set; }
			[DisplayInputField ("NBackFinishedSessionText")]
			public string NBackFinishedSessionText { get; set; }
			[DisplayInputField ("NBackFinishedSessionTextNoScore")]
			public string NBackFinishedSessionTextNoScore { get; set; }
			//********End NBack Finished Infographic*****
			#endregion
		}
		#endregion	

		#region Inspector Attributes
		[Header ("UI References")]
		[SerializeField] private Button exitButton; // Button to exit game
		[SerializeField] private Button pauseButton; // Button to pause the game
		[SerializeField] private Button continueButton; // Button to resume the game
		/// <summary>
		/// Visible only in the Tutorial state; pressing it leaves the current slide through
		/// NextButtonPressed.
		/// </summary>
		[SerializeField] private Button nextSlideButton;
		[SerializeField] private Text exitButtonText; // Text for the exit button
		[SerializeField] private Text finishedText; // Text for the finished text, showing leveling info
		[Header ("Engine Values")]
		[SerializeField] private JalveMexButton jalveMexButton; // The component of the N-Back task that contains all the rendering and basic checking
		/// <summary>
		/// Shows the current N-level; written by the INLevelUpdateListener callback and hidden
		/// while tutorial slides are up.
		/// </summary>
		[SerializeField] private Text nBackLevelText;
		[Header ("Feedback")]
		[SerializeField] private AudioSource lameAudioSource; // Created audio source component
		[SerializeField] private AudioClip successSound; // Sound that plays on correct response
		[SerializeField] private AudioClip failureSound; // Sound that plays on incorrect response
		[Header ("General Tutorial Slide Prefabs")]
		[SerializeField] protected GameObject tutorialSlide; // Prefab of the tutorial slide
		[SerializeField] protected GameObject tutorialSlideImagePanelComponent; // Prefab of the tutorial slide image panel component
		#endregion
		
		#region Non-Inspector Attributes
		/// <summary>
		/// Number of picture slots in a tutorial image panel; PrepareTextAndImagePanelSlide builds
		/// a caption array of this length.
		/// </summary>
		public const int maxTutorialImagePanelCount = 5;

		protected static AlgorithmType algorithmType;
		protected AlgorithmBase algorithm;
		
		// Should be instantiated from the physical runall / parameterization
		public NBackStageInfo baseStageInfo;
		/// <summary>
		/// Passed on to the algorithm in BeginNBackTask together with baseStageInfo.
		/// </summary>
		public GlobalRuntimeContext scriptContext;

		[Header ("Cheating")]
		[SerializeField] private List<StimulusData> trialList = new List<StimulusData> ();
		/// <summary>
		/// Zero-based position of the current stimulus within the block; -1 means no stimulus yet,
		/// and entering StimulusShown increments it before use, so the first stimulus is index 0.
		/// </summary>
		[SerializeField] protected int trialIndex = -1;
		/// <summary>
		/// Counts stimuli shown; unlike trialIndex it is not reset when a block ends with a level
		/// change, only on the paths that return to the continue screen and in BeginNBackTask.
		/// </summary>
		protected int trialNumber = -1;
		/// <summary>
		/// Epoch timestamps of the last stimulus reveal, the last switch to the neutral display and
		/// the last tap; -1 means not recorded, and responseTime is reset to -1 at each stimulus so
		/// an unanswered trial keeps -1.
		/// </summary>
		protected double revealTime = -1;
		protected double timeOutTime = -1;
		protected double responseTime = -1;

		// Values read from the stim ruleset
		private List<nBackStimulus> stimuli;

		// Maintained between exit and game resumption
		protected bool firstRun = true;

		/// <summary>
		/// Starts at MAX, which no code here ever requests, so the first SetCurrentTaskState call
		/// from BeginNBackTask is not swallowed by the same-state check, and Update idles until
		/// then.
		/// </summary>
		private TaskState currentState = TaskState.MAX;

		/// <summary>
		/// One controller per N-level, indexed by level minus one; HasTutorials and
		/// SetCurrentTaskState look entries up this way.
		/// </summary>
		private TutorialSlideController[] tutorialList;
		/// <summary>
		/// True once the current level's slide has been activated, so re-entering Tutorial does not
		/// activate it again until NextButtonPressed or the countdown clears it.
		/// </summary>
		private bool tutorialOnScreen;

		// State Timers (Time to change from one state to the next)
		private bool clicked = false;
		/// <summary>
		/// Time.time deadline for the current state, checked by Update each frame; it is scaled
		/// time, which is why BeginNBackTask sets Time.timeScale to 1.
		/// </summary>
		private float updateTime;
		
		// Performance Tracking
		protected int sessionTargets;
		protected int sessionCorrect;
		/// <summary>
		/// Blocks completed in the current run; incremented when a block ends with an N-level
		/// change and reset to 0 whenever the task returns to the continue screen from
		/// ClearFeedback.
		/// </summary>
		protected int blockNumber;
		/// <summary>
		/// Set by the Register methods; SetClicked reads it for shading, Update for logging and
		/// scoring.
		/// </summary>
		private bool trialCorrect; // Did the player respond correctly last trial

		// Constants for the presentation timing
		private const float STANDARD_LEVEL_CHANGE_DISPLAY_DURATION = 3.0f;
		private const float STANDARD_STIM_DISPLAY_DURATION = 2.5f;
		private const float STANDARD_INTER_STIM_INTERVAL = 0.3f;
		private const float STANDARD_CLEAR_FEEDBACK_INTERVAL = 0.2f;
		private const float SLOW_STIM_DISPLAY_DURATION = 3.75f;
		private const float SLOW_INTER_STIM_INTERVAL = 0.45f;

		/// <summary>
		/// Static, so it is shared by every instance; BeginNBackTask copies it from the stage info
		/// before any timing property is read.
		/// </summary>
		public static bool enableSlowMode = false;
        private const float SLOW_CLEAR_FEEDBACK_INTERVAL = 0.3f;

		/// <summary>
		/// Each timing property picks the slow or standard constant at the moment a state is
		/// entered, so changing the flag affects the next deadline, not one already set.
		/// </summary>
		private static float StimDisplayDuration {
			get {
				return enableSlowMode ? SLOW_STIM_DISPLAY_DURATION : STANDARD_STIM_DISPLAY_DURATION;
			}
		}
		private static float InterStimInterval {
			get {
				return enableSlowMode ? SLOW_INTER_STIM_INTERVAL : STANDARD_INTER_STIM_INTERVAL;
			}
		}

		private static float ClearFeedbackInterval {
			get {
				return enableSlowMode ? SLOW_CLEAR_FEEDBACK_INTERVAL : STANDARD_CLEAR_FEEDBACK_INTERVAL;
			} 
		}
		/// <summary>
		/// Countdown length in seconds on the continue screen before the next block starts by
		/// itself.
		/// </summary>
		private const int SHORT_BREAK_LENGTH = 15;

		/// <summary>
		/// Scene name each subclass supplies; it is not read in this class.
		/// </summary>
		protected abstract string ReturnScene { get; }

		#endregion

		#region Properties
		/// <summary>
		/// Assigned by ApplyNBackConfiguration; every text lookup below goes through this field, so
		/// it has to be loaded before SetCurrentTaskState or SetExitButtonState runs.
		/// </summary>
		public ConfigurationOptions configuration;
		public ConfigurationOptions Configuration {
			get {
				return configuration;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Entry point for a run. The order matters: the slow-mode flag and configuration come
		/// first, the algorithm must exist before the trial list is extended, and the tutorial list
		/// has to be loaded before the first SetCurrentTaskState call, which indexes it.
		/// </summary>
		public void BeginNBackTask(NBackStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
		{	
			this.baseStageInfo = baseStageInfo;
			this.scriptContext = scriptContext;
			enableSlowMode = baseStageInfo.EnableSlowMode;
            ApplyNBackConfiguration();

			// Update's deadlines use scaled Time.time, so a zero time scale left from elsewhere
			// would freeze every state.
			Time.timeScale = 1f;
			algorithm = GetAlgorithm();
			algorithm.baseStageInfo = this.baseStageInfo;
			algorithm.scriptContext = this.scriptContext;
			// The algorithm calls back into LogSummaryLineNBack for block summaries and reports
			// N-level changes through this panel's listener interface.
			algorithm.blockLoggingCallbackNBack = LogSummaryLineNBack;
			algorithm.AddNLevelListener(this);

			trialIndex = -1;
			trialNumber = -1;
			blockNumber = 0;

			// Copies the subclass sequence into a list so it can be handed to the algorithm and
			// reused for every block update.
			stimuli = new List<nBackStimulus>(GetStimuli());
            jalveMexButton.neutralStimulus = GetNeutralStimulus();

			tutorialList = GetTutorialSlides();
			// The algorithm appends trials built from the stimuli to trialList before InitiateGame
			// runs.
			algorithm.ExtendTrialList( stimuli, trialList );
			InitiateGame();

			finishedText.gameObject.SetActive(false);
			continueButton.gameObject.SetActive(false);

			pauseButton.gameObject.SetActive(false);

			// Attempt to just set this stuff rather than parameterizing everything
			// Should really only change these when the game hasn't just started
			lameAudioSource.volume = 0.05f;
			jalveMexButton.SetButtonNeutral();
			// Requests the countdown, which SetCurrentTaskState may turn into a tutorial or the
			// finished screen.
			SetCurrentTaskState(TaskState.ContinueScreen);
		}	

		/// <summary>
		/// Wires the buttons once per object; the task button's onClick feeds SetClicked, which
		/// ignores taps outside a stimulus window.
		/// </summary>
		void Awake ()
		{
			exitButton.onClick.AddListener(ExitClick);
			pauseButton.onClick.AddListener(PauseButtonPressed);
			continueButton.onClick.AddListener(ContinueButtonPressed);
			nextSlideButton.onClick.AddListener(NextButtonPressed);
			nextSlideButton.gameObject.SetActive(false);

			jalveMexButton.onClick += SetClicked;
			exitButton.gameObject.SetActive(true);
		}

		// Update is called once per frame
		void Update () {			
			// Each case waits for updateTime and then requests the next state; the deadline for
			// each state is set when SetCurrentTaskState enters it.
			switch (currentState)
			{
				// After the inter-stimulus gap, move on to clearing the correct or incorrect
				// shading.
				case TaskState.NeutralShown:
					if (Time.time > updateTime)
						SetCurrentTaskState(TaskState.ClearFeedback);
					break;
				// The stimulus stays up for the full duration even after a tap; the trial is
				// logged and counted only once the time runs out.
				case TaskState.StimulusShown:
					if (Time.time > updateTime)
					{
						// Handle misses or incomplete information
						if (!clicked) 
						{
							// With no tap in the window, a Target counts as a miss and is shaded
							// incorrect, and anything else counts as a correct rejection. After a
							// tap, trialCorrect keeps the value set in SetClicked.
							trialCorrect = IsCorrectRejection ();

							if (!trialCorrect)
								jalveMexButton.ShadeIncorrect ();
						}
						
						// Print a trial level summary before moving on
						LogTrial(blockNumber, trialIndex, trialCorrect, trialList[trialIndex].type,
						         trialList[trialIndex].stimulus.EnumValue,
						         trialList[trialIndex].stimulus.Name);
						
						// Accuracy is tallied over targets only; for example, hitting 8 of 10
						// targets leaves sessionCorrect at 8 and sessionTargets at 10.
						if (trialList[trialIndex].type == StimulusType.Target)
						{
							sessionCorrect += (trialCorrect) ? 1 : 0;
							sessionTargets++;
						}
						
						// Stops a late tap from scoring this trial again during the neutral gap.
						clicked = true;
						SetCurrentTaskState(TaskState.NeutralShown);
					}
					break;
				// Countdown after a break; when it runs out the next block starts with the neutral
				// display, as it does when the continue button is pressed.
				case TaskState.ContinueScreen:
					if (Time.time > updateTime)
					{
						firstRun = false;
						continueButton.gameObject.SetActive(false);
						SetTimeOut();
						
						jalveMexButton.SetButtonNeutral();
						SetCurrentTaskState(TaskState.NeutralShown);
					}
					else
					{
						// Compares the whole seconds left at the previous frame with those left
						// now, so the text changes only when a second boundary is crossed. With
						// 13.01 s left last frame and 12.98 s now, prev is 13 and remaining 12, so
						// the label shows 12; it stops at 1 and is never set to 0.
						int prevRemainingSecs = (int) (updateTime - Time.time + Time.deltaTime);
						int remainingSecs = (int) (updateTime - Time.time);
						if (remainingSecs != prevRemainingSecs && remainingSecs >= 1)
						{								
							UpdateContinueText(remainingSecs);
						}
					}
					break;
				// After the banner, the new level's tutorial runs if that level has slides,
				// otherwise trials resume with the neutral display.
				case TaskState.LevelUp:
				case TaskState.LevelDown:
					if (Time.time > updateTime)
					{
						finishedText.gameObject.SetActive(false);

						if (HasTutorials(algorithm.CurrentLevel))
							SetCurrentTaskState( TaskState.Tutorial );
						else
							SetCurrentTaskState(TaskState.NeutralShown);
					}
					break;
				// Every trial boundary is decided here, after the feedback shading has been
				// cleared.
				case TaskState.ClearFeedback:
					if (Time.time > updateTime)
					{
						// Determine whether the block ended without summary
						// or whether the block ended as a result of a manual summary case (ie. N-Level reset)
						int startingLevel = algorithm.CurrentLevel;
						// trialIndex + 1 is the number of trials shown so far in this block;
						// before the first stimulus trialIndex is -1, so 0 is passed.
						bool blockEnded = algorithm.BlockUpdate(
							trialIndex + 1, 
							stimuli, 
							trialList
						);
						bool forceEndSession = false;
						if (blockEnded)
						{
							// Reset the trial index for the next level
							trialIndex = -1;

							// Handle edgecase where algorithm determines whether the logic
							// Requires forcing the end of the session
							// Eg. Maximum level already reached
							if (algorithm.forceLevelEndOnBlockUpdate)
								forceEndSession = true;
						}
						
						// EndLevel is false unless a subclass overrides it. A forced end skips
						// ExternalEndBlock, and in both cases the trial and block counters are
						// reset so the next run starts from the first trial.
						if (EndLevel() || forceEndSession)
						{
							// Print summary
							if (!forceEndSession)
								algorithm.ExternalEndBlock(trialIndex, stimuli, trialList);

							trialNumber = -1;
							trialIndex = -1;
							blockNumber = 0;
							
							// Player data is saved each time the task goes back to the continue
							// screen from this branch.
							PlayerData.Save();
							SetCurrentTaskState( TaskState.ContinueScreen );
						}
						else if (blockEnded)
						{
							blockNumber++;

							// The level read before BlockUpdate decides the banner: a rise shows
							// LevelUp, a drop shows LevelDown.
							if (algorithm.CurrentLevel > startingLevel)
							{
								SetCurrentTaskState(TaskState.LevelUp);
							}
							else if (algorithm.CurrentLevel < startingLevel)
							{
								SetCurrentTaskState(TaskState.LevelDown);
							}
							else
							{
								// A block end with an unchanged N-level is logged as an error and
								// then handled like an ended level: summary, counter reset, save
								// and the continue screen.
								Debug.LogError("Unexpected behavior: block ended without nlevel change");
								algorithm.ExternalEndBlock(trialIndex, stimuli, trialList);

								trialNumber = -1;
								trialIndex = -1;
								blockNumber = 0;
							
								PlayerData.Save();
								SetCurrentTaskState( TaskState.ContinueScreen );
							}
						}
						else
						{
							// The block goes on, so the next stimulus is shown.
							SetCurrentTaskState(TaskState.StimulusShown);
						}
					}
					break;
				// Guarded by the text's active state, so the finished screen is built only on the
				// first frame of this state.
				case TaskState.SessionFinished:
					if (!finishedText.IsActive())
					{
						jalveMexButton.HideButton();
						SetExitButtonState(true);
						finishedText.gameObject.SetActive(true);
						// Show game complete screen
						UpdateSessionFinished();
					}
					break;
				// Tutorial waits for NextButtonPressed and MAX waits for BeginNBackTask; neither
				// has a deadline.
				case TaskState.Tutorial:
					break;
				case TaskState.MAX:
					break;
				default:
					Debug.LogError(string.Format("Unsupported State: {0}", currentState));
					break;
			}			
		}

		/// <summary>
		/// Leaves a tutorial slide. SetCurrentTaskState turns ContinueScreen into Tutorial while
		/// HasTutorials holds for the current level, so with tutorialOnScreen cleared this
		/// re-enters Tutorial and activates a slide again. The countdown appears only once the
		/// level's controller no longer reports slides.
		/// </summary>
		public void NextButtonPressed()
		{
			// Returns the panel background to plain black with no sprite before the countdown or
			// the next slide.
			GetComponent<Image>().color = Color.black;
			GetComponent<Image>().sprite = null;
			nBackLevelText.gameObject.SetActive(true);
			jalveMexButton.ShowButton(true);
			tutorialOnScreen = false;
			SetExitButtonState( true );
			SetCurrentTaskState(TaskState.ContinueScreen);
		}
		
		/// <summary>
		/// All feedback sounds share one AudioSource, so a new clip replaces one that is still
		/// playing.
		/// </summary>
		public void PlayAudioClip(AudioClip theClip)
		{
			lameAudioSource.clip = theClip;
			lameAudioSource.Play();
		}

		/// <summary>
		/// Only the first tap while clicked is false counts. clicked is cleared only on entering
		/// StimulusShown, so taps during breaks, gaps or after a first tap are ignored.
		/// </summary>
		public void SetClicked()
		{
			if (!clicked)
			{
				clicked = true;
				ProcessClick();
				if (trialCorrect)
				{
					jalveMexButton.ShadeCorrect();
				}
				else
				{
					jalveMexButton.ShadeIncorrect();
				}
			}
		}

		/// <summary>
		/// Central transition routine: it handles the same-state no-op, redirects, button
		/// visibility and tutorial cleanup, then sets the deadline and display for the state
		/// actually entered.
		/// </summary>
		private void SetCurrentTaskState(TaskState newState)
		{
			// A repeated request for the current state is ignored, so its deadline is not
			// restarted.
			if (currentState == newState)
				return;

			// A level that has tutorial slides shows them instead of the countdown; the countdown
			// follows through NextButtonPressed.
			if (newState == TaskState.ContinueScreen && HasTutorials(algorithm.CurrentLevel))
				newState = TaskState.Tutorial;

			if (newState == TaskState.ContinueScreen)
				SetExitButtonState( false );

			// The continue button shows only on the countdown and the next-slide button only in
			// Tutorial; the SessionFinished case hides the continue button again after a redirect.
			continueButton.gameObject.SetActive( (newState == TaskState.ContinueScreen) );
			nextSlideButton.gameObject.SetActive( (newState == TaskState.Tutorial )  );

			// Leaving Tutorial hides the slides of the current level's controller; at N-level 2
			// that is tutorialList[1]. Only the first three levels are cleaned up this way.
			int nIndex = algorithm.CurrentLevel - 1;
			if (newState != TaskState.Tutorial &&  nIndex < 3)
				tutorialList[nIndex].DeactivateAllSlides();

			switch (newState)
			{
				case TaskState.ContinueScreen:
					clicked = true;
					tutorialOnScreen = false;
					jalveMexButton.HideButton();
					// Set before the session check, so the countdown deadline is in place as the
					// state is entered.
					updateTime = Time.time + SHORT_BREAK_LENGTH;

					if (CheckSessionFinished())
					{
						newState = TaskState.SessionFinished;
						// Jumps to the finished setup and records SessionFinished as the current
						// state, so Update builds the finished screen on its next frame.
						goto case TaskState.SessionFinished;
					}
					else
					{
						// Shows 14 at once, the same value Update's truncation gives one frame
						// later, so the label does not step from 15 to 14.
						UpdateContinueText( SHORT_BREAK_LENGTH - 1 );
					}
					break;
				case TaskState.LevelUp:
				case TaskState.LevelDown:
					updateTime = Time.time + STANDARD_LEVEL_CHANGE_DISPLAY_DURATION;
					jalveMexButton.HideButton();
					finishedText.gameObject.SetActive(true);

                    // Fills {L} with the up or down word and {N} with the new N-level; with the
                    // defaults, a rise to 3 reads "Level Up" and then "N-Level = 3".
                    finishedText.text = configuration.NBackFinishedButtonText
                                                     .Replace("{L}", newState == TaskState.LevelUp ? configuration.NBackFinishedButtonTextUp : configuration.NBackFinishedButtonTextDown)
                                                     .Replace ("{N}", "" + algorithm.CurrentLevel);
					break;
				case TaskState.Tutorial:
					nBackLevelText.gameObject.SetActive(false);
					jalveMexButton.ShowButton(false);
					SetExitButtonState(false);
                    // Activates a slide once per visit; tutorialOnScreen stops repeated Tutorial
                    // entries from activating it again.
                    if (!tutorialOnScreen && HasTutorials(algorithm.CurrentLevel))
                    {
						tutorialList[nIndex].ActivateSlide();
						tutorialOnScreen = true;
						// Rebuilds the layout now, so the newly activated slide is laid out in
						// this frame rather than on the next layout pass.
						LayoutRebuilder.ForceRebuildLayoutImmediate ( GetComponent<RectTransform> () );
                    }
					break;
				case TaskState.StimulusShown:
					// Advances before presenting, so trialList[trialIndex] is the stimulus on
					// screen for the rest of the trial.
					trialIndex++;
					trialNumber++;
					SetTimeReveal();
					jalveMexButton.Present(trialList[trialIndex].stimulus);
					// Opens the response window; from here the first tap is scored.
					clicked = false;
					responseTime = -1;
					updateTime = Time.time + StimDisplayDuration;
					break;
				case TaskState.NeutralShown:					
					// The time the neutral display starts is stamped as the trial's timeout.
					SetTimeOut();
					jalveMexButton.SetButtonNeutral();
					
					updateTime = Time.time + InterStimInterval;
					break;
				case TaskState.ClearFeedback:
					// Removes the correct or incorrect shading before the next trial boundary is
					// decided.
					jalveMexButton.ClearShading ();
					updateTime = Time.time + ClearFeedbackInterval;
					break;
				case TaskState.SessionFinished:
					continueButton.gameObject.SetActive(false);
					break;
				case TaskState.LogTrial:
					break;
				case TaskState.MAX:
					break;
				default:
					Debug.LogError(string.Format("Unsupported state: {0}", newState));
					break;					
			}
			currentState = newState;
		}

		private bool HasTutorials(int nLevel)
		{
            // Levels above the controller count have no tutorial; the length check short-circuits
            // before the index, so with 3 controllers level 4 returns false without reading
            // tutorialList[3].
            return ((nLevel <= this.tutorialList.Length) && this.tutorialList[nLevel - 1].HasSlides);
		}

		// Determines whether the maximum conditions for levelling have been reached
		// Only important when loading sessions to preserve plausible reaction time
		protected virtual bool EndLevel()
		{
			return false;
		}
		/// <summary>
		/// The text comes from the subclass, given the whole seconds remaining.
		/// </summary>
		private void UpdateContinueText(int remainingSecs)
		{
            continueButton.GetComponentInChildren<Text>().text = GetContinueText(remainingSecs);
		}

		private void UpdateSessionFinished()
		{
            finishedText.text = GetSessionFinishedText();
		}

        /// <summary>
        /// Builds a tutorial slide under this panel. It instantiates the slide prefab and an image
        /// panel prefab, loads the sprites and highlight flags into the panel and attaches it to
        /// the slide at index 2. It then fills the five captions and the tap prompt from the audio
        /// or picture configuration texts and returns the slide object.
        /// </summary>
        protected GameObject PrepareTextAndImagePanelSlide(Sprite[] tutorialSprites, bool[] highlightBackgroundStates,
			bool isAuditory, string name, string title = "", string infoA = "", string infoB = "")
        {
			GameObject newSlide = Instantiate (tutorialSlide, transform);
			TutorialSlide tutorialSlideComponent = newSlide.GetComponent<TutorialSlide> ();
			tutorialSlideComponent.name = name;

			tutorialSlideComponent.InitializeText (title, infoA, infoB);

            GameObject newImageComponent = Instantiate(tutorialSlideImagePanelComponent, transform);
            TutorialSlideImagePanel tutorialSlideImagePanel = newImageComponent.GetComponent<TutorialSlideImagePanel>();
            tutorialSlideImagePanel.LoadSprites(tutorialSprites);
            tutorialSlideImagePanel.SetHighlightBackgroundState(highlightBackgroundStates);
            tutorialSlideComponent.AddComponent(newImageComponent.gameObject, 2);

			// Assign text to the image panel
            string[] stimulusText = new string[5] {
                (isAuditory ? this.configuration.NBackTutorialImagePanelAudioText1 : this.configuration.NBackTutorialImagePanelPictureText1),
                (isAuditory ? this.configuration.NBackTutorialImagePanelAudioText2 : this.configuration.NBackTutorialImagePanelPictureText2),
                (isAuditory ? this.configuration.NBackTutorialImagePanelAudioText3 : this.configuration.NBackTutorialImagePanelPictureText3),
                (isAuditory ? this.configuration.NBackTutorialImagePanelAudioText4 : this.configuration.NBackTutorialImagePanelPictureText4),
                (isAuditory ? this.configuration.NBackTutorialImagePanelAudioText5 : this.configuration.NBackTutorialImagePanelPictureText5)
            };

            // Assign local text
			newImageComponent.GetComponent<TutorialSlideImagePanelText>().InitializeLocalizedText(
                stimulusText, (isAuditory ? this.configuration.NBackTutorialImagePanelAudioClickHereText : this.configuration.NBackTutorialImagePanelClickHereText));
			
			return newSlide;
        }
		/// <summary>
		/// Trial timestamps use Epoch.Time, not the Unity Time.time used for state deadlines.
		/// </summary>
		private void SetTimeOut()
		{
			timeOutTime = Epoch.Time;
		}

		private void SetTimeReveal()
		{
			revealTime = Epoch.Time;
		}

		private void SetTimeResponse()
		{
			responseTime = Epoch.Time;
		}

		/// <summary>
		/// A tap during a Target counts as a hit and during any other trial as a false alarm; the
		/// response time is stamped first.
		/// </summary>
		private void ProcessClick()
		{
			SetTimeResponse();

			if (trialList[trialIndex].type == StimulusType.Target) 
				RegisterCorrectResponse();
			else
				RegisterFalseAlarm();
		}

		/// <summary>
		/// Called from Update only when no tap came, so the clicked check below always passes; a
		/// Target then counts as a miss and returns false, and anything else counts as a correct
		/// rejection.
		/// </summary>
		private bool IsCorrectRejection()
		{
			// Trials before the current N-Level have nothing
			// to be compared against, so no judgment is required
			if (trialIndex < algorithm.CurrentLevel)
			{
				trialCorrect = true;
				return true;
			}
			
			if (!clicked)
			{
				if (trialList[trialIndex].type == StimulusType.Target)
				{
					RegisterMiss();
					return false;
				}
				
				RegisterCorrectRejection();
			}
			// If the player did respond, let's assume
			// that the judgment was made in SetClicked
			return true;
		}

		/// <summary>
		/// Each Register method sets trialCorrect and reports the outcome to the algorithm. Correct
		/// responses play the success clip, misses and false alarms play the failure clip, and
		/// correct rejections are silent.
		/// </summary>
		private void RegisterCorrectResponse()
		{
			PlayAudioClip(successSound);
			trialCorrect = true;
			algorithm.OnCorrectResponse();
		}
		
		private void RegisterMiss()
		{
			PlayAudioClip(failureSound);
			trialCorrect = false;
			algorithm.OnFalseNegative();
		}
		
		private void RegisterFalseAlarm()
		{
			PlayAudioClip(failureSound);
			trialCorrect = false;
			algorithm.OnFalseAlarm();
		}
		
		private void RegisterCorrectRejection()
		{
			trialCorrect = true;
			algorithm.OnCorrectRejection();
		}

		/// <summary>
		/// Returns to the countdown, or to the current level's tutorial, after restoring the black
		/// background, level label, task button and exit button.
		/// </summary>
		private void PauseButtonPressed()
		{
			pauseButton.gameObject.SetActive(false);
			GetComponent<Image>().color = Color.black;
			nBackLevelText.gameObject.SetActive(true);
			jalveMexButton.ShowButton(true);
			SetExitButtonState( true );
			SetCurrentTaskState(TaskState.ContinueScreen);
		}
	
		/// <summary>
		/// Skips the rest of the countdown by doing the same hide, timestamp and neutral steps as
		/// the timer-expiry branch in Update.
		/// </summary>
		private void ContinueButtonPressed()
		{
			continueButton.gameObject.SetActive(false);
			SetTimeOut();
			
			jalveMexButton.SetButtonNeutral();
			SetCurrentTaskState(TaskState.NeutralShown);
		}

		/// <summary>
		/// Restores normal time scale before handing control to the next battery stage.
		/// </summary>
		private void ExitClick()
		{
			Time.timeScale = 1;
			BatteryManager.AdvanceBatteryStage();
		}

		/// <summary>
		/// The label is refreshed from configuration each time the button is shown.
		/// </summary>
		private void SetExitButtonState(bool state)
		{
			exitButton.gameObject.SetActive(state);
			if (state)
				exitButtonText.text = configuration.NBackExitButtonText;
		}
		#endregion

		#region Listener Overrides
		/// <summary>
		/// Called by the algorithm after registration in BeginNBackTask; this label's format is
		/// fixed here, not taken from configuration.
		/// </summary>
		void INLevelUpdateListener.UpdateNLevel(int nLevel)
		{
			nBackLevelText.text = string.Format("N-Level = {0}", nLevel);
		}
		#endregion

		#region Engine Overrides
		/// <summary>
		/// Focus changes need no handling in this panel.
		/// </summary>
		public override void FocusAcquired () {}
		public override void FocusLost () {}
		#endregion

		/// <summary>
		/// Task phases driven by Update and SetCurrentTaskState; MAX is the initial, not-started
		/// value.
		/// </summary>
		private enum TaskState
		{
			StimulusShown,
			NeutralShown,
			SessionFinished,
			LevelUp,
			LevelDown,
			ContinueScreen,
			LogTrial,
			ClearFeedback,
			Tutorial,
			MAX
		}

		/// <summary>
		/// Loads the configuration and sets the button labels; BeginNBackTask calls it first
		/// because later transitions read configuration text.
		/// </summary>
		public void ApplyNBackConfiguration()
		{
			this.configuration = BatteryManager.GetConfiguration<ConfigurationOptions>();
			this.pauseButton.GetComponentInChildren<Text>().text = configuration.NBackPauseButtonText;
			// The slide button is hidden (Awake) until a tutorial shows.
			this.nextSlideButton.GetComponentInChildren<Text>(true).text = configuration.NBackNextSlideButtonText;
		}

        #region Scoring
        /// <summary>
        /// Write the most recent results of this nBack task to a Summary.
        /// </summary>
        /// <param name="scriptContext">RuntimeContext providing access to other stages in this RunBlock and their results.</param>
        protected abstract void LogSummaryLineNBack (NBackStageInfo baseStageInfo, GlobalRuntimeContext scriptContext);

        /// <summary>
        /// Called once in BeginNBackTask, after the trial list is extended and before the first
        /// state change.
        /// </summary>
        protected abstract void InitiateGame();

        /// <summary>
        /// Called once per BeginNBackTask; the returned algorithm gets the stage info, context,
        /// logging callback and this panel as level listener.
        /// </summary>
        protected abstract AlgorithmBase GetAlgorithm ();

        /// <summary>
        /// Checked each time the countdown screen is actually entered; true sends the task to the
        /// finished screen instead.
        /// </summary>
        protected abstract bool CheckSessionFinished();

        /// <summary>
        /// Enumerated once per BeginNBackTask into the stimuli list.
        /// </summary>
        protected abstract IEnumerable<nBackStimulus> GetStimuli();

        /// <summary>
        /// Assigned to the task button as its neutral stimulus.
        /// </summary>
        protected abstract nBackStimulus GetNeutralStimulus();

        /// <summary>
        /// SetCurrentTaskState indexes the first three entries by N-level minus one, and
        /// HasTutorials any entry up to the array's length.
        /// </summary>
        protected abstract TutorialSlideController[] GetTutorialSlides();

        /// <summary>
        /// Called once per trial when the stimulus display times out; Update passes trialIndex, the
        /// position within the block, as trialNumber.
        /// </summary>
        protected abstract void LogTrial (int blockNumber, int trialNumber, bool trialCorrect,
                         StimulusType stimType, int stimValue, string name);

        /// <summary>
        /// Given whole seconds left, from 14 down to 1.
        /// </summary>
        protected abstract string GetContinueText(int remainingSecs);

        /// <summary>
        /// Called once, when the finished screen is first shown.
        /// </summary>
        protected abstract string GetSessionFinishedText();
        #endregion
    }
}
