/*
 * Runs a Unity pipe-grid listening game. On each trial a target and two maskers play, and the
 * player presses the cell whose number and color were passed to the stimulus renderer as the
 * target. Answers rotate pipes toward a solved path and move the player's racer against two
 * rivals. BeginTask clones the assessment and builds the stimulus renderer and adaptive algorithm.
 * StartNewRound then lays out a 4-by-8 grid, and SetNextTrial picks one target cell and two other
 * cells. Update advances a ListenState machine every frame and hands off to RacerMovement, the
 * static PipesScorer, DistractionTaskEngine and DialogueManager flags. LogTrial records each grid,
 * trial and outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Localization;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.Settings;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using LightJson;

using Stimuli;
using Stimuli.Pipes;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;

public class SpaceRaceEngine : RALNOFEN.UI.Panels.ModePanel {

    #region Private Inspector Fields

    [Header("Engine References")]

    [SerializeField]
    private RALNOFENClipPlayer clipPlayer = null;
    [SerializeField]
    private DialogueTrigger dialogueTrigger = null;
    [SerializeField]
    private DialogueTrigger dialogueTriggerNextRaces = null;
    [SerializeField]
    private DialogueManager dialogueManager = null;
    [SerializeField]
    private DistractionTaskEngine distractionTaskEngine = null;
    /// <summary>
    /// Passed to every dialogue trigger in this class when a dialogue is started.
    /// </summary>
    [SerializeField]
    private Stimuli.SpaceRaceTutorialStageInfo tutorialStageInfo;

    [Header("Dialogue Triggers")]
    [SerializeField]
    private DialogueTrigger dialogueTriggerWonRace = null;
    [SerializeField]
    private DialogueTrigger dialogueTriggerLostRace = null;
    [SerializeField]
    private DialogueTrigger dialogueTriggerWonAllRaces = null;
    [SerializeField]
    private DialogueTrigger dialogueTriggerPressBoostButton = null;

    [Header("Task Elements")]

    [SerializeField]
    private GameObject gridPanel = null;
    [SerializeField]
    private Text scoreText = null;
    [SerializeField]
    private Button listenButton = null;
    [SerializeField]
    private Button solveButton = null;
    [SerializeField]
    private Button quitButton = null;

    [Header("Distraction Task Elements")]
    [SerializeField]
    private GameObject toolPanel = null;
    [SerializeField]
    private GameObject currentPipePosition = null;

    [Header("Listen Button Animation Components")]
    [SerializeField]
    private Animator listenButtonAnimator = null;
    [SerializeField]
    private Animator listenButtonFlipAnimator = null;
    [SerializeField]
    private Image listenButtonUnpressed = null;
    [SerializeField]
    private Image listenButtonPressed = null;

    [Header("Audio Timer Animation Components")]
    [SerializeField]
    private Image audioTimerImage = null;
    [SerializeField]
    private Animator audioTimerAnimator = null;
    [SerializeField]
    private Text audioTimerText = null;

    [Header("Prefabs")]

    [SerializeField]
    private GameObject ukPipe = null;
    [SerializeField]
    private GameObject lrPipe = null;
    [SerializeField]
    private GameObject tbPipe = null;
    [SerializeField]
    private GameObject ltPipe = null;
    [SerializeField]
    private GameObject lbPipe = null;
    [SerializeField]
    private GameObject rtPipe = null;
    [SerializeField]
    private GameObject rbPipe = null;

    [SerializeField]
    private GameObject colorLabel = null;

    [Header("Textures")]

    [SerializeField]
    private Sprite filledHPipe = null;
    [SerializeField]
    private Sprite filledLPipe = null;

    [SerializeField]
    private Material pipeGlowEffect = null;

    /// <summary>
    /// Row colors, indexed by the color half of a button index. CreateButton colors a cell's number
    /// with colorInfo[color], and that same index is also cast to SelectionColor for logging.
    /// Reordering this array therefore changes which text color pairs with which logged color.
    /// </summary>
    private readonly ColorInfo[] colorInfo = new ColorInfo[]{
        new ColorInfo("Blue", new Color(0.1f, 0.4f, 1f, 1f)),
        new ColorInfo("Red", new Color(0.8f, 0f, 0f, 1f)),
        new ColorInfo("White", new Color(0.7f, 0.7f, 0.7f, 1f)),
        new ColorInfo("Green", new Color(0f, 0.8f, 0f, 1f))
    };

    /// <summary>
    /// The grid has 4 color rows and 8 number columns, so NUM_BUTTONS is 32. pipeButtons and
    /// pipeButtonEnabledColor are sized by it, and every grid loop runs over indices 0 to 31.
    /// </summary>
    private const int NUM_COLORS = 4;
    private const int NUM_VALUES = 8;
    private const int NUM_BUTTONS = NUM_COLORS * NUM_VALUES;

    /// <summary>
    /// Indexed by (int)SpaceRacePipeType and filled in Awake with the six shaped pipe prefabs.
    /// ukPipe is not stored here; it is used directly for cells that are not yet revealed.
    /// </summary>
    private readonly GameObject[] pipeTypePrefabs = new GameObject[6];
    /// <summary>
    /// The one-element flag set handed to stim.BuildSet each time SetNextTrial builds a trial.
    /// </summary>
    private readonly bool[] trialSet = new[] { true };

    /// <summary>
    /// Used for two things: the PipesScorer.ProggressTotal fraction at or above which SetState
    /// opens the boost phase, and the gray level of disabled grid buttons in CreateButton.
    /// </summary>
    private const float BOOST_LEVEL = 0.6f;
    private const string NEXT_LEVEL_TEXT = "Next Level";
    /// <summary>
    /// In RevealPipes this is the move cost of an unrevealed or 180-rotated path cell, the amount
    /// each reveal takes from the correctCnt budget, and part of the extra solve presses granted.
    /// </summary>
    private const int PATH_REVEAL_FACTOR = 2;
    /// <summary>
    /// AnimateBoostRingDelay divides correctCnt by this to get the ring's particle lifetime. For
    /// example, 6 correct answers give 0.5.
    /// </summary>
    private const float BOOST_METER_FILL_AMOUNT_FACTOR = 12f;
    /// <summary>
    /// Seconds between successive pipe reveals in RevealPipesDelay. SolvePressed also uses it to
    /// size the boost meter emission.
    /// </summary>
    private const float PATH_REVEAL_DELAY = 0.85f;

    private GeneralPartLog trialLog = null;

    /// <summary>
    /// Both stay -1 until BeginTask and ListenPressed set them from Epoch.Time.
    /// </summary>
    private double taskStartTime = -1;
    private double presentationTime = -1;

    /// <summary>
    /// trialNum counts scored clicks over the whole task. gridNum counts grids built. gridTrialNum
    /// restarts at 0 on each new grid.
    /// </summary>
    private int trialNum = 0;
    private int gridNum = 0;
    private int gridTrialNum = 0;

    private string assessmentName = "";

    #endregion

    #region Racing Variables

    [Header("Racing Display Objects")]
    [SerializeField]
    private GameObject charlieRacer = null;
    [SerializeField]
    private GameObject tigerRacer = null;
    [SerializeField]
    private GameObject baronRacer = null;

    [SerializeField]
    private GameObject streakEffectCharlie = null;
    [SerializeField]
    private GameObject streakEffectTiger = null;
    [SerializeField]
    private GameObject streakEffectBaron = null;

    [SerializeField]
    private GameObject finishLine = null;

    /// <summary>
    /// These are static, so they are shared by every instance. Awake fills the original positions.
    /// GetCurrentRacerPositions refreshes the current ones before clicks and state changes, and the
    /// game-over tests compare them against finishLinePos.
    /// </summary>
    private static Vector3 origCharliePos = new Vector3();
    private static Vector3 origTigerPos = new Vector3();
    private static Vector3 origBaronPos = new Vector3();
    private static Vector3 finishLinePos = new Vector3();

    private static Vector3 charlieCurrPos = new Vector3();
    private static Vector3 tigerCurrPos = new Vector3();
    private static Vector3 baronCurrPos = new Vector3();
    private RacerMovement racerMovementScript;

    #endregion

    [Header("Particle Effects")]

    [SerializeField]
    private GameObject correctCharlieAnswerParticleEffect = null;
    [SerializeField]
    private GameObject incorrectCharlieAnswerParticleEffect = null;

    [SerializeField]
    private GameObject boostWireCorrectPromptStage1ParticleEffect = null;
    [SerializeField]
    private GameObject boostWireCorrectPromptStage2ParticleEffect = null;

    [SerializeField]
    private GameObject boostMeterParticleEffect = null;
    [SerializeField]
    private GameObject boostMeterForceFieldParticleEffect = null;
    [SerializeField]
    private GameObject boostRingParticleEffect = null;

    [Header("Boost button images")]

    [SerializeField]
    private RawImage boostButtonCovered = null;
    [SerializeField]
    private RawImage boostButtonUnpressed = null;
    [SerializeField]
    private RawImage boostButtonPressed = null;
    [SerializeField]
    private RawImage boostWireImage = null;

    [SerializeField]
    private GameObject nextLevelText = null;

	#region Board Levels

	/// <summary>
	/// Three parallel arrays: index i of each is passed together to SpaceRacePipeGrid. Colocated
	/// rounds 1 to 3 and the tutorial read indices 0 to 2, and separated rounds 1 to 3 read indices
	/// 3 to 5, so separated boards need at least six entries in each array.
	/// </summary>
	[Header("Board Level Containers")]

    [SerializeField]
    private TextAsset[] boardLevelsCellCorrect = null;

    [SerializeField]
    private TextAsset[] boardLevelsCorrect = null;

    [SerializeField]
    private TextAsset[] boardLevelsCurrent = null;

    #endregion

    private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext = null;
    private AssessmentInfo assessment = null;
    private bool quitting = false;

    /// <summary>
    /// numClues rises with each listen and numErrors with each wrong answer. Both are reset per
    /// round and subtracted from twice the path length to give currentScore.
    /// </summary>
    private int numClues = 0;
    private int numErrors = 0;
    private int currentScore = 0;
    private int previousRoundsScore = 0;

    /// <summary>
    /// Parameter and state names passed to the listen-button and audio-timer Animators. They must
    /// match the controller's names exactly, whatever the field names suggest.
    /// </summary>
    private static readonly string IS_DONE_LISTENING = "IsNotListening";
    private static readonly string IS_PLAY_READY = "HasPressedPlay";
    private static readonly string IS_LISTENING = "HasListeningFinished";
    private static readonly string FLIP_ANIMATION_NAME = "ListenButtonFlipAnimationPlaySide";

    private static readonly string IS_AUDIO_TIMER_ON = "IsAudioPresent";
    private static readonly string IS_AUDIO_TIMER_DONE = "IsAudioDone";
    private static readonly float audioTimerSeconds = 10;
    /// <summary>
    /// Counts down from 10 while the audio timer runs. It is reset whenever the timer is off or
    /// empties.
    /// </summary>
    private float audioTimerSecondsRemaining = audioTimerSeconds;

    #region Distraction Task Vars

    /// <summary>
    /// Public static, so these are shared by all instances and readable from other classes.
    /// BeginTask overwrites them from the task configuration each time a task starts.
    /// </summary>
    public static bool enableDistractors = false;
    public static bool enableDistractionSync = false;
    public static bool enableDistractionTimer = false;

    #endregion

    /// <summary>
    /// labelTexts holds the four row labels. pipeButtons holds one button per grid cell, with a
    /// null slot while a cell is being rebuilt. pipeButtonEnabledColor keeps each cell's normal
    /// image color so SetGridInteractable can restore it after a red override.
    /// </summary>
    private readonly List<Text> labelTexts = new List<Text>();
    private readonly Button[] pipeButtons = new Button[NUM_BUTTONS];
    private readonly Color[] pipeButtonEnabledColor = new Color[NUM_BUTTONS];

    private SpatialReleasePipesRenderer spatialReleaseStim = null;

    private ListenState listenState = ListenState.Initializing;

    private bool algorithmDone = false;
    private int calcScore = 0;
    private int streakCnt = 0;
    private int roundCnt = 0;
    private int correctCnt = 0;
    /// <summary>
    /// -1 means no cell is chosen. correctButton is set by SetNextTrial and cleared once a scored
    /// click is handled. requiredHintsRemaining and solvePressesRemaining stay -1 until
    /// StartNewRound and RevealPipes set them.
    /// </summary>
    private int correctButton = -1;
    private int incorrectButton0 = -1;
    private int incorrectButton1 = -1;
    private int requiredHintsRemaining = -1;
    private int solvePressesRemaining = -1;

    /// <summary>
    /// enableBoostPhase is set in SetState when ReadyToPlay is reached with no hints left or enough
    /// progress. Many trial-advancing paths check it and stop picking new trials while it is on.
    /// </summary>
    private bool enableBoostPhase = false;
    private bool enableListenButton = false;
    /// <summary>
    /// Starts as the boost ring's configured lifetime. Update then lowers it while the boost meter
    /// emits.
    /// </summary>
    private float boostRingSize = 0;

    private bool enableExhaustiveLogging = false;

    private ParticleSystem.MainModule boostRingParticleEffectMain;

    private float gridPanelWidth;
    private float gridPanelHeight;
    private float buttonSize;

    private bool isColocated = true;

    /// <summary>
    /// Rebuilt every round by StartNewRound. It holds the correct layout, the current pipe types
    /// and each cell's CellState.
    /// </summary>
    private SpaceRacePipeGrid pipeGrid;
    private ISpaceRacePipesTask crmPipesTask = null;

    private IBinaryOutcomeAlgorithm algorithm;
    private StimulusCollectionRenderer stim = null;
    private IBGCStream stimulus;

    #region Public Interface

    /// <summary>
    /// Wires the prefab lookup and button listeners. It captures the racers' starting positions and
    /// the finish line, adds the RacerMovement component at runtime, and hides Quit for locked
    /// players. This all happens once, before any BeginTask.
    /// </summary>
    private void Awake() {
        pipeTypePrefabs[(int)SpaceRacePipeType.LR] = lrPipe;
        pipeTypePrefabs[(int)SpaceRacePipeType.LT] = ltPipe;
        pipeTypePrefabs[(int)SpaceRacePipeType.LB] = lbPipe;
        pipeTypePrefabs[(int)SpaceRacePipeType.RT] = rtPipe;
        pipeTypePrefabs[(int)SpaceRacePipeType.RB] = rbPipe;
        pipeTypePrefabs[(int)SpaceRacePipeType.TB] = tbPipe;

        listenButton.onClick.AddListener(ListenPressed);
        solveButton.onClick.AddListener(SolvePressed);
        quitButton.onClick.AddListener(QuitPressed);

        origCharliePos = charlieRacer.GetComponent<RectTransform>().localPosition;
        origTigerPos = tigerRacer.GetComponent<RectTransform>().localPosition;
        origBaronPos = baronRacer.GetComponent<RectTransform>().localPosition;
        finishLinePos = finishLine.GetComponent<RectTransform>().localPosition;

        // ParticleSystem.MainModule is a struct view onto the system, so later writes through this
        // field still change the live boost ring.
        boostRingParticleEffectMain = boostRingParticleEffect.GetComponent<ParticleSystem>().main;
        boostRingSize = boostRingParticleEffectMain.startLifetime.constant;

        racerMovementScript = gameObject.AddComponent(typeof(RacerMovement)) as RacerMovement;
        racerMovementScript.SetRacers(charlieRacer, tigerRacer, baronRacer, finishLine);

        enableExhaustiveLogging = BaseSettingsMenu.GetSettingBool("SpatialReleaseLogging");
        LogManager.ClearAllLogs();

        if (PlayerData.GlobalData.IsLocked) {
            quitButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs the frame-by-frame state machine. It stays idle until BeginTask has built stim, and
    /// again after FocusLost clears it.
    /// </summary>
    private void Update() {
        if (stim == null) {
            return;
        }

        // ConfirmQuit only sets this flag, so the task finishes on the next frame from here rather
        // than inside the dialog callback.
        if (quitting) {
            FinishTask();
            return;
        }

        // RacerMovement raises this flag when the rivals reach the line. The flag is cleared here
        // so the lost-race dialogue fires only once per occurrence.
        if (racerMovementScript.otherRacersFinished) {
            SetState(ListenState.ShowingFailedState);
            boostButtonCovered.gameObject.SetActive(false);
            boostButtonPressed.gameObject.SetActive(false);
            boostButtonUnpressed.gameObject.SetActive(true);
            dialogueTriggerLostRace.TriggerDialogue(tutorialStageInfo);
            racerMovementScript.otherRacersFinished = false;
        }

        // SetState(ReadyToPlay) starts a dialogue when the boost phase opens. Once that dialogue
        // ends, this branch uncovers the boost button, plays the ring and enables Solve. Clearing
        // dialogueEnded keeps it from repeating.
        if (dialogueManager.dialogueEnded && enableBoostPhase) {
            boostButtonCovered.gameObject.SetActive(false);
            boostButtonUnpressed.gameObject.SetActive(true);
            boostRingParticleEffectMain.startSize = 2f;
            boostRingParticleEffect.GetComponent<ParticleSystem>().Play();
            // With no correct answers yet, the ring gets a fixed 1.5 lifetime instead of the
            // shrinking boostRingSize.
            if (correctCnt == 0) {
                boostRingParticleEffectMain.startLifetime = 1.5f;
            }
            solveButton.interactable = true;
            dialogueManager.dialogueEnded = false;
        }
        else if (dialogueManager.dialogueEnded && !enableBoostPhase && distractionTaskEngine.isDistractionFinished) {
            dialogueManager.dialogueEnded = false;
            SetState(ListenState.Complete);
        }

        //Shrink the boost ring while the boost meter is emitting
        if (boostMeterParticleEffect.GetComponentInChildren<ParticleSystem>().isPlaying) {
            // correctCnt / 2 is integer division. For example, with 4 correct the ring loses 0.5
            // lifetime per second while the boost meter plays.
            boostRingSize -= 1f / (correctCnt / 2) * Time.deltaTime;
            boostRingParticleEffectMain.startLifetime = boostRingSize;
        }

        if (crmPipesTask.enableDistractors()) {
            CheckAudioTimer();
        }

        switch (listenState) {
            // Waits for the renderer to report all sounds ready. A stimulus error shows a modal
            // and quits. If ListenPressed arrived during initialization (PlayAfterInitializing),
            // playback starts as soon as ReadyToPlay is reached, unless the boost phase opened.
            case ListenState.Initializing:
            case ListenState.PlayAfterInitializing:
                if (enableListenButton) {
                    ListenButtonPlayAfterInitializing();
                }
                if (crmPipesTask.enableDistractors()) {
                    audioTimerAnimator.SetBool(IS_AUDIO_TIMER_DONE, true);
                    audioTimerAnimator.SetBool(IS_AUDIO_TIMER_ON, false);
                }
                if (stim != null && stim.AllSoundsReady) {
                    if (!string.IsNullOrEmpty(stim.errorReport)) {
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Message, "Stimulus Error", stim.errorReport, null);
                        stim.errorReport = null;
                        ConfirmQuit();
                        return;
                    }

                    if (stim.cachedExceptions.Count == 0) {
                        bool playAfterInitializing = (listenState == ListenState.PlayAfterInitializing);
                        SetState(ListenState.ReadyToPlay);
                        if (playAfterInitializing && !enableBoostPhase) {
                            ListenPressed();
                        }
                    }
                }
                break;

            // When the clip player stops without cached exceptions, the trial moves to
            // FinishedPlaying so grid clicks are accepted. With distractors on, a wrong
            // distraction answer outside the boost phase also zeroes the streak and moves the
            // racers.
            case ListenState.Playing:
                if (enableListenButton) {
                    ListenButtonPlaying();
                }
                if (!string.IsNullOrEmpty(stim.errorReport)) {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Message, "Stimulus Error", stim.errorReport, null);
                    stim.errorReport = null;
                    ConfirmQuit();
                    return;
                }

                if (stim.cachedExceptions.Count == 0 && !clipPlayer.IsPlaying) {
                    if (enableListenButton) {
                        ListenButtonAudioDone();
                    }
                    if (crmPipesTask.enableDistractors()) {
                        audioTimerAnimator.SetBool(IS_AUDIO_TIMER_ON, true);
                        audioTimerAnimator.SetBool(IS_AUDIO_TIMER_DONE, false);
                    }
                    SetState(ListenState.FinishedPlaying);

                    if (crmPipesTask.enableDistractors() && !distractionTaskEngine.isDistractionCorrect && !enableBoostPhase) {
                        streakCnt = 0;
                        UpdateStreakAndRacers();
                    }
                }
                break;

            // With synchronized distractions, the next trial is picked only after the distraction
            // engine reports it has finished.
            case ListenState.DistractionPlaying:
                if (distractionTaskEngine.isDistractionFinished && crmPipesTask.enableDistractionSynchronization() && crmPipesTask.enableDistractors()) {
                    distractionTaskEngine.isDistractionFinished = false;
                    if (!enableBoostPhase) {
                        SetNextTrial();
                    }
                }
                break;

            // Waits until audio is idle, then ends the task or starts another round. A single-race
            // task ends after round 1. Otherwise the task ends once the algorithm is done and the
            // race count is reached. When the race count is reached but the algorithm is not done,
            // StartNewRound runs again.
            case ListenState.Complete:
                if (!string.IsNullOrEmpty(stim.errorReport)) {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Message, "Stimulus Error", stim.errorReport, null);
                    stim.errorReport = null;
                    ConfirmQuit();
                    return;
                }

                if (stim.cachedExceptions.Count == 0 && stim.AllSoundsReady && !clipPlayer.IsPlaying) {
                    if (crmPipesTask.GetNumberOfRaces() == 1 && roundCnt == 1) {
                        FinishTask();
                        return;
                    }
                    if (algorithmDone && roundCnt >= crmPipesTask.GetNumberOfRaces()) {
                        FinishTask();
                        return;
                    }
                    StartNewRound();
                }
                break;
        }
    }

    // Use this for initialization
    public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext){
		this.scriptContext = scriptContext;

		quitting = false;

		numClues = 0;
		numErrors = 0;
		currentScore = 0;
        previousRoundsScore = 0;

        listenState = ListenState.Initializing;
        incorrectButton0 = -1;
        incorrectButton1 = -1;
        requiredHintsRemaining = -1;
        solvePressesRemaining = -1;
        algorithmDone = false;
        trialNum = 0;
        gridNum = 0;
        gridTrialNum = 0;
        correctCnt = 0;
        roundCnt = 0;

        SetButtonInteractable(listenButton, false);
        SetButtonInteractable(solveButton, false);

        // From here on the engine works only with this clone; every later call goes through
        // this.assessment.
        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);

        crmPipesTask = assessment.TaskConfiguration as ISpaceRacePipesTask;

        if (enableExhaustiveLogging) {
            SpatialReleaseLogManager.ClearAllLogs();
        }

        // A non-pipes configuration stops here, before stim is built, so Update stays idle and
        // FinishTask runs when the modal closes.
        if (crmPipesTask == null) {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Message, "Unknown Failure", "PipesTaskEngine received inappropriate Stimulus type.  Report to developer.", _ => FinishTask());
            return;
        }

        stim = assessment.StimulusCollection.ConstructSound(1);
        spatialReleaseStim = stim.GetSRPipesRenderer();
        assessment.InitializeScripts(scriptContext);

        algorithm = crmPipesTask.GetAlgorithm();

        // The value passed here equals 1 / NUM_BUTTONS.
        algorithm.Initialize(1.0/32.0);

        assessment.InitializeAssessment();

        // Forces layout so gridPanel's rect has its real size before it is read to compute
        // buttonSize.
        Canvas.ForceUpdateCanvases();

        RectTransform rect = gridPanel.GetComponent<RectTransform>();
        gridPanelWidth = rect.rect.width;
        gridPanelHeight = rect.rect.height;
        // Cells are square. The width is split into 8 columns and the height into 5 units (4 rows
        // plus room for the row offset). For example, an 800x400 panel gives min(100, 80), so
        // buttonSize is 80.
        buttonSize = Mathf.Min(gridPanelWidth / 8f, gridPanelHeight / 5f);

        taskStartTime = Epoch.Time;

        assessmentName = assessment.Name;
        // Unnamed assessments are named from their stimulus titles joined by underscores, then
        // sanitized for use as a file name.
        if (string.IsNullOrEmpty(assessmentName)) {
            assessmentName = "CustomPipes_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
        }
        assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomPipesAssessment");
        trialLog = LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.CRMPipes, assessment, scriptContext.Serialize());

        if (enableExhaustiveLogging) {
            SpatialReleaseLogManager.CreateNewAssessmentLogFile(Epoch.Time, assessmentName, TaskType.CRMPipes, assessment, scriptContext.Serialize());
            SpatialReleaseLogManager.LogPipesStartTaskDate(DateTime.Now.ToString(), Epoch.Time);
        }

        enableListenButton = crmPipesTask.enableListenButton();
        enableDistractors = crmPipesTask.enableDistractors();
        enableDistractionSync = crmPipesTask.enableDistractionSynchronization();
        enableDistractionTimer = crmPipesTask.enableDistractionTimer();

        // With distractors on, any running distraction is finished and leftover distraction
        // objects are destroyed. Without them, the timer text, tool panel and pipe marker are
        // hidden.
        if(enableDistractors) {
            distractionTaskEngine.FinishDistraction();
            CleanDistractions();
        }                
        if (!enableDistractors) {
            audioTimerText.text = "";
            toolPanel.SetActive(false);
            currentPipePosition.SetActive(false);
        }

        // StartNewRound already ends by calling SetNextTrial, so this second call draws a fresh
        // trial that replaces the first.
        StartNewRound();
        SetNextTrial();
    }

    public override void FocusAcquired() {
    }

    /// <summary>
    /// Clears audio and the assessment, then nulls the references. The null stim makes Update
    /// return at once from the next frame on.
    /// </summary>
    public override void FocusLost() {
        CleanupButtons();

        clipPlayer.Clear();
        ContinuousClipPlayer.Clear();
        assessment.Cleanup();

        trialLog = null;
        stimulus = null;
        stim = null;
        assessment = null;
        algorithm = null;
        crmPipesTask = null;
    }

    #region Private Methods

    // Initializes everything for a new task
    private void StartNewRound() {
		previousRoundsScore += currentScore;

		currentScore = 0;
		numClues = 0;
		numErrors = 0;
        streakCnt = 0;
        correctCnt = 0;
        roundCnt++;

        // Old labels and buttons must be destroyed first. CreateLabel appends to labelTexts, and
        // the loops below index it from 0 to 3.
        CleanupButtons();

        boostButtonCovered.gameObject.SetActive(true);
        boostButtonPressed.gameObject.SetActive(false);
        boostButtonUnpressed.gameObject.SetActive(false);
        nextLevelText.SetActive(false);

        solveButton.interactable = false;
        enableBoostPhase = false;

        StartCoroutine(ResetBoostRing());

        // Every label takes the smallest resizeTextMaxSize among the four, so the row labels share
        // one font-size ceiling. 256 is only the starting value for the minimum.
        int minTextSize = 256;
        for (int i = 0; i < NUM_COLORS; i++) {
            CreateLabel(-1, i, colorLabel);
            minTextSize = Math.Min(minTextSize, labelTexts[i].resizeTextMaxSize);
        }

        for (int i = 0; i < NUM_COLORS; i++) {
            labelTexts[i].resizeTextMaxSize = minTextSize;
        }

        // The board is chosen by task condition and round. Rounds 1 to 3 load stored boards (texts
        // 0 to 2 when colocated, 3 to 5 when separated), the tutorial always loads stored board 0,
        // and any later round or other task gets a generated board.
        if (crmPipesTask.loadColocatedBoards()) { // isColocated
            //load boards in colocated condition
            if (roundCnt == 0) {
                pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
                Debug.Log("Loaded Random Path");

            } else if (roundCnt == 1) {
                pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[0].text, boardLevelsCorrect[0].text, boardLevelsCurrent[0].text); ;
                Debug.Log("Loaded Short Path");

            } else if (roundCnt == 2) {
                pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[1].text, boardLevelsCorrect[1].text, boardLevelsCurrent[1].text); ;
                Debug.Log("Loaded Medium Path");

            } else if (roundCnt == 3) {
                pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[2].text, boardLevelsCorrect[2].text, boardLevelsCurrent[2].text); ;
                Debug.Log("Loaded Long Path");

            } else {
                pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
                Debug.Log("Loaded Random Path");
            }

        } else if (crmPipesTask.loadSeparatedBoards()) { // !isColocated
            //load boards in separated condition
            if (roundCnt == 0) {
                pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
                Debug.Log("Loaded Random Path");
            } else if (roundCnt == 1) {
                pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[3].text, boardLevelsCorrect[3].text, boardLevelsCurrent[3].text); ;
                Debug.Log("Loaded Seperated Easy Path");
            } else if (roundCnt == 2) {
                pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[4].text, boardLevelsCorrect[4].text, boardLevelsCurrent[4].text); ;
                Debug.Log("Loaded Seperated Medium Path");
            } else if (roundCnt == 3) {
                pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[5].text, boardLevelsCorrect[5].text, boardLevelsCurrent[5].text); ;
                Debug.Log("Loaded Seperated Long Path");
            } else {
                pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
                Debug.Log("Loaded Random Path");
            }

        } else if (crmPipesTask.doTutorialRace()) { // do tutorial race
            pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[0].text, boardLevelsCorrect[0].text, boardLevelsCurrent[0].text); ;
            Debug.Log("Loaded Short Path");

        } else { // load random board
            pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
            Debug.Log("Loaded Random Path");
        }

        //Calculate gap for one move, given racer start and finish line
        PipesScorer.CalcMove(finishLinePos.y, origCharliePos.y);

        //Static means all this is being done at instant creation
        charlieRacer.GetComponent<RectTransform>().localPosition = origCharliePos;
        tigerRacer.GetComponent<RectTransform>().localPosition = origTigerPos;
        baronRacer.GetComponent<RectTransform>().localPosition = origBaronPos;

        PipesScorer.pipeGrid = pipeGrid;
        PipesScorer.score = 0;
        UpdateStreakAndRacers();
        for (int i = 0; i < NUM_BUTTONS; i++) {
            CreateButton(i, ukPipe);
        }

        // For example, a path of 6 cells with no clues or errors gives 12. UpdateScore recomputes
        // this same value, clamped at 0, whenever clues or errors change.
        calcScore = (pipeGrid.CorrectPathLength * 2) - numClues - numErrors;
        UpdateScore();
        // The number of hint answers needed this round. Each non-solving click lowers it, and it
        // reaching 0 is one way to open the boost phase.
        requiredHintsRemaining = PipesScorer.ExpectedMovesNeeded();

        gridNum++;
        gridTrialNum = 0;

        LogTrial("NewGrid", new JsonObject {
            { "SolvedGrid", pipeGrid.CorrectGridJson },
            { "Correct", pipeGrid.CellCorrectJson }
        });

        if (enableExhaustiveLogging) {
            SpatialReleaseLogManager.LogPipesStartNewGrid(Epoch.Time, pipeGrid.CorrectGridJson, pipeGrid.CellCorrectJson);
        }

        // SetNextTrial must run before SaveStimulus below, because that call reads the
        // correctButton it picks. This needs at least one path cell that is not yet Correct.
        SetNextTrial();

        if (crmPipesTask.enableDistractors()) {
            distractionTaskEngine.FinishDistraction();
            distractionTaskEngine.SaveStimulus(
                spatialReleaseStim.GetTargetColor(),
                spatialReleaseStim.GetTargetNumber(),
                pipeButtons[correctButton].gameObject,
                correctButton);
            distractionTaskEngine.isBoostPhaseEnabled = false;
        }
    }

    /// <summary>
    /// Destroys every object in the static DistractionTaskEngine.distractionObjects list, so
    /// distraction leftovers from a previous run do not stay on screen.
    /// </summary>
    private void CleanDistractions() {
        foreach (GameObject disObj in DistractionTaskEngine.distractionObjects) {
            Destroy(disObj);
        }
    }

	// Cleans up after the assessment has been completed
	private void FinishTask() {
		JsonArray data = assessment.PopulateOutputs(scriptContext);
         
        LogTrial("NewGrid", new JsonObject(){
                          { "SolvedGrid", pipeGrid.CorrectGridJson },
                          { "Correct", pipeGrid.CellCorrectJson }});

        LogManager.LogAssessment(assessmentName, taskStartTime, data, scriptContext.Serialize(), null);

        if (enableExhaustiveLogging) {
            SpatialReleaseLogManager.LogPipesNewGrid(Epoch.Time, pipeGrid.CorrectGridJson, pipeGrid.CellCorrectJson);
            SpatialReleaseLogManager.LogPipesFinishRunDate(DateTime.Now.ToString(), Epoch.Time);
        }
        // Saves the PlayerData to PlayerPrefs
        PlayerData.Save();

        if (isColocated) {
            isColocated = false;
        }
        else {
            isColocated = true;
        }

        if(quitting) {
			quitting = false;
			BatteryManager.AbortBattery();
		}
		else {
			BatteryManager.AdvanceBatteryStage();
		}
	}

	// Labels the board
	private void CreateLabel(int valueIndex, int colorIndex, GameObject prefab) {
		GameObject currObj = Instantiate(prefab, gridPanel.transform);
		Text currText = currObj.GetComponent<Text>();
		labelTexts.Add(currText);
		//Set to empty text proir to running through the update method. If left null, it will default to '.'
		currText.text = "";
		SetRectTransform(currObj, colorIndex, valueIndex);
	}

	// Creates a button out of the given prefab
	private void CreateButton(int buttonIndex, GameObject prefab) {
        // Item1 is the number column (0 to 7) and Item2 the color row (0 to 3). The numbers are
        // shown one higher, so column 0 reads "1".
        var valueColor = pipeGrid.SeparateIndex(buttonIndex);
        int value = valueColor.Item1;
        int color = valueColor.Item2;

        GameObject currObj = Instantiate(prefab, gridPanel.transform);
		Button currButton = currObj.GetComponent<Button>();
		pipeButtons[buttonIndex] = currButton;
		SetRectTransform(currObj, color, value);

		Image currImage = currObj.GetComponentInChildren<Image>();
		currImage.color = (prefab == ukPipe ? new Color(1, 1, 1, 1) : Color.white);
		pipeButtonEnabledColor[buttonIndex] = currImage.color;
        var colorBlock = currButton.colors;
        colorBlock.disabledColor = new Color(BOOST_LEVEL, BOOST_LEVEL, BOOST_LEVEL, 1);
        currButton.colors = colorBlock;

        Text currText = currObj.GetComponentInChildren<Text>();
		currText.color = colorInfo[color].Color;
		currText.text = (value + 1).ToString();
		currText.enabled = true;

        if (currObj.GetComponentInChildren<Animator>() != null)
        {
            currObj.GetComponentInChildren<Animator>().enabled = false;
        }

		// The lambda captures the method parameter buttonIndex, so each button reports its own
		// index even though the buttons are created in a loop.
		currButton.onClick.AddListener(()=>PipeButtonClicked(buttonIndex));
	}

	// Set the rectTransform of the button
	private void SetRectTransform(GameObject obj, int color, int value) {
		RectTransform rectTransform = obj.GetComponent<RectTransform>();

		if(value == -1) {
			rectTransform.sizeDelta = new Vector2(buttonSize * 2, buttonSize);
			rectTransform.anchoredPosition = new Vector2(-buttonSize, buttonSize * (NUM_COLORS - color + 0.5f));
		}
		else {
			rectTransform.sizeDelta = new Vector2(buttonSize, buttonSize);
			rectTransform.anchoredPosition = new Vector2(buttonSize * (value + 0.5f), buttonSize * (NUM_COLORS - color + 0.5f));
		}
	}

    //Destroy all buttons
    private void CleanupButtons() {
        foreach (Text labelText in labelTexts) {
            Destroy(labelText.gameObject);
        }

        labelTexts.Clear();

        for (int i = 0; i < NUM_BUTTONS; i++) {
            if (pipeButtons[i] != null) {
                Destroy(pipeButtons[i].gameObject);
                pipeButtons[i] = null;
            }
        }
    }

    // Called whenever any pipe button is pressed
    private void PipeButtonClicked(int buttonIndex) {
        // Clicks are ignored except after playback (a scored answer) or during the boost Solving
        // phase.
        if (listenState != ListenState.FinishedPlaying && listenState != ListenState.Solving) {
            return;
        }
        listenButtonPressed.gameObject.SetActive(false);
        listenButtonUnpressed.color = new Color(1, 1, 1, 1);

        GetCurrentRacerPositions();

        bool isSolving = (listenState == ListenState.Solving);

        if (isSolving) {
            solvePressesRemaining--;
        }
        else {
            // Non-solving clicks use up one required hint, never going below 0, and stop the audio
            // timer when it is enabled.
            if (requiredHintsRemaining > 0) {
                requiredHintsRemaining--;

                if(crmPipesTask.enableAudioTimer()) {
                    audioTimerAnimator.SetBool(IS_AUDIO_TIMER_ON, false);
                    audioTimerAnimator.SetBool(IS_AUDIO_TIMER_DONE, true);
                }
            }
        }

        Vector3 pipePosition = pipeButtons[buttonIndex].gameObject.transform.position;
        SpaceRacePipeType correctPipe = pipeGrid.CurrentGrid[buttonIndex];

        // When a synchronized distraction was answered correctly, the distraction engine is given
        // the current target. This must happen before correctButton is cleared below and before
        // the clicked button is destroyed.
        if(crmPipesTask.enableDistractors() && distractionTaskEngine.isDistractionCorrect && crmPipesTask.enableDistractionSynchronization()) {
            distractionTaskEngine.SaveStimulus(
                spatialReleaseStim.GetTargetColor(),
                spatialReleaseStim.GetTargetNumber(),
                pipeButtons[correctButton].gameObject,
                correctButton);
            distractionTaskEngine.isDistractionCorrect = false;
        }

        // The clicked button is destroyed here and recreated further down with the prefab for its
        // new pipe type.
        Destroy(pipeButtons[buttonIndex].gameObject);
        pipeButtons[buttonIndex] = null;

        var valueColor = pipeGrid.SeparateIndex(buttonIndex);
        SelectionNumber selectionNumber = (SelectionNumber)valueColor.Item1;
        SelectionColor selectionColor = (SelectionColor)valueColor.Item2;

        bool wasTrial = false;
        bool becameRegular = false;

        // correctButton is -1 when SetNextTrial found no path cell left to target. Such a click
        // still rotates the cell but is neither logged as a trial nor sent to the algorithm.
        if (listenState == ListenState.FinishedPlaying) {
            if (correctButton != -1) {
                bool isCorrect = buttonIndex == correctButton;
                SpatialReleaseTrackInfo targetInfo = spatialReleaseStim.GetTargetTrackInfo();
                SpatialReleaseTrackInfo maskerAInfo = spatialReleaseStim.GetTargetMaskerAInfo();
                SpatialReleaseTrackInfo maskerBInfo = spatialReleaseStim.GetTargetMaskerBInfo();

                LogTrial("Trial", new JsonObject() {
                    { "Trial", trialNum },
                    { "Grid", gridNum },
                    { "GridTrial", gridTrialNum },
                    { "TargetColor", targetInfo.color.ToString() },
                    { "TargetNumber", targetInfo.number.ToString() },
                    { "MaskerAColor", maskerAInfo.color.ToString() },
                    { "MaskerANumber", maskerAInfo.number.ToString() },
                    { "MaskerBColor", maskerBInfo.color.ToString() },
                    { "MaskerBNumber", maskerBInfo.number.ToString() },
                    { "ResponseColor", selectionColor.ToString() },
                    { "ResponseNumber", selectionNumber.ToString() },
                    { "CorrectResponse", isCorrect },
                    { "PresentationTime", presentationTime },
                    { "ResponseTime", Epoch.Time },
                    { "Parameters", assessment.GetLoggedParameters() },
                    { "AlgorithmMetaData", algorithm.GetTrialMetaData() },
                    { "TargetInfo", targetInfo.Serialize() },
                    { "MaskerAInfo", maskerAInfo.Serialize() },
                    { "MaskerBInfo", maskerBInfo.Serialize() },
                });

                if (enableExhaustiveLogging) {
                    SpatialReleaseLogManager.LogPipesTrial(
                        Epoch.Time, trialNum, gridNum, gridTrialNum, selectionColor, selectionNumber, isCorrect, Epoch.Time, presentationTime,
                        assessment.GetLoggedParameters(), algorithm.GetTrialMetaData());
                }

                // wasTrial is true only for a correct scored answer. It selects the Rotated180
                // outcomes in the state switch below.
                wasTrial = isCorrect;
                algorithm.SubmitTrialResult(isCorrect);

                trialNum++;
                gridTrialNum++;

                // The algorithm's completion is latched, so the thresholds are computed and logged
                // only the first time IsDone reports true.
                if (!algorithmDone && algorithm.IsDone()) {
                    Debug.Log("Algorithm done!");
                    JsonArray thresholds = assessment.PopulateOutputs(scriptContext);
                    LogTrial("AlgorithmComplete", new JsonObject() {
                            {  "Thresholds", thresholds  }});

                    if (enableExhaustiveLogging) {
                        SpatialReleaseLogManager.LogPipesAlgorithmComplete(thresholds);
                    }

                   algorithmDone = true;
                }

                // A wrong answer always adds an error, and lowers the streak by one only when it
                // is above 0, so the streak never goes negative.
                if (!isCorrect) {
                    if (streakCnt <= 0) { //won't go to effective levels 
                        numErrors++;
                        UpdateScore();
                    }
                    else {
                        numErrors++;
                        streakCnt--;
                        UpdateScore();
                    }

                    incorrectCharlieAnswerParticleEffect.transform.position = pipePosition;
                    incorrectCharlieAnswerParticleEffect.GetComponentInChildren<ParticleSystem>().Play();

                }
                else {
                    // The streak rises only while it is 2 or less, so it tops out at 3. correctCnt
                    // has no cap and later sizes the boost effects.
                    if (streakCnt <= 2) {//streak max is at 3
                        streakCnt++;
                    }
                    correctCnt++;

                    correctCharlieAnswerParticleEffect.transform.position = pipePosition;
                    correctCharlieAnswerParticleEffect.GetComponentInChildren<ParticleSystem>().Play();

                    StartCoroutine(AnimateBoostWire(pipePosition, selectionColor));
                }

                //Raise players scores
                PipesScorer.Score(buttonIndex);
                UpdateStreakAndRacers();
                

                correctButton = -1;
            }            
            incorrectButton0 = -1;
            incorrectButton1 = -1; 
        }

        // LR and TB are the straight pipes. Their transitions below differ from the corner pipes.
        bool isPipeLR_TB = pipeGrid.CorrectGrid[buttonIndex] == SpaceRacePipeType.LR ||
                    pipeGrid.CorrectGrid[buttonIndex] == SpaceRacePipeType.TB;

        // Advances the cell's rotation state per click. A first reveal of a path cell becomes
        // Correct if the current type already matches, or Rotated180 after a correct trial. A
        // straight pipe becomes Rotated90; otherwise the state comes from the type difference.
        // Off-path cells become Rotated90.
        switch (pipeGrid.CellState[buttonIndex]) {
            case SpaceRacePipeState.Unrevealed:
                Debug.Log(wasTrial);
                if (pipeGrid.CellCorrect[buttonIndex]) {
                    Debug.Log(pipeGrid.CorrectGrid[buttonIndex] + ":" + pipeGrid.CurrentGrid[buttonIndex]);
                    if (pipeGrid.CurrentGrid[buttonIndex] == pipeGrid.CorrectGrid[buttonIndex]) {
                        pipeGrid.CellState[buttonIndex] = (wasTrial ? SpaceRacePipeState.Rotated180 : SpaceRacePipeState.Correct);
                    }
                    else if (isPipeLR_TB) {
                        pipeGrid.CellState[buttonIndex] = SpaceRacePipeState.Rotated90;
                    }
                    else {
                        // The difference of the enum values, with non-positive results wrapped by
                        // adding 4. For example, correct 1 and current 3 give -2, which becomes 2.
                        // Correct 2 and current 3 give -1, which becomes 3. Equal types were
                        // handled above, so 0 cannot occur here.
                        var rotation = (int)pipeGrid.CorrectGrid[buttonIndex] - (int)pipeGrid.CurrentGrid[buttonIndex];
                        rotation = (rotation > 0 ? rotation : 4 + rotation);
                        pipeGrid.CellState[buttonIndex] = (SpaceRacePipeState)rotation;
                    }
                }
                else {
                    pipeGrid.CellState[buttonIndex] = SpaceRacePipeState.Rotated90;
                }

                becameRegular = true;
                break;

            case SpaceRacePipeState.Rotated180:
                pipeGrid.CellState[buttonIndex] = (wasTrial ? SpaceRacePipeState.Rotated180 : SpaceRacePipeState.Correct);
                break;

            case SpaceRacePipeState.Rotated90:
                pipeGrid.CellState[buttonIndex] = SpaceRacePipeState.Correct;
                break;

            case SpaceRacePipeState.Rotated270:
                pipeGrid.CellState[buttonIndex] = (wasTrial || isPipeLR_TB ? SpaceRacePipeState.Rotated180 : SpaceRacePipeState.Rotated90);
                break;

            case SpaceRacePipeState.Correct:
                if (wasTrial) {
                    Debug.LogError("Hint was to press an already correct button!");
                }
                // Clicking an already Correct cell leaves a straight pipe Correct, but turns a
                // corner pipe to Rotated270.
                pipeGrid.CellState[buttonIndex] = (isPipeLR_TB ? SpaceRacePipeState.Correct : SpaceRacePipeState.Rotated270);
                break;
        }

        // The displayed type is derived from the correct type and the new state. CurrentGrid is
        // kept in step so later clicks and IsGridComplete see the new orientation.
        SpaceRacePipeType pipeType = SpaceRacePipeGrid.RotatePipe(pipeGrid.CorrectGrid[buttonIndex], pipeGrid.CellState[buttonIndex]);
        pipeGrid.CurrentGrid[buttonIndex] = pipeType;

        CreateButton(buttonIndex, pipeTypePrefabs[(int)pipeType]);

        //create animation effect
        if (becameRegular == true) {
            
            GameObject unrevPipe1 = Instantiate(ukPipe, gridPanel.transform);
            var unrevPipeValColor = pipeGrid.SeparateIndex(buttonIndex);
            int unrevPipe1_value = unrevPipeValColor.Item1;
            int unrevPipe1_color = unrevPipeValColor.Item2;

            SetRectTransform(unrevPipe1, unrevPipe1_color, unrevPipe1_value);
            if (unrevPipe1.GetComponentInChildren<Animator>() != null) {
                unrevPipe1.GetComponentInChildren<Animator>().enabled = false;
            }
            
            StartCoroutine(AnimateUnrevealedTile(unrevPipe1));
        }
        else {
            GameObject revealedPipe = null;
            
            pipeButtons[buttonIndex].gameObject.SetActive(false);

            // correctPipe was read from CurrentGrid before the rotation, so this copy shows the
            // old orientation.
            switch (correctPipe) {
                case SpaceRacePipeType.LT:
                    revealedPipe = Instantiate(ltPipe, gridPanel.transform);
                    break;
                case SpaceRacePipeType.RT:
                    revealedPipe = Instantiate(rtPipe, gridPanel.transform);
                    break;
                case SpaceRacePipeType.RB:
                    revealedPipe = Instantiate(rbPipe, gridPanel.transform);
                    break;
                case SpaceRacePipeType.LB:
                    revealedPipe = Instantiate(lbPipe, gridPanel.transform);
                    break;
                case SpaceRacePipeType.LR:
                    revealedPipe = Instantiate(lrPipe, gridPanel.transform);
                    break;
                case SpaceRacePipeType.TB:
                    revealedPipe = Instantiate(tbPipe, gridPanel.transform);
                    break;
            }

            var revealPipeValColor = pipeGrid.SeparateIndex(buttonIndex);
            int revealedPipe_value = revealPipeValColor.Item1;
            int revealedPipe_color = revealPipeValColor.Item2;
            SetRectTransform(revealedPipe, revealedPipe_color, revealedPipe_value);

            StartCoroutine(AnimateRevealedTile(revealedPipe, buttonIndex));
        }

        List<int> pipeIndices;
        // pipeIndices receives the path cells; they get the filled sprites when the grid is
        // complete.
        bool gridComplete = pipeGrid.IsGridComplete(out pipeIndices);
        bool gameOver = false;
        bool isGridFail = false;

        if (gridComplete && pipeIndices != null) {
            foreach (int pipeIndex in pipeIndices) {
                SpaceRacePipeType currentType = pipeGrid.CurrentGrid[pipeIndex];
                switch (currentType) {
                    case SpaceRacePipeType.LR:
                    case SpaceRacePipeType.TB:
                        pipeButtons[pipeIndex].GetComponentInChildren<Image>(true).sprite = filledHPipe;
                        break;
                    case SpaceRacePipeType.LT:
                    case SpaceRacePipeType.LB:
                    case SpaceRacePipeType.RT:
                    case SpaceRacePipeType.RB:
                        pipeButtons[pipeIndex].GetComponentInChildren<Image>(true).sprite = filledLPipe;
                        break;
                }
            }

            // A completed grid sends the player's racer to 30 units past the finish line while the
            // rivals stay put.
            racerMovementScript.AssignVectors(charlieCurrPos, tigerCurrPos, baronCurrPos, new Vector3(charlieCurrPos.x, finishLinePos.y + 30, charlieCurrPos.z), tigerCurrPos, baronCurrPos);
            racerMovementScript.UpdateRaceProgress();
            gameOver = true;
        }
        else {
            //If tiger or baron finish on their own
            if (tigerCurrPos.y + 50 >= finishLinePos.y || baronCurrPos.y + 50 >= finishLinePos.y) {
                currentScore = 0;
                isGridFail = true;
                gameOver = true;
            }
                //If charlie finishes on his own (using boost)
            else if (charlieCurrPos.y >= finishLinePos.y + 50) {
                gameOver = true;
            }
            else if (isSolving && solvePressesRemaining <= 0) {
                currentScore = 0;
                isGridFail = true;
                gameOver = true;

                racerMovementScript.AssignVectors(charlieCurrPos, tigerCurrPos, baronCurrPos, charlieCurrPos, new Vector3(tigerCurrPos.x, finishLinePos.y, tigerCurrPos.z), new Vector3(baronCurrPos.x, finishLinePos.y, baronCurrPos.z));
                racerMovementScript.UpdateRaceProgress();
            }
            else if (!isSolving && crmPipesTask.enableDistractionSynchronization() && crmPipesTask.enableDistractors()) {
                distractionTaskEngine.StartDistraction();
                SetState(ListenState.DistractionPlaying);
            }
            else if (!isSolving && !enableBoostPhase && !crmPipesTask.enableDistractors()) {//!enableDistractors
                SetNextTrial();
            }
        }

        // Every end of a grid logs its result, shows the uncovered boost button, and starts the
        // lost, won-all or won-race dialogue. Each branch sets isDistractionFinished, so Update
        // moves to Complete when the dialogue ends.
        if (gameOver) {
            LogTrial("GridComplete", new JsonObject {
                        { "GridSolved", !isGridFail }
                    });
            if (enableExhaustiveLogging) {
                SpatialReleaseLogManager.LogPipesGridComplete(Epoch.Time, !isGridFail);
            }

            SetState(isGridFail ? ListenState.ShowingFailedState : ListenState.ShowingSolvedState);
            boostButtonCovered.gameObject.SetActive(false);
            boostButtonPressed.gameObject.SetActive(false);
            boostButtonUnpressed.gameObject.SetActive(true);
            if (isGridFail) {
                enableBoostPhase = false;
                distractionTaskEngine.isDistractionFinished = true;
                dialogueTriggerLostRace.TriggerDialogue(tutorialStageInfo);
                      
            }
            else if (roundCnt >= crmPipesTask.GetNumberOfRaces() || algorithmDone) {
                enableBoostPhase = false;
                distractionTaskEngine.isDistractionFinished = true;
                dialogueTriggerWonAllRaces.TriggerDialogue(tutorialStageInfo);
             
            }
            else {
                enableBoostPhase = false;
                distractionTaskEngine.isDistractionFinished = true;
                dialogueTriggerWonRace.TriggerDialogue(tutorialStageInfo);
                
            }
        
            if (enableExhaustiveLogging)
            {
                SpatialReleaseLogManager.LogPipesFinishRoundDate(DateTime.Now.ToString(), Epoch.Time);
            }
        }
    }

    /// <summary>
    /// Plays the two-stage boost wire effect from the clicked pipe. Stage 1's lifetime is the
    /// horizontal gap over a speed of 40, so a 200-unit gap gives 5 seconds. After 1 second, stage
    /// 2 starts at the pipe's row height with a lifetime set by row color. After another second,
    /// the ring animation starts.
    /// </summary>
    private IEnumerator AnimateBoostWire(Vector3 pipePosition, SelectionColor rowPos) {
        //Wire animation, placing particle system from the current racer position useing particle force field,
        //looping from current racer position until it hits goal
        float xDiff = boostWireImage.transform.position.x - pipePosition.x;
        float wireSpeed = 40.0F;

        var boostWireCorrectPromptStage1ParticleEffectMain = boostWireCorrectPromptStage1ParticleEffect.GetComponent<ParticleSystem>().main;
        var boostWireEffectStage2Main = boostWireCorrectPromptStage2ParticleEffect.GetComponent<ParticleSystem>().main;
        boostWireCorrectPromptStage1ParticleEffectMain.startLifetime = xDiff / wireSpeed;

        boostWireCorrectPromptStage1ParticleEffect.transform.position = pipePosition;
        boostWireCorrectPromptStage1ParticleEffect.GetComponent<ParticleSystem>().Play();
        
        yield return new WaitForSeconds(1.0F);
        Vector3 tempVector = boostWireCorrectPromptStage2ParticleEffect.transform.position;
        tempVector.y = pipePosition.y;

        boostWireCorrectPromptStage2ParticleEffect.transform.position = tempVector;

        switch (rowPos) {
            case SelectionColor.Blue:
                boostWireEffectStage2Main.startLifetime = 1.5F;
                break;
            case SelectionColor.Red:
                boostWireEffectStage2Main.startLifetime = 1F;
                break;
            case SelectionColor.White:
                boostWireEffectStage2Main.startLifetime = 0.75F;
                break;
            case SelectionColor.Green:
                boostWireEffectStage2Main.startLifetime = 0.25F;
                break;
        }

        boostWireCorrectPromptStage2ParticleEffect.GetComponent<ParticleSystem>().Play();
        yield return new WaitForSeconds(1.0F);

        //Next stage for animating boost ring to goal, compress ring radius by fill amount then cut back off 
        StartCoroutine(AnimateBoostRingDelay());
    }

    /// <summary>
    /// Sets the ring lifetime to correctCnt / 12 (for example, 3 correct give 0.25), plays it for
    /// 0.75 seconds, then pauses it so the ring holds that size.
    /// </summary>
    private IEnumerator AnimateBoostRingDelay() {
        boostRingParticleEffect.GetComponent<ParticleSystem>().Play();

        //Decrease duration of starting lifetime of the boost ring particles, the in-game timer that controls the particles size decreasing (the smaller the lifetime goes)
        boostRingParticleEffectMain.startLifetime = correctCnt / BOOST_METER_FILL_AMOUNT_FACTOR;

        yield return new WaitForSeconds(0.75F);
        boostRingParticleEffect.GetComponent<ParticleSystem>().Pause();
    }

    /// <summary>
    /// Zeroes the ring lifetime and pauses it after 1.25 seconds, giving each new round an empty
    /// ring.
    /// </summary>
    private IEnumerator ResetBoostRing() {
        boostRingParticleEffect.GetComponent<ParticleSystem>().Play();

        //Decrease duration of starting lifetime of the boost ring particles, the in-game timer that controls the particles size decreasing (the smaller the lifetime goes)
        boostRingParticleEffectMain.startLifetime = 0.0F;

        yield return new WaitForSeconds(1.25F);
        boostRingParticleEffect.GetComponent<ParticleSystem>().Pause();
    }

    /// <summary>
    /// A 0.75-second animation for a temporary tile, with its number removed first. In the first
    /// 0.25 s it grows and turns toward 180 degrees, from 0.25 to 0.5 s it shrinks, and from 0.25 s
    /// on its height collapses toward 0. The tile is then destroyed.
    /// </summary>
    private IEnumerator AnimateUnrevealedTile(GameObject animatedTile) {
        float animationStep = 0;
        var sizeTile = animatedTile.GetComponent<RectTransform>().sizeDelta;
        var positionTile = animatedTile.GetComponent<RectTransform>().anchoredPosition;
        var rotationTile = animatedTile.GetComponent<RectTransform>().rotation;
        Destroy(animatedTile.GetComponentInChildren<Text>());

        while (animationStep < 0.75) {

            animationStep += Time.deltaTime;

            if (animationStep < 0.25) {
                animatedTile.GetComponent<RectTransform>().localScale += Vector3.one * Time.deltaTime * 1.05f;
                animatedTile.GetComponent<RectTransform>().rotation = Quaternion.Lerp(rotationTile, Quaternion.Euler(new Vector3(0, 0, 180)), animationStep / 0.475f);
            }

            if (animationStep >= 0.25 && animationStep < 0.5) {
                animatedTile.GetComponent<RectTransform>().localScale -= Vector3.one * Time.deltaTime * 1.05f;
            }

            if (animationStep >= 0.25 && animationStep < 0.75) {
                animatedTile.GetComponent<RectTransform>().sizeDelta = Vector2.Lerp(sizeTile, new Vector2(sizeTile.x, 0), animationStep);
                animatedTile.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(positionTile, new Vector2(positionTile.x, positionTile.y), animationStep);

            }

            // The tile is advanced once per frame. Each step is scaled by Time.deltaTime, so the
            // length depends on time, not frame rate.
            yield return new WaitForEndOfFrame();
        }
        Destroy(animatedTile);
    }

    /// <summary>
    /// A 0.5-second spin: the tile grows while turning for the first 0.25 s, then shrinks. After
    /// that the temporary copy is destroyed and the real button hidden in PipeButtonClicked is
    /// shown again. That button must still exist when the animation ends.
    /// </summary>
    private IEnumerator AnimateRevealedTile(GameObject animatedTile, int animatedTileIndex) {
        float animationStep = 0.0F;
        var tileRotation = animatedTile.GetComponent<RectTransform>().rotation;
        Destroy(animatedTile.GetComponentInChildren<Text>());

        while (animationStep < 0.5) {
             
            if (animationStep < 0.25F) {
                animatedTile.GetComponent<RectTransform>().localScale += Vector3.one * Time.deltaTime * 1.1F;
                animatedTile.GetComponent<RectTransform>().rotation = Quaternion.Lerp(tileRotation, Quaternion.Euler(new Vector3(0, 0, 180)), animationStep / 0.5F);
            }

            if (animationStep >= 0.25F && animationStep < 0.5F) {
                animatedTile.GetComponent<RectTransform>().localScale -= Vector3.one * Time.deltaTime * 1.1F;
            }

            animationStep += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        Destroy(animatedTile);
        pipeButtons[animatedTileIndex].gameObject.SetActive(true);
    }
	    
    /// <summary>
    /// currentScore is clamped at 0. The score text shows requiredHintsRemaining, not currentScore,
    /// as two digits; for example, 5 shows as "05".
    /// </summary>
    private void UpdateScore() {
		currentScore = Math.Max(0, (pipeGrid.CorrectPathLength * 2) - numClues - numErrors);

		if(scoreText != null) {
			scoreText.text = string.Format("{0:00}", requiredHintsRemaining);
		}
	}

	/// <summary>
	/// Colors the three streak trails and the pipe glow by the current streak, then asks
	/// RacerMovement to move each racer from its current position by a streak-adjusted amount from
	/// PipesScorer.
	/// </summary>
	private void UpdateStreakAndRacers() {
		//Create care's color based on streak
		Color noneC = new Color(1, 0, 0, 1);
		Color oneC = new Color(1, 0.5F, 0, 1);
		Color twoC = new Color(1, 0.5F, 0.5F, 1);
		Color threeC = new Color(0, 0.35F, 1, 1);

		var charlieFrom = charlieRacer.GetComponent<RectTransform>().localPosition;
		var tigerFrom = tigerRacer.GetComponent<RectTransform>().localPosition;
		var baronFrom = baronRacer.GetComponent<RectTransform>().localPosition;

		Vector3 charlieTo = charlieRacer.GetComponent<RectTransform>().localPosition;
		Vector3 tigerTo = tigerRacer.GetComponent<RectTransform>().localPosition;
		Vector3 baronTo = baronRacer.GetComponent<RectTransform>().localPosition;

		var streakChan0 = streakEffectCharlie.GetComponent<ParticleSystem>().main;
		var streakChan1 = streakEffectTiger.GetComponent<ParticleSystem>().main;
		var streakChan2 = streakEffectBaron.GetComponent<ParticleSystem>().main;

		float noneLifetime = 0.4F;
		float oneLifetime = 0.5F;
		float twoLifetime = 1.2F;

		float threeLifetime = 1.5F;

		float moveAmtC = 0;
		float moveAmtT = 0;
		float moveAmtB = 0;

		//Charlie untouched, tiger/baron decrease
		moveAmtC = PipesScorer.CalcMove();
		// When PipesScorer's move is below -1, the player's move is replaced by its absolute value
		// divided by DistractorChange.
		if (moveAmtC < -1)
		{
			moveAmtC = Math.Abs(PipesScorer.CalcMove()) / PipesScorer.DistractorChange();
		}
		//Tiger untouched, tiger/baron increase
		moveAmtT = PipesScorer.CalcMove(PipesScorer.DistractorChange());
		moveAmtB = PipesScorer.CalcMove(PipesScorer.DistractorChange());

		// A higher streak gives the player's trail the stronger colors and the rivals' trails the
		// weaker ones. Each case adds 3 × streak to the player's move and takes 1 × streak from
		// each rival's. For example, streak 2 adds 6 and subtracts 2.
		switch (streakCnt) {
			case 0:
				streakChan0.startColor = noneC;
				streakChan0.startLifetime = noneLifetime;
				streakChan1.startColor = threeC;
				streakChan1.startLifetime = threeLifetime;
				streakChan2.startColor = threeC;
				streakChan2.startLifetime = threeLifetime;

				//Charlie decrease tiger/baron increase
				moveAmtC += (3 * streakCnt);
				moveAmtT -= (1 * streakCnt);
				moveAmtB -= (1 * streakCnt);

				pipeGlowEffect.SetColor("_EmissionColor", new Color(1, 0, 0, 1));
				break;
			case 1:
				streakChan0.startColor = oneC;
				streakChan0.startLifetime = oneLifetime;
				streakChan1.startColor = twoC;
				streakChan1.startLifetime = twoLifetime;
				streakChan2.startColor = twoC;
				streakChan2.startLifetime = twoLifetime;

				//Charlie decrease tiger/baron increase
				moveAmtC += (3 * streakCnt);
				moveAmtT -= (1 * streakCnt);
				moveAmtB -= (1 * streakCnt);

				pipeGlowEffect.SetColor("_EmissionColor", new Color(1, .5F, 0, 1));
				break;
			case 2:
				streakChan0.startColor = twoC;
				streakChan0.startLifetime = twoLifetime;
				streakChan1.startColor = oneC;
				streakChan1.startLifetime = oneLifetime;
				streakChan2.startColor = oneC;
				streakChan2.startLifetime = oneLifetime;

				//Charlie decrease tiger/baron increase
				moveAmtC += (3 * streakCnt);
				moveAmtT -= (1 * streakCnt);
				moveAmtB -= (1 * streakCnt);

				pipeGlowEffect.SetColor("_EmissionColor", new Color(1, .5F, .5F, 1));
				break;
			case 3:
				streakChan0.startColor = threeC;
				streakChan0.startLifetime = threeLifetime;
				streakChan1.startColor = noneC;
				streakChan1.startLifetime = noneLifetime;
				streakChan2.startColor = noneC;
				streakChan2.startLifetime = noneLifetime;

				//Charlie decrease tiger/baron increase
				moveAmtC += (3 * streakCnt);
				moveAmtT -= (1 * streakCnt);
				moveAmtB -= (1 * streakCnt);

				pipeGlowEffect.SetColor("_EmissionColor", new Color(0, 0.35F, 1, 1));
				break;
			default:
				//Want to return with blank racers
				if (listenState == ListenState.Initializing || listenState == ListenState.Complete) {
					streakChan0.startColor = noneC;
					streakChan0.startLifetime = noneLifetime;
					streakChan1.startColor = noneC;
					streakChan1.startLifetime = noneLifetime;
					streakChan2.startColor = noneC;
					streakChan2.startLifetime = noneLifetime;
					return;
				}
				break;
		}

		// The targets are the current local positions shifted only in y. The movement itself is
		// left to RacerMovement.
		charlieTo = new Vector3(charlieTo.x, charlieTo.y + moveAmtC, charlieTo.z);
		tigerTo = new Vector3(tigerTo.x, tigerTo.y + moveAmtB, tigerTo.z);
		baronTo = new Vector3(baronTo.x, baronTo.y + moveAmtT, baronTo.z);

		racerMovementScript.AssignVectors(charlieFrom, tigerFrom, baronFrom, charlieTo, tigerTo, baronTo);
		racerMovementScript.UpdateRaceProgress();

		return;
	}

    /// <summary>
    /// Snapshots the three racers' local positions into the shared static fields. The finish checks
    /// and RacerMovement targets read these fields, so they must be refreshed first.
    /// </summary>
    private void GetCurrentRacerPositions() {
        charlieCurrPos = charlieRacer.GetComponent<RectTransform>().localPosition;
        tigerCurrPos = tigerRacer.GetComponent<RectTransform>().localPosition;
        baronCurrPos = baronRacer.GetComponent<RectTransform>().localPosition;
    }

    /// <summary>
    /// Chooses the next trial: a random path cell not yet Correct becomes the target, and two
    /// distinct random cells among the off-path or already-Correct cells become the maskers. It
    /// builds the stimulus, returns to Initializing, and tells PipesScorer the choices.
    /// </summary>
    private void SetNextTrial() {
        //Gets two indexes that are unlit
        List<int> correctIndecies = Enumerable.Range(0, pipeGrid.CellCorrect.Length).Where(i => pipeGrid.CellCorrect[i] && pipeGrid.CellState[i] != SpaceRacePipeState.Correct).ToList();
        List<int> incorrectIndecies = Enumerable.Range(0, pipeGrid.CellCorrect.Length).Where(i => pipeGrid.CellCorrect[i] == false || pipeGrid.CellState[i] == SpaceRacePipeState.Correct).ToList();
        correctButton = -1;
        incorrectButton0 = -1;
        incorrectButton1 = -1;

        SelectionNumber correctSelNum = SelectionNumber.MAX;
        SelectionColor correctSelCol = SelectionColor.MAX;
        SelectionNumber incorrectSelNum0 = SelectionNumber.MAX;
        SelectionColor incorrectSelCol0 = SelectionColor.MAX;
        SelectionNumber incorrectSelNum1 = SelectionNumber.MAX;
        SelectionColor incorrectSelCol1 = SelectionColor.MAX;

        // When no path cell is left, correctButton stays -1 and the MAX enum values are passed to
        // the renderer. An empty masker list is handled the same way.
        if (correctIndecies.Count > 0)
        {
            var randomA = UnityEngine.Random.Range(0, correctIndecies.Count);
            correctButton = correctIndecies[randomA];
            var selNumCol = pipeGrid.SeparateIndex(correctButton);
            correctSelNum = (SelectionNumber)selNumCol.Item1;
            correctSelCol = (SelectionColor)selNumCol.Item2;
        }

        if (incorrectIndecies.Count > 0)
        {
            var randomB = UnityEngine.Random.Range(0, incorrectIndecies.Count);
            incorrectButton0 = incorrectIndecies[randomB];
            // Removing the first masker's index makes the second masker a different cell whenever
            // at least two candidates exist.
            incorrectIndecies.RemoveAt(randomB);
            var selNumCol = pipeGrid.SeparateIndex(incorrectButton0);
            incorrectSelNum0 = (SelectionNumber)selNumCol.Item1;
            incorrectSelCol0 = (SelectionColor)selNumCol.Item2;
        }

        if (incorrectIndecies.Count > 0)
        {
            var randomC = UnityEngine.Random.Range(0, incorrectIndecies.Count);
            incorrectButton1 = incorrectIndecies[randomC];
            var selNumCol = pipeGrid.SeparateIndex(incorrectButton1);
            incorrectSelNum1 = (SelectionNumber)selNumCol.Item1;
            incorrectSelCol1 = (SelectionColor)selNumCol.Item2;
        }

        Debug.Log(string.Format("Correct: {0}, {1}", correctSelNum, correctSelCol));
        Debug.Log(string.Format("Incorrect 0: {0}, {1}", incorrectSelNum0, incorrectSelCol0));
        Debug.Log(string.Format("Incorrect 1: {0}, {1}", incorrectSelNum1, incorrectSelCol1));

        spatialReleaseStim.SetTrialInfo(correctSelNum, correctSelCol,
                                            incorrectSelNum0, incorrectSelCol0,
                                            incorrectSelNum1, incorrectSelCol1);

        stim.BuildSet(trialSet);
        SetState(ListenState.Initializing);

        if (enableExhaustiveLogging) {
            SpatialReleaseLogManager.LogPipesTrialStimuli(
                Epoch.Time,
                trialNum,
                gridNum,
                gridTrialNum,
                spatialReleaseStim.GetTargetTrackInfo().Serialize(),
                spatialReleaseStim.GetTargetMaskerAInfo().Serialize(),
                spatialReleaseStim.GetTargetMaskerBInfo().Serialize(),
                spatialReleaseStim.GetTargetLevels(),
                spatialReleaseStim.GetMaskerALevels(),
                spatialReleaseStim.GetMaskerBLevels(),
                spatialReleaseStim.GetTargetSpatialOffset(),
                spatialReleaseStim.GetMaskerASpatialOffset(),
                spatialReleaseStim.GetMaskerBSpatialOffset(),
                assessment.GetLoggedParameters(),
                algorithm.GetTrialMetaData());
        }

        PipesScorer.TakeInputs(pipeGrid,
                correctSelNum, correctSelCol,
                incorrectSelNum0, incorrectSelCol0,
                incorrectSelNum1, incorrectSelCol1);

        // Without a listen button, playback starts by itself after the configured delay, as long
        // as the boost phase is not on.
        if (!enableListenButton && !enableBoostPhase) {
            StartCoroutine(DelayListenPressed());
        }
    }

    #region Button Interactions

    private void ListenButtonPlayAfterInitializing() {
        listenButtonAnimator.SetBool(IS_DONE_LISTENING, true);
        listenButton.gameObject.SetActive(true);
        listenButtonPressed.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called every frame while Playing. It restarts the flip animation and disables the flip
    /// Animator once normalizedTime reaches 1.
    /// </summary>
    private void ListenButtonPlaying() {
        listenButtonAnimator.SetBool(IS_PLAY_READY, true);
        listenButtonAnimator.SetBool(IS_LISTENING, false);
        listenButtonPressed.gameObject.SetActive(true);
        listenButtonUnpressed.color = new Color(1, 1, 1, 0);
        listenButtonFlipAnimator.enabled = true;
        listenButtonFlipAnimator.Play(FLIP_ANIMATION_NAME);
 
        if (listenButtonFlipAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            listenButtonFlipAnimator.enabled = false;
        }
    }

    private void ListenButtonAudioDone() {
        listenButtonAnimator.SetBool(IS_LISTENING, true);
        listenButtonAnimator.SetBool(IS_DONE_LISTENING, false);
        listenButtonAnimator.SetBool(IS_PLAY_READY, false);
    }
    
    /// <summary>
    /// Runs each frame while distractors are on. When the timer Animator flag is on, the timer
    /// fades to green and, if the audio timer is enabled, drains over 10 seconds. Image clamps
    /// fillAmount to 0..1, so the drain ends at exactly 0. It then resets and starts a synchronized
    /// distraction, or, outside the boost phase, picks the next trial.
    /// </summary>
    private void CheckAudioTimer()
    {
        if (audioTimerAnimator.GetBool(IS_AUDIO_TIMER_ON))
        {
            audioTimerImage.CrossFadeAlpha(2, 0.25F, false);
            audioTimerImage.CrossFadeColor(Color.green, 0.25F, false, true);

            if (crmPipesTask.enableAudioTimer())
            {
                audioTimerImage.fillAmount -= (1.0f / audioTimerSeconds) * Time.deltaTime;
                audioTimerSecondsRemaining -= Time.deltaTime;
            }
            
            // Whole seconds remaining. The % 60 leaves values under 10 unchanged.
            audioTimerText.text = Mathf.FloorToInt(audioTimerSecondsRemaining % 60).ToString();

            if (audioTimerImage.fillAmount == 0)
            {
                audioTimerImage.fillAmount = 1;
                audioTimerSecondsRemaining = audioTimerSeconds;
                audioTimerAnimator.SetBool(IS_AUDIO_TIMER_DONE, true);
                audioTimerAnimator.SetBool(IS_AUDIO_TIMER_ON, false);
                audioTimerImage.CrossFadeAlpha(0.45F, 0.25F, false);
                audioTimerImage.CrossFadeColor(Color.blue, 0.25F, false, true);

                //Push counting distraction
                if (crmPipesTask.enableDistractionSynchronization()){
                    distractionTaskEngine.StartDistraction();
                    SetState(ListenState.DistractionPlaying);
                    return;
                }
                else if (!enableBoostPhase){
                    SetNextTrial();
                    return;
                }
            }
        }
        else
        {
            audioTimerImage.CrossFadeAlpha(0.45F, 0.25F, false);
            audioTimerImage.CrossFadeColor(Color.blue, 0.25F, false, true);
            audioTimerImage.fillAmount = 1;
            audioTimerSecondsRemaining = audioTimerSeconds;
        }
    }
    #endregion

    #region Game Controls

    /// <summary>
    /// Press the listen button.  When the audio is done playing, goes to <see cref="ListenState.FinishedPlaying"/>.
    /// </summary>
    private void ListenPressed() {
        // A press during initialization only records the wish to play. Update starts playback once
        // the sounds are ready.
        if (listenState == ListenState.Initializing) {
            SetState(ListenState.PlayAfterInitializing);
        }
        else if (listenState == ListenState.ReadyToPlay) {
            // Play the stimulus
            presentationTime = Epoch.Time;
            stimulus = stim.GetClips().First();
            clipPlayer.PlayStream(stimulus);
            if (enableExhaustiveLogging) {
                SpatialReleaseLogManager.LogPipesListenPressed(Epoch.Time);
            }

            // Every listen counts as a clue, which lowers currentScore by one.
            numClues++;
            UpdateScore();
            SetState(ListenState.Playing);
        }
    }

    /// <summary>
    /// Waits audioToDistractionDelay seconds, then listens, unless the boost phase began during the
    /// wait.
    /// </summary>
    private IEnumerator DelayListenPressed() {
        yield return new WaitForSeconds((float)crmPipesTask.audioToDistractionDelay());
        if (!enableBoostPhase) {
            ListenPressed();
        }
    }

    /// <summary>
    /// After a grid ends, Solve acknowledges the result and moves to Complete. In ReadyToPlay it
    /// starts the boost: rivals are sent to the finish line, the boost meter emits for 0.85 ×
    /// (correctCnt / 2) seconds (for example, 5 correct give 1.7 s), and RevealPipes reveals path
    /// cells.
    /// </summary>
    private void SolvePressed() {
        if (listenState == ListenState.ShowingFailedState || listenState == ListenState.ShowingSolvedState) {
            SetState(ListenState.Complete);
        }
        else if (listenState == ListenState.ReadyToPlay) {
            //Boost phase for the progression of the racers
            boostButtonPressed.gameObject.SetActive(true);
            boostButtonUnpressed.gameObject.SetActive(false);
            boostRingParticleEffectMain.startSize = 1.5F;

            if (enableListenButton) {
                listenButtonAnimator.SetBool(IS_LISTENING, true);
                listenButtonAnimator.SetBool(IS_DONE_LISTENING, false);
                listenButtonAnimator.SetBool(IS_PLAY_READY, false);
            }

            GetCurrentRacerPositions();

            //Hard code higher level for gameOver functionality, dump excess distance
            racerMovementScript.AssignVectors(charlieCurrPos, tigerCurrPos, baronCurrPos, charlieCurrPos, new Vector3(tigerCurrPos.x, finishLinePos.y, tigerCurrPos.z), new Vector3(baronCurrPos.x, finishLinePos.y, baronCurrPos.z));
            racerMovementScript.EnableSolve();
            //Set the boost particle effect to play forward/emit toward the end (given boost button duration)
            var boostMeterParticleEffectMain = boostMeterParticleEffect.GetComponent<ParticleSystem>().main;
            boostMeterParticleEffectMain.duration = PATH_REVEAL_DELAY * (correctCnt / 2);
            boostMeterParticleEffect.GetComponent<ParticleSystem>().Play();
                        
            StartCoroutine(RevealPipes());
        }
    }

    //Reveal all pipes with delay
    private IEnumerator RevealPipes() {
        int numMovesRequred = 0;
        int correctCntIndex = correctCnt;

        //count number of required moves to get the player across the line
        for (int correctPipeIndex = 0; correctPipeIndex < pipeGrid.CellCorrect.Length; correctPipeIndex++) {
            if (pipeGrid.CellCorrect[correctPipeIndex]) {

                switch (pipeGrid.CellState[correctPipeIndex]) {
                    case SpaceRacePipeState.Unrevealed:
                        numMovesRequred += PATH_REVEAL_FACTOR;
                        // The budget is checked before it is lowered, so correctCnt 3 reveals two
                        // cells (3, then 1) and correctCnt 0 still reveals one.
                        if (correctCntIndex >= 0) {
							pipeGrid.CellState[correctPipeIndex] = SpaceRacePipeState.Correct;
							yield return StartCoroutine(RevealPipesDelay(correctPipeIndex));
						}
    
						correctCntIndex -= PATH_REVEAL_FACTOR;
						break;
                    case SpaceRacePipeState.Rotated90:
                        numMovesRequred += 1;
                        break;
                    case SpaceRacePipeState.Rotated180:
                        numMovesRequred += PATH_REVEAL_FACTOR;
                        break;
                    case SpaceRacePipeState.Rotated270:
                        numMovesRequred += 1 + PATH_REVEAL_FACTOR;
                        break;
                }
            }
        }

        // Solve presses are the counted moves plus 4. For example, two unrevealed cells and one
        // Rotated90 cell give 5 + 4 = 9.
        solvePressesRemaining = numMovesRequred + 2 + PATH_REVEAL_FACTOR;

        if (enableExhaustiveLogging) {
            SpatialReleaseLogManager.LogPipesBoostPressed(Epoch.Time);
            SpatialReleaseLogManager.LogPipesNewGrid(Epoch.Time, pipeGrid.CorrectGridJson, pipeGrid.CellCorrectJson);
        }
        
        //Trigger dialogue
        dialogueTriggerPressBoostButton.TriggerDialogue(tutorialStageInfo);
        SetState(ListenState.Solving);
    }

    /// <summary>
    /// Rebuilds one path cell with its correct orientation and points the boost force field at it.
    /// It then waits PATH_REVEAL_DELAY so RevealPipes spaces out the reveals.
    /// </summary>
    private IEnumerator RevealPipesDelay(int pipeIndex) {
        Destroy(pipeButtons[pipeIndex].gameObject);
        pipeButtons[pipeIndex] = null;

        SpaceRacePipeType pipeType = SpaceRacePipeGrid.RotatePipe(pipeGrid.CorrectGrid[pipeIndex], pipeGrid.CellState[pipeIndex]);
        pipeGrid.CurrentGrid[pipeIndex] = pipeType;
        CreateButton(pipeIndex, pipeTypePrefabs[(int)pipeType]);

        //Set the force field to the current pipe
        boostMeterForceFieldParticleEffect.GetComponentInChildren<ParticleSystemForceField>().transform.position = pipeButtons[pipeIndex].gameObject.transform.position;

        yield return new WaitForSeconds(PATH_REVEAL_DELAY);
	}

	// Quit button is pressed
	private void QuitPressed() {
		// Only Okay quits. Cancel just closes the dialog, and any other response is logged as an
		// error.
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.Okay_Cancel, "Confirm Quit", "Are you sure you want to quit?", response =>{
			switch(response) {
				case ModalDialog.Response.Okay:
					ConfirmQuit();
					break;
				case ModalDialog.Response.Cancel:
					break;
				default:
					Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
					break;
			}
		});
	}

	// confirm that the player wished to quit to menu
	private void ConfirmQuit() {
        clipPlayer.Stop();
        ContinuousClipPlayer.Stop();
		quitting = true;
    }
    #endregion
    #endregion

    /// <summary>
    /// Sets the game to a new state, with button interactability and
    /// a rough clean separation between initialization and cleanup.
    /// </summary>
    private void SetState(ListenState newState) {
        if (listenState == newState) {
            return;
        }

        bool listenInteractable = false;
        bool solveInteractable = false;
        bool gridInteractable = false;
        Color? gridOverrideColor = null;

        GetCurrentRacerPositions();

        switch (newState) {
            case ListenState.ReadyToPlay:
                // The boost opens when no hints remain or when PipesScorer reports progress of at
                // least 0.6. In that case Solve is enabled and Listen is not.
                solveInteractable = requiredHintsRemaining <= 0 || PipesScorer.ProggressTotal() >= BOOST_LEVEL;
                listenInteractable = requiredHintsRemaining > 0 && PipesScorer.ProggressTotal() < BOOST_LEVEL;

                enableBoostPhase = requiredHintsRemaining <= 0 || PipesScorer.ProggressTotal() >= BOOST_LEVEL;
                if (crmPipesTask.enableDistractors()) {
                    distractionTaskEngine.isBoostPhaseEnabled = enableBoostPhase;
                }

                //enable boost button
                if (enableBoostPhase) {
                    //finish the distraction path of the player
                    if (crmPipesTask.enableDistractors()) {
                        distractionTaskEngine.FinishDistraction();
                    }

                    if (enableListenButton) {
                        listenButtonAnimator.SetBool(IS_PLAY_READY, true);
                        listenButtonAnimator.SetBool(IS_DONE_LISTENING, false);
                    }
                    // The first round uses one boost dialogue and later rounds another. When the
                    // dialogue ends, Update uncovers the boost button.
                    if (roundCnt == 1) {
                        dialogueTrigger.TriggerDialogue(tutorialStageInfo);
                    }
                    else {
                        dialogueTriggerNextRaces.TriggerDialogue(tutorialStageInfo);
                    }
                }
                break;

            case ListenState.FinishedPlaying:
            case ListenState.Solving:
                gridInteractable = true;
                break;

            case ListenState.ShowingFailedState:
                solveInteractable = true;
                gridOverrideColor = Color.red;
                break;

            case ListenState.ShowingSolvedState:
                solveInteractable = true;
                break;
        }

        SetButtonInteractable(listenButton, listenInteractable);
        SetButtonInteractable(solveButton, solveInteractable);
        SetGridInteractable(gridInteractable, gridOverrideColor);

        // The new state is stored only after the buttons are updated.
        listenState = newState;
    }

    private void SetButtonInteractable(Button button, bool interactable) {
        if (button.interactable != interactable) {
            button.interactable = interactable;
        }
    }

    /// <summary>
    /// Sets every grid button at once, so each of the 32 slots must hold a button. A red override
    /// marks a failed grid; otherwise each image gets back its stored color.
    /// </summary>
    private void SetGridInteractable(bool interactable, Color? overrideColor) {
        for (int ii = 0; ii < pipeButtons.Length; ++ii) {
            var button = pipeButtons[ii];
            button.interactable = interactable;
            var image = button.GetComponent<Image>();
            image.color = overrideColor ?? pipeButtonEnabledColor[ii];
        }
    }

    #region Logging

    /// <summary>
    /// Each event starts with EventType and Timestamp, and the caller's keys are then copied over,
    /// so a caller key with either name replaces it.
    /// </summary>
    private void LogTrial(string eventType, JsonObject jsonData) {
        JsonObject json = new JsonObject() {
            {"EventType", eventType},
            {"Timestamp", Epoch.Time},
        };

        foreach(KeyValuePair<string, JsonValue> pair in jsonData) {
            json[pair.Key] = pair.Value;
        }

        trialLog.LogJsonObject(json);
    }

    #endregion
    #endregion

    #region Instance Data

    /// <summary>
    /// The order follows one trial: initialize, play, answer, then distraction or boost Solving,
    /// the failed or solved display, and Complete.
    /// </summary>
    private enum ListenState {
        Initializing,
        PlayAfterInitializing,
        ReadyToPlay,
        Playing,
        FinishedPlaying,
        Solving,
        DistractionPlaying,
        ShowingFailedState,
        ShowingSolvedState,
        Complete,
    }

    private class ColorInfo {
        public string Name { get; private set; }
        public Color Color { get; private set; }
        public ColorInfo(string name, Color color) {
            Name = name;
            Color = color;
        }
    }

    #endregion
}
