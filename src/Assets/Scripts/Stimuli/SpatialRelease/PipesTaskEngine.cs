/*
 * Runs a listening task on a grid of pipe cells, NUM_VALUES numbers by NUM_COLORS colors. Each
 * played stimulus is given one target cell's number and color, and clicking a cell rotates its
 * pipe toward the solved path. BeginTask prepares the assessment, algorithm, stimulus renderer and
 * trial log; StartNewRound then lays out labels and unrevealed buttons, and SetNextTrial picks a
 * target and up to two other cells and builds the stimulus. Update polls every frame to move the
 * ListenState machine from building to ready, from playing to finished, and from Complete to the
 * next grid or FinishTask. PipeButtonClicked scores a response, submits it to the algorithm,
 * rotates the cell and checks for a finished grid, while SetState sets which controls are usable
 * in each state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using RALNOFEN.IO;
using System.Collections.Generic;
using LightJson;
using RALNOFEN.Audio;
using RALNOFEN.Scripting;
using RALNOFEN.Settings;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using Stimuli;
using Stimuli.Pipes;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.UI.Panels;
using RALNOFEN.UI.Dialogs;


using Stimuli.SpatialRelease;

/// <summary>
/// Holds all state for one run. Update does nothing until BeginTask has built stim, and FocusLost
/// drops stim again, so the panel goes idle between runs.
/// </summary>
public class PipesTaskEngine : ModePanel
{
    /// <summary>
    /// Pairs the display name and tint used for one color row's label; CreateLabel looks it up by
    /// color index.
    /// </summary>
    private class ColorInfo
    {
        public string Name { get; private set; }
        public Color Color { get; private set; }
        public ColorInfo(string name, Color color)
        {
            Name = name;
            Color = color;
        }
    }

    /// <summary>
    /// Phase of the current trial. SetState maps each value to which of listen, solve and grid are
    /// usable, and Update, ListenPressed, SolvePressed and PipeButtonClicked each act only in
    /// certain values.
    /// </summary>
    private enum ListenState
    {
        Initializing,               // in the process of starting to build the stimuli
        PlayAfterInitializing,      // when already initialized, clicking listen presses will play soon after building completes
        ReadyToPlay,                // ready for the user to listen to the current stimuli
        Playing,                    // currently playing the stimuli
        FinishedPlaying,            // finished playing the stimuli
        Solving,                    // a solve button has been pressed, waiting for the user to fix the button
        ShowingFailedState,         // grid complete, not solved correctly, practice items
        ShowingSolvedState,         // grid complete, solved correctly
        Complete,                   // the results of the last completion state have been acknowledged, and a new trial can be started
    }

    #region Editor Fields

    [Header("Engine References")]
    [SerializeField] private RALNOFENClipPlayer clipPlayer = null;

    [Header("Task Elements")]
    [SerializeField] private GameObject gridPanel = null;
    [SerializeField] private Text scoreText = null;
    [SerializeField] private Button listenButton = null;
    [SerializeField] private Button solveButton = null;
    [SerializeField] private Button quitButton = null;

    [Header("Prefabs")]
    [SerializeField] private GameObject ukPipe = null;
    [SerializeField] private GameObject lrPipe = null;
    [SerializeField] private GameObject tbPipe = null;
    [SerializeField] private GameObject ltPipe = null;
    [SerializeField] private GameObject lbPipe = null;
    [SerializeField] private GameObject rtPipe = null;
    [SerializeField] private GameObject rbPipe = null;
    [SerializeField] private GameObject colorLabel = null;

    [Header("Textures")]
    [SerializeField] private Sprite filledHPipe = null;
    [SerializeField] private Sprite filledLPipe = null;

    #endregion

    #region Member Variables

    #region Constants

    /// <summary>
    /// Indexed by color index 0 to NUM_COLORS - 1, so it needs one entry per color row; CreateLabel
    /// reads Color and Name from it.
    /// </summary>
    private readonly ColorInfo[] colorInfo = new ColorInfo[]
    {
        new ColorInfo("Blue", new Color(0f, 0f, 0.8f, 1f)),
        new ColorInfo("Red", new Color(0.8f, 0f, 0f, 1f)),
        new ColorInfo("White", new Color(0.7f, 0.7f, 0.7f, 1f)),
        new ColorInfo("Green", new Color(0f, 0.8f, 0f, 1f)),
    };

    /// <summary>
    /// Filled in Awake with one prefab per pipe shape and indexed by (int)PipeType when
    /// PipeButtonClicked rebuilds a rotated cell. ukPipe is not stored here; it is passed directly
    /// for unrevealed cells.
    /// </summary>
    private readonly GameObject[] pipeTypePrefabs = new GameObject[6];

    private const int NUM_COLORS = 4;
    private const int NUM_VALUES = 8;
    /// <summary>
    /// One button per grid cell: 8 values times 4 colors gives 32, and pipeButtons,
    /// pipeButtonEnabledColor and the PipeGrid built in StartNewRound all use this layout.
    /// </summary>
    private const int NUM_BUTTONS = 32;

    #endregion

    #region Coroutine Support

    /// <summary>
    /// Passed to stim.BuildSet on every trial. It has a single entry, and ListenPressed plays the
    /// first clip that results.
    /// </summary>
    private readonly bool[] trialSet = new bool[]
    {
        true, // target
    };
    /// <summary>
    /// Both hold Epoch milliseconds and stay -1 until set. presentationTime is stamped at each
    /// listen press and logged with the response that follows.
    /// </summary>
    private double taskStartTime = -1;
    private double presentationTime = -1;
    private string assessmentName = "";
    private GeneralPartLog trialLog;
    /// <summary>
    /// trialNum counts scored responses over the whole run, gridNum counts grids, and gridTrialNum
    /// counts responses within the current grid; all are written into every trial log event.
    /// </summary>
    private int trialNum, gridNum, gridTrialNum;

    #endregion

    #region Gameplay

    // Engine serialization
    private Stimuli.AssessmentInfo assessment;
    private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;
    /// <summary>
    /// Set by ConfirmQuit. The next Update calls FinishTask, which aborts the battery instead of
    /// advancing it when this is true.
    /// </summary>
    private bool quitting = false;

    // Gameplay
    private int numClues = 0;
    /// <summary>
    /// Wrong responses in the current grid; each one lowers the grid score by one.
    /// </summary>
    private int numErrors = 0;
    private int currentScore = 0;
    /// <summary>
    /// Sum of the finished grids' scores. StartNewRound adds currentScore to it before zeroing, and
    /// the score text shows this plus currentScore.
    /// </summary>
    private int previousRoundsScore = 0;
    private ListenState listenState = ListenState.Initializing;
    
    // Solving stuff
    private int solvePressCount;

    // Algorithm stuff
    private bool algorithmDone = false;
    /// <summary>
    /// Read once in Awake from the "SpatialReleaseLogging" setting; it gates every
    /// SpatialReleaseLogManager call.
    /// </summary>
    private bool enableExhaustiveLogging = false;

    // Display variables
    float gridPanelWidth;
    float gridPanelHeight;
    /// <summary>
    /// Edge length of one square cell, computed in BeginTask so that 8 columns and 5 rows fit the
    /// panel.
    /// </summary>
    float buttonSize;

    // Grid pipes data
    PipeGrid pipeGrid;

    // Pipes Answer Organization
    private int correctButton = -1;
    /// <summary>
    /// The two other cells chosen for the trial, each -1 when no candidate was left.
    /// </summary>
    private int incorrectButton0 = -1;
    private int incorrectButton1 = -1;
    
    // When quit has been pressed while hints are needed, this will retain which button is required to press
    private int requiredHintsRemaining = -1;
    
    // If solve is pressed, this will give a counter of how many buttons may be pressed to fix the
    // pipes.  (Example: After pressing solve, if this value is > 0, another button may be pressed
    // to correct the grid by rotation)  If it's 0, it's a failure state, if < 0, no inputs are allowed
    private int solvePressesRemaining = -1;

    // Engine data
    private readonly List<Text> labelTexts = new List<Text>();
    /// <summary>
    /// A slot is null after CleanupButtons or while PipeButtonClicked swaps a cell's object;
    /// CreateButton refills it.
    /// </summary>
    private readonly Button[] pipeButtons = new Button[NUM_BUTTONS];
    /// <summary>
    /// Tint each cell had when it was created (grey for unrevealed, white for revealed);
    /// SetGridInteractable puts it back whenever there is no override color.
    /// </summary>
    private readonly Color[] pipeButtonEnabledColor = new Color[NUM_BUTTONS];

    #endregion

    /// <summary>
    /// Result of casting the assessment's TaskConfiguration; when the cast gives null, BeginTask
    /// stops before building anything.
    /// </summary>
    private ICRMPipesTask crmPipesTask = null;
    private IBinaryOutcomeAlgorithm algorithm = null;
    private StimulusCollectionRenderer stim = null;
    private SpatialReleasePipesRenderer spatialReleaseStim = null;
    /// <summary>
    /// The stream most recently handed to the clip player.
    /// </summary>
    private IBGCStream stimulus = null;

    #endregion

    #region Engine Initialization

    /// <summary>
    /// Runs once when the object loads. It wires the shape-to-prefab table, the three control
    /// buttons and the logging flag.
    /// </summary>
    void Awake()
    {
        // Initialize Prefabs Array
        pipeTypePrefabs[(int)PipeType.LR] = lrPipe;
        // Each entry goes into the slot numbered by its PipeType, so PipeType.RotatePipe results
        // can index the table directly.
        pipeTypePrefabs[(int)PipeType.LT] = ltPipe;
        pipeTypePrefabs[(int)PipeType.LB] = lbPipe;
        pipeTypePrefabs[(int)PipeType.RT] = rtPipe;
        pipeTypePrefabs[(int)PipeType.RB] = rbPipe;
        pipeTypePrefabs[(int)PipeType.TB] = tbPipe;

        // Add Button Listeners
        listenButton.onClick.AddListener(ListenPressed);
        solveButton.onClick.AddListener(SolvePressed);
        quitButton.onClick.AddListener(QuitPressed);

        // A fixed setting for this panel's lifetime; it is not reread at BeginTask.
        enableExhaustiveLogging = BaseSettingsMenu.GetSettingBool("SpatialReleaseLogging");

        // With the player data locked, the quit button is hidden, and only the stimulus error
        // paths through ConfirmQuit can end the run early.
        if (PlayerData.GlobalData.IsLocked)
            quitButton.gameObject.SetActive(false);
    }

    #endregion

    #region Engine Updates

    /// <summary>
    /// Frame poll for transitions that depend on audio: building finished, playback finished, and
    /// moving on after a grid. Button handlers cover the rest.
    /// </summary>
    void Update()
    {
        // Null before BeginTask has built the stimuli and again after FocusLost, which keeps the
        // engine idle.
        if (stim == null)
            return;

        if (quitting)
        {
            // Quitting is handled here and not inside ConfirmQuit, so the result is written on a
            // frame after the dialog or error handling returns.
            FinishTask();
            return;
        }

        switch (listenState)
        {
        case ListenState.Initializing:
        case ListenState.PlayAfterInitializing:
            // Waits for the build from SetNextTrial. If cachedExceptions is not empty and no
            // errorReport is set, the state is left unchanged and the check runs again next frame.
            if (stim != null && stim.AllSoundsReady) {

                if (!string.IsNullOrEmpty(stim.errorReport)) {
                    ModalDialog.ShowSimpleModal(
                        ModalDialog.Mode.Modal,
                        "Stimulus Error",
                        stim.errorReport);
                    // Clearing the report stops the same dialog from opening again on the next
                    // frame.
                    stim.errorReport = null;
                    ConfirmQuit();
                } else if (stim.cachedExceptions.Count == 0) {
                    // Read before SetState, because SetState overwrites listenState. A listen
                    // press that arrived during the build then plays as soon as the clips are
                    // ready.
                    bool playAfterInit = listenState == ListenState.PlayAfterInitializing;
                    SetState(ListenState.ReadyToPlay);
                    if (playAfterInit)
                        ListenPressed();
                }
            }
            break;

        case ListenState.Playing:
            // Playback is over once the clip player stops, and the grid becomes clickable for an
            // answer.
            if (!string.IsNullOrEmpty(stim.errorReport)) {
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.Modal,
                    "Stimulus Error",
                    stim.errorReport);
                stim.errorReport = null;
                ConfirmQuit();
            } else if (stim.cachedExceptions.Count == 0 && !clipPlayer.IsPlaying) {
                // Running stimulus has completed
                SetState(ListenState.FinishedPlaying);
            }
            break;
        // Reached only through SolvePressed after a finished grid. It waits until the next set is
        // built and nothing is playing, then either ends the task or lays out a new grid.
        case ListenState.Complete:
            if (!string.IsNullOrEmpty(stim.errorReport)) {
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.Modal,
                    "Stimulus Error",
                    stim.errorReport);
                stim.errorReport = null;
                ConfirmQuit();
            } else if (stim.cachedExceptions.Count == 0 && stim.AllSoundsReady && !clipPlayer.IsPlaying) {
                // Move to next level
                if (algorithmDone) {
                    FinishTask();
                } else {
                    StartNewRound();
                }
            }
            break;
        }
    }

    /// <summary>
    /// Picks the next target cell and two other cells, passes their numbers and colors to the
    /// renderer, and starts a new stimulus build. It drops back to Initializing, so Update will not
    /// allow a listen until the build is ready.
    /// </summary>
    void SetNextTrial()
    {
        // Change Target Color/Number
        correctButton = -1;
        incorrectButton0 = -1;
        incorrectButton1 = -1;
        // MAX marks a slot with no cell; it stays when no candidate exists, for example when every
        // path cell is already Correct.
        SelectionNumber correctNumber = SelectionNumber.MAX;
        SelectionColor correctColor = SelectionColor.MAX;
        SelectionNumber incorrectNumber0 = SelectionNumber.MAX;
        SelectionColor incorrectColor0 = SelectionColor.MAX;
        SelectionNumber incorrectNumber1 = SelectionNumber.MAX;
        SelectionColor incorrectColor1 = SelectionColor.MAX;

        // Target candidates are the solution path cells not yet turned to Correct. The two lists
        // split all cells between them, so a cell is never both target and distractor.
        var correctButtons = Enumerable.Range(0, pipeGrid.CellCorrect.Length)
                                       .Where(i => pipeGrid.CellCorrect[i] && pipeGrid.CellState[i] != PipeState.Correct)
                                       .ToList();
        var incorrectButtons = Enumerable.Range(0, pipeGrid.CellCorrect.Length)
                                         .Where(i => !pipeGrid.CellCorrect[i] || pipeGrid.CellState[i] == PipeState.Correct)
                                         .ToList();

        if (correctButtons.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so any list position can
            // be chosen.
            int index = UnityEngine.Random.Range(0, correctButtons.Count);
            correctButton = correctButtons[index];
            SelectionNumber number;
            SelectionColor color;

            (int, int) buttonTuple = pipeGrid.SeparateIndex(correctButton);
            number = (SelectionNumber)buttonTuple.Item1;
            color = (SelectionColor)buttonTuple.Item2;
            correctNumber = number;
            correctColor = color;
        }

        if (incorrectButtons.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, incorrectButtons.Count);
            incorrectButton0 = incorrectButtons[index];
            // Removing the first pick keeps the second distractor a different cell.
            incorrectButtons.RemoveAt(index);
        
            SelectionNumber number;
            SelectionColor color;
            (int, int) buttonTuple = pipeGrid.SeparateIndex(incorrectButton0);
            number = (SelectionNumber)buttonTuple.Item1;
            color = (SelectionColor)buttonTuple.Item2;
            incorrectNumber0 = number;
            incorrectColor0 = color;
        }

        // Only true if at least two non-target cells existed; otherwise incorrectButton1 stays -1
        // and its fields stay MAX.
        if (incorrectButtons.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, incorrectButtons.Count);
            incorrectButton1 = incorrectButtons[index];
            SelectionNumber number;
            SelectionColor color;
            (int, int) buttonTuple = pipeGrid.SeparateIndex(incorrectButton1);
            number = (SelectionNumber)buttonTuple.Item1;
            color = (SelectionColor)buttonTuple.Item2;
            incorrectNumber1 = number;
            incorrectColor1 = color;
        }

        Debug.Log($"Correct: {correctNumber}, {correctColor}");
        Debug.Log($"Incorrect 0: {incorrectNumber0}, {incorrectColor0}");
        Debug.Log($"Incorrect 1: {incorrectNumber1}, {incorrectColor1}");
        // Set before BuildSet so the new build uses this trial's cells.
        spatialReleaseStim.SetTrialInfo(correctNumber, correctColor, incorrectNumber0, incorrectColor0, incorrectNumber1, incorrectColor1);

        // build the next stimuli
        stim.BuildSet(trialSet);
        // When listenState is already Initializing, SetState returns at once without changing any
        // button.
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
    }

    #endregion

    #region Button Events

    /// <summary>
    /// Acts only while building or ready; presses in every other state are ignored.
    /// </summary>
    void ListenPressed()
    {
        switch (listenState) {
            case ListenState.Initializing:
                // the stimuli aren't ready yet, so queue up a play after initialization completes
                SetState(ListenState.PlayAfterInitializing);
                break;

            case ListenState.ReadyToPlay:

                // Stamped before playback starts, so the response time logged later is measured
                // from the press.
                presentationTime = Epoch.Time;
                stimulus = stim.GetClips().First();
                clipPlayer.PlayStream(stimulus, false);

                if (enableExhaustiveLogging)
                    SpatialReleaseLogManager.LogPipesListenPressed(Epoch.Time);
                // Each listen costs one point. For example, a path of 6 cells starts the grid at
                // 12, and after three listens UpdateScore gives 9.
                numClues++;
                UpdateScore();
                SetState(ListenState.Playing);
                break;
        }
    }

    /// <summary>
    /// Has two roles. In a finished-grid state it acts as "Next Level" and moves to Complete; in
    /// ReadyToPlay it starts solve mode with a limited number of clicks.
    /// </summary>
    void SolvePressed()
    {
        if (listenState == ListenState.ShowingFailedState
                || listenState == ListenState.ShowingSolvedState)
        {
            SetState(ListenState.Complete);
            return;
        }

        if (listenState != ListenState.ReadyToPlay)
            return;

        // Counts clicks needed to bring every path cell to Correct, following PipeButtonClicked's
        // rotation order: Unrevealed→90→Correct is 2, 90→Correct is 1, 180→90→Correct is 2, and
        // 270→180→90→Correct is 3. Cells already Correct add nothing.
        int numCritRotations = 0;
        for (int i = 0; i < pipeGrid.CellCorrect.Length; i++)
        {
            if (pipeGrid.CellCorrect[i])
            {
                switch (pipeGrid.CellState[i])
                {
                    case PipeState.Unrevealed:
                        numCritRotations += 2;
                        break;
                    case PipeState.Rotated90:
                        numCritRotations += 1;
                        break;
                    case PipeState.Rotated180:
                        numCritRotations += 2;
                        break;
                    case PipeState.Rotated270:
                        numCritRotations += 3;
                        break;
                }
            }
        }

        // The budget adds 4 spare clicks. For example, path cells at Unrevealed, Rotated90 and
        // Rotated270 give 2+1+3 = 6, so 10 clicks.
        solvePressesRemaining = numCritRotations + 4;
        solvePressCount = 0;
        string eventType = "SolvePressed";
        JsonObject jsonData = new JsonObject();
        jsonData.Add("MaxSolveInputs", new JsonValue(solvePressesRemaining));
        LogTrial(eventType, jsonData);

        SetState(ListenState.Solving);
    }

    /// <summary>
    /// Asks for confirmation; only a Yes answer leads to ConfirmQuit.
    /// </summary>
    void QuitPressed()
    {
        ModalDialog.ShowSimpleModal(
            ModalDialog.Mode.YesNo,
            "Confirm Quit",
            "Are you sure you want to quit?",
            response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes: ConfirmQuit(); break;
                    case ModalDialog.Response.No: break;
                    default: Debug.LogError($"Unexpected ModalDialog.Response: {response}"); break;
                }
            });
    }

    /// <summary>
    /// Stops audio at once, but the run ends on the next Update, and only while stim is set.
    /// </summary>
    void ConfirmQuit()
    {
        clipPlayer.Stop(false);
        quitting = true;
    }

    #endregion

    #region Engine API

    /// <summary>
    /// Starts a run: resets every counter, prepares the assessment, algorithm and stimulus
    /// renderer, sizes the grid, opens the log, and lays out the first grid.
    /// </summary>
    public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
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

        // Disabled directly because SetState ignores a change to the state it already holds, and
        // listenState was just set to Initializing.
        SetButtonInteractable(listenButton, false);
        SetButtonInteractable(solveButton, false);

        assessment = assessmentInfo.Clone();

        // Parameters are initialized before TaskConfiguration and StimulusCollection are read
        // below.
        assessment.InitializeParameters(scriptContext);

        crmPipesTask = assessment.TaskConfiguration as ICRMPipesTask;

        if (enableExhaustiveLogging)
            SpatialReleaseLogManager.ClearAllLogs();

        // With the wrong configuration type, the engine shows a dialog and advances the battery
        // when it closes. stim stays null, so Update stays idle.
        if (crmPipesTask == null) {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Modal,
                "Unknown Failure",
                "PipesTaskEngine received inappropriate Stimulus type.  Report to developer.",
                _ => BatteryManager.AdvanceBatteryStage());

            return;
        }

        stim = assessment.StimulusCollection.ConstructSound(1);

        spatialReleaseStim = stim.GetSRPipesRenderer();

        assessment.InitializeScripts(scriptContext);
        
        // retrieve handles to the algorithm
        algorithm = crmPipesTask.GetAlgorithm();
        algorithm.Initialize(0.03125);

        assessment.InitializeAssessment();

        // Force the engine to complete it's update and layout build so that the calls below return correct Window size
        Canvas.ForceUpdateCanvases();

        // Set local variables for layout building
        RectTransform panelRectTrans = gridPanel.GetComponent<RectTransform>();
        gridPanelWidth = panelRectTrans.rect.width;
        gridPanelHeight = panelRectTrans.rect.height;
        // Eight columns for values, and five rows: four color rows plus the row of number labels.
        // For example, an 800×400 panel gives min(100, 80) = 80.
        buttonSize = Mathf.Min(gridPanelWidth / 8, gridPanelHeight / 5);

        taskStartTime = Epoch.Time;
        assessmentName = assessment.Name;
        // A missing name is built from the stimulus item titles, then cleaned for use as a file
        // name with "CustomPipesAssessment" as the fallback.
        if (assessmentName == null || assessmentName == "") {
            assessmentName = "CustomPipes_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle).ToList());
        }

        assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomPipesAssessment");
        trialLog = LogManager.CreateNewAssessmentLogFile(
            assessmentName,                 // assessment string
            TaskType.CRMPipes,              // Task type for the battery item
            assessment,                     // Assessment information for outputs
            scriptContext.Serialize());     // Runtime Context for script outputs

        if (enableExhaustiveLogging) {
            SpatialReleaseLogManager.CreateNewAssessmentLogFile(
                Epoch.Time,
                assessmentName,
                TaskType.CRMPipes,
                assessment,
                scriptContext.Serialize());

            SpatialReleaseLogManager.LogPipesStartTaskDate(DateTime.Now.ToString(), Epoch.Time);
        }
        // StartNewRound already ends by calling SetNextTrial, and the next line calls it again.
        StartNewRound();
        SetNextTrial();
    }

    /// <summary>
    /// Moves to a fresh grid: adds the finished grid's score to the total, rebuilds labels and
    /// buttons, makes a new PipeGrid, sets the hint requirement, logs the grid, and starts its
    /// first trial.
    /// </summary>
    void StartNewRound()
    {
        // Puts back the label that the finished grid changed to "Next Level".
        solveButton.GetComponentInChildren<Text>().text = "Solve";

        previousRoundsScore += currentScore;
        currentScore = 0;
        numClues = 0;
        numErrors = 0;

        CleanupButtons();

        // Create Color and Value Labels
        
        // set the max size for the text to be that of the smalled label (lowest common denominator)
        int maxResizeSize = 256;

        // Do all color labels first, since they need to be adjusted to the same font size
        for (int i = 0; i < NUM_COLORS; i++) {
            // Color labels use valueIndex -1, which SetRectTransform places as a double-width cell
            // left of the grid. Each label records its own best-fit size, and the smallest is
            // kept.
            CreateLabel(-1, i, colorLabel);
            maxResizeSize = Math.Min(maxResizeSize, labelTexts[i].resizeTextMaxSize);
        }

        // Set all color labels to have the same font size
        for (int i = 0; i < NUM_COLORS; i++) {
            // Gives all color names the same maximum, so longer names do not show in a smaller
            // font than shorter ones.
            labelTexts[i].resizeTextMaxSize = maxResizeSize;
        }

        for (int i = 0; i < NUM_VALUES; i++) {
            // Number labels use row NUM_COLORS, the bottom row under the four color rows, and show
            // valueIndex + 1, so 1 to 8.
            CreateLabel(i, NUM_COLORS, colorLabel);
        }

        // Create new grid and add pipes
        pipeGrid = new PipeGrid(NUM_VALUES, NUM_COLORS);

        for (int i = 0; i < NUM_BUTTONS; i++) {
            // Every cell starts with the unknown-shape prefab, which CreateButton tints grey.
            CreateButton(i, ukPipe);
        }

        UpdateScore();

        // numClues and numErrors were just zeroed, so currentScore here is twice the path length.
        // For example, a 6-cell path needs 6 answered clicks before Solve turns on.
        requiredHintsRemaining = currentScore / 2;


        string eventType = "NewGrid";
        JsonObject jsonData = new JsonObject();
        jsonData.Add("SolvedGrid", new JsonValue(pipeGrid.CorrectGridJson));
        jsonData.Add("Correct", new JsonValue(pipeGrid.CellCorrectJson));
        LogTrial(eventType, jsonData);

        if (enableExhaustiveLogging)
            SpatialReleaseLogManager.LogPipesStartNewGrid(Epoch.Time, pipeGrid.CorrectGridJson, pipeGrid.CellCorrectJson);
        // Incremented after the NewGrid event is logged, so trials in the first grid carry Grid =
        // 1.
        gridNum++;
        gridTrialNum = 0;

        SetNextTrial();
    }

    /// <summary>
    /// Writes the assessment outputs and saves player data, then leaves the panel by aborting the
    /// battery after a quit or advancing it otherwise.
    /// </summary>
    void FinishTask()
    {
        LightJson.JsonArray outputs = assessment.PopulateOutputs(scriptContext);

        LogManager.LogAssessment(assessmentName, taskStartTime, outputs, scriptContext.Serialize(), null);

        if (enableExhaustiveLogging) {
            SpatialReleaseLogManager.LogPipesNewGrid(Epoch.Time, pipeGrid.CorrectGridJson, pipeGrid.CellCorrectJson);   
            SpatialReleaseLogManager.LogPipesFinishRunDate(DateTime.Now.ToString(), Epoch.Time);
        }

        PlayerData.Save();

        if (quitting) {
            quitting = false;
            BatteryManager.AbortBattery();
        } else
            BatteryManager.AdvanceBatteryStage();
    }

    #endregion

    #region Engine Utility Methods

    /// <summary>
    /// Creates one label. A colorIndex inside 0 to NUM_COLORS - 1 makes a color-name label; any
    /// other value makes a number label showing valueIndex + 1.
    /// </summary>
    void CreateLabel(int valueIndex, int colorIndex, GameObject prefab)
    {
        // Instantiate the Prefab
        GameObject label = Instantiate(prefab, gridPanel.transform, false);
        // Grab text component
        Text textComp = label.GetComponent<Text>();
        labelTexts.Add(textComp);

        // Change it's rect to the correct position in the grid
        SetRectTransform(label, colorIndex, valueIndex);

        if (colorIndex >= 0 && colorIndex < NUM_COLORS)
        {
            textComp.color = colorInfo[colorIndex].Color;
            textComp.text = colorInfo[colorIndex].Name.ToUpperInvariant();
            textComp.alignment = TextAnchor.MiddleLeft;

            // Assume max 55pt font.  Calculate the best fit size for the largest text to resize all on next pass
            textComp.fontSize = 55; // max size, needed to cause the generator to overflow
            // Measures the name at 55pt and scale 1 inside the label's rect. The best-fit size the
            // generator reports becomes this label's maximum, which StartNewRound then lowers to
            // the smallest across all color labels.
            textComp.cachedTextGenerator.Invalidate();
            Vector2 extents = textComp.GetComponent<RectTransform>().rect.size;
            var TextGenSettings = textComp.GetGenerationSettings(extents);
            TextGenSettings.scaleFactor = 1.0f;
            textComp.cachedTextGenerator.Populate(textComp.text, TextGenSettings);
            textComp.resizeTextMaxSize = textComp.cachedTextGenerator.fontSizeUsedForBestFit;
        }
        else
        {
            textComp.color = Color.white;
            textComp.text = (valueIndex+1).ToString();
            textComp.alignment = TextAnchor.UpperCenter;
            textComp.fontSize = 128; // good range for up to 999 values
        }
    }

    /// <summary>
    /// Creates the cell at buttonIndex from the given shape prefab. It records the tint, hides the
    /// number text and adds a click handler that captures this index.
    /// </summary>
    void CreateButton(int buttonIndex, GameObject prefab)
    {
        (int, int) buttonTuple = pipeGrid.SeparateIndex(buttonIndex);
        int value = buttonTuple.Item1;
        int color = buttonTuple.Item2;

        // Instantiate the Prefab
        GameObject pipeObj = Instantiate(prefab, gridPanel.transform, false);
        // Grab text/image components
        Button pipeButton = pipeObj.GetComponent<Button>();
        pipeButtons[buttonIndex] = pipeButton;

        // Change it's rect to the correct position in the grid
        SetRectTransform(pipeObj, color, value);

        Image pipeImage = pipeObj.GetComponent<Image>();
        // Only the unknown-shape prefab is tinted grey; revealed shapes are white. The tint is
        // saved so SetGridInteractable can restore it after a red override.
        pipeImage.color = prefab == ukPipe ? new Color(0.7f, 0.7f, 0.7f, 1.0f) : Color.white;
        pipeButtonEnabledColor[buttonIndex] = pipeImage.color;

        ColorBlock c = pipeButton.colors;
        c.disabledColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);
        pipeButton.colors = c;

        Text pipeText = pipeObj.GetComponentInChildren<Text>();
        pipeText.color = Color.white;
        pipeText.text = (value+1).ToString();
        pipeText.enabled = false;

        // PipeButtonClicked destroys the old object and calls this again, so each cell object has
        // exactly one listener.
        pipeButton.onClick.AddListener(() => PipeButtonClicked(buttonIndex));
    }

    /// <summary>
    /// Places a label or cell in units of buttonSize, with color rows counted down from the top.
    /// For example, with buttonSize 80, value 3 and color 1 give size 80×80 at (280, 280); a color
    /// label (value -1) for color 0 is 160×80 at (-80, 360).
    /// </summary>
    void SetRectTransform(GameObject obj, int color, int value)
    {
        RectTransform rt = obj.GetComponent<RectTransform>();
        
        if (value == -1) // Color Label is 2:1 to stay under the pipes
        {
            rt.sizeDelta = new Vector2(2 * buttonSize, buttonSize);

            rt.anchoredPosition = new Vector2(-1 * buttonSize,
                    buttonSize * ((NUM_COLORS - color) + 0.5f));
        }
        else
        {
            rt.sizeDelta = new Vector2(buttonSize, buttonSize);

            rt.anchoredPosition = new Vector2(buttonSize * (value + 0.5f),
                    buttonSize * ((NUM_COLORS - color) + 0.5f));
        }
    }

    /// <summary>
    /// Destroys every label and cell object from the previous grid; the null check skips slots that
    /// are empty.
    /// </summary>
    void CleanupButtons()
    {
        foreach(var t in labelTexts) {
            Destroy(t.gameObject);
        }
        labelTexts.Clear();

        for (int i = 0; i < NUM_BUTTONS; i++) {
            if (pipeButtons[i] != null) {
                Destroy(pipeButtons[i].gameObject);
                pipeButtons[i] = null;
            }
        }
    }

    /// <summary>
    /// Handles a cell click. It scores the click as an answer when the state is FinishedPlaying,
    /// logs it as a solve input when the state is Solving, then rotates the cell and checks whether
    /// the grid is finished.
    /// </summary>
    void PipeButtonClicked(int buttonIndex)
    {
        // ignore button pressing if we aren't in this state
        if (listenState != ListenState.FinishedPlaying && listenState != ListenState.Solving) {
            return;
        }

        bool isSolving = listenState == ListenState.Solving;

        // A solve click uses up the budget; an answered click outside solve mode counts toward the
        // clicks needed before Solve is enabled.
        if (isSolving)
        {
            solvePressesRemaining--;
        }
        else if (requiredHintsRemaining > 0)
        {
            requiredHintsRemaining--;
        }

        // The cell is rebuilt below with the prefab for its new shape, so the old object is
        // removed now.
        Destroy(pipeButtons[buttonIndex].gameObject);
        pipeButtons[buttonIndex] = null;

        (int, int) buttonTuple = pipeGrid.SeparateIndex(buttonIndex);
        SelectionNumber number = (SelectionNumber)buttonTuple.Item1;
        SelectionColor color = (SelectionColor)buttonTuple.Item2;

        bool isCorrectEval = false;
        // Collect right/wrong answer for spatial release
        // Only in listen mode
        if (listenState == ListenState.FinishedPlaying)
        {
            // Log in main trial log
            if (correctButton != -1)
            {
                bool isCorrect = buttonIndex == correctButton;

                SpatialReleaseTrackInfo targetTrackInfo = spatialReleaseStim.GetTargetTrackInfo();
                SpatialReleaseTrackInfo maskerATrackInfo = spatialReleaseStim.GetTargetMaskerAInfo();
                SpatialReleaseTrackInfo maskerBTrackInfo = spatialReleaseStim.GetTargetMaskerBInfo();
                string eventType = "Trial";

                JsonObject jsonData = new JsonObject();
                jsonData.Add("Trial", new JsonValue(trialNum));
                jsonData.Add("Grid", new JsonValue(gridNum));
                jsonData.Add("GridTrial", new JsonValue(gridTrialNum));
                jsonData.Add("TargetColor", new JsonValue(targetTrackInfo.color.ToString()));
                jsonData.Add("TargetNumber", new JsonValue(targetTrackInfo.number.ToString()));
                jsonData.Add("MaskerAColor", new JsonValue(maskerATrackInfo.color.ToString()));
                jsonData.Add("MaskerANumber", new JsonValue(maskerATrackInfo.number.ToString()));
                jsonData.Add("MaskerBColor", new JsonValue(maskerBTrackInfo.color.ToString()));
                jsonData.Add("MaskerBNumber", new JsonValue(maskerBTrackInfo.number.ToString()));
                jsonData.Add("ResponseColor", new JsonValue(color.ToString()));
                jsonData.Add("ResponseNumber", new JsonValue(number.ToString()));
                jsonData.Add("CorrectResponse", new JsonValue(isCorrect));
                jsonData.Add("PresentationTime", new JsonValue(presentationTime));
                jsonData.Add("ResponseTime", new JsonValue(Epoch.Time));
                jsonData.Add("Parameters", new JsonValue(assessment.GetLoggedParameters()));
                jsonData.Add("AlgorithmMetaData", new JsonValue(algorithm.GetTrialMetaData()));
                jsonData.Add("TargetInfo", new JsonValue(targetTrackInfo.Serialize()));
                jsonData.Add("MaskerAInfo", new JsonValue(maskerATrackInfo.Serialize()));
                jsonData.Add("MaskerBInfo", new JsonValue(maskerBTrackInfo.Serialize()));

                LogTrial(eventType, jsonData);
                if (enableExhaustiveLogging)
                    SpatialReleaseLogManager.LogPipesTrial(
                            Epoch.Time,
                            trialNum,
                            gridNum,
                            gridTrialNum,
                            color,
                            number,
                            isCorrect,
                            Epoch.Time,
                            presentationTime,
                            assessment.GetLoggedParameters(),
                            algorithm.GetTrialMetaData());

                isCorrectEval = isCorrect;

                // Advance Trial Algorithm & Continue 
                algorithm.SubmitTrialResult(isCorrect);

                trialNum++;
                gridTrialNum++;

                // Check if algorithm is done
                if (!algorithmDone && algorithm.IsDone())
                {
                    Debug.Log("Algorithm done!");
                    JsonArray vals = assessment.PopulateOutputs(scriptContext);
                    string eventType2 = "AlgorithmComplete";
                    JsonObject jsonData2 = new JsonObject();
                    jsonData2.Add("Thresholds", new JsonValue(vals));
                    LogTrial(eventType2, jsonData2);
                    if (enableExhaustiveLogging)
                        SpatialReleaseLogManager.LogPipesAlgorithmComplete(vals);

                    algorithmDone = true; // can't end here since there may be many stimuli rendered through once target number is completed
                }

                // Update Score
                if (!isCorrect)
                {
                    numErrors++;
                    UpdateScore();
                }
                
                // Cleared so a second click on the same trial, if one were accepted, would not be
                // scored again.
                correctButton = -1;
            }
            incorrectButton0 = -1;
            incorrectButton1 = -1;
        }
        else if (listenState == ListenState.Solving)
        {
            string eventType = "SolveInput";
            JsonObject jsonData = new JsonObject();
            jsonData.Add("SolveCount", new JsonValue(solvePressCount));
            jsonData.Add("ResponseColor", new JsonValue(color.ToString()));
            jsonData.Add("ResponseNumber", new JsonValue(number.ToString()));
            LogTrial(eventType, jsonData);
        }

        // Rotate the button/state on this grid
        // Based upon current rotation
        bool isVertical = pipeGrid.CorrectGrid[buttonIndex] == PipeType.LR || pipeGrid.CorrectGrid[buttonIndex] == PipeType.TB;
        switch (pipeGrid.CellState[buttonIndex])
        {
            case PipeState.Unrevealed:
                pipeGrid.CellState[buttonIndex] = PipeState.Rotated90;
                break;
            case PipeState.Rotated180:
                pipeGrid.CellState[buttonIndex] = isCorrectEval ? PipeState.Correct : PipeState.Rotated90;
                break;
            case PipeState.Rotated90:
                pipeGrid.CellState[buttonIndex] = PipeState.Correct;
                break;
            case PipeState.Rotated270:
                // LR and TB shapes, and correct answers, jump from 270 to Correct; other shapes
                // step back to 180.
                pipeGrid.CellState[buttonIndex] = (isCorrectEval || isVertical) ? PipeState.Correct : PipeState.Rotated180;
                break;
            case PipeState.Correct:
                if (isCorrectEval) Debug.LogError("Hint was to press an already correct button!");
                // Clicking a Correct cell turns it away from Correct again, which undoes progress.
                pipeGrid.CellState[buttonIndex] = isVertical ? PipeState.Rotated90 : PipeState.Rotated270;
                break;
        }

        // The displayed shape comes from the solved shape and the new state; the cell is then
        // rebuilt with the matching prefab.
        PipeType newType = PipeGrid.RotatePipe(pipeGrid.CorrectGrid[buttonIndex], pipeGrid.CellState[buttonIndex]);
        pipeGrid.CurrentGrid[buttonIndex] = newType;
        CreateButton(buttonIndex, pipeTypePrefabs[(int)newType]);

        // Check if the pipe grid is complete in a successful manner
        List<int> incorrectList;
        bool isComplete = pipeGrid.IsGridComplete(out incorrectList);
        bool isGridFinished = false;
        bool hasFailed = false;
        // When the grid is complete, the cells listed in incorrectList are given filled sprites:
        // corner shapes get filledLPipe and straight shapes get filledHPipe.
        if (isComplete && incorrectList != null)
        {
            foreach (int i in incorrectList)
            {
                switch (pipeGrid.CurrentGrid[i])
                {
                    case PipeType.LT:
                    case PipeType.LB:
                    case PipeType.RT:
                    case PipeType.RB:
                        pipeButtons[i].GetComponentInChildren<Image>().sprite = filledLPipe;
                        break;
                    case PipeType.LR:
                    case PipeType.TB:
                        pipeButtons[i].GetComponentInChildren<Image>().sprite = filledHPipe;
                        break;
                }
            }
            isGridFinished = true;
        }
        else if (isSolving && solvePressesRemaining <= 0)
        {
            currentScore = 0; // bad solver, no score.
            
            hasFailed = true;
            isGridFinished = true;
        }
        else if (!isSolving)
        {
            SetNextTrial();
        }

        if (isGridFinished)
        {
            string eventType = "GridComplete";
            JsonObject jsonData = new JsonObject();
            jsonData.Add("GridSolved", new JsonValue(!hasFailed));
            LogTrial(eventType, jsonData);
            if (enableExhaustiveLogging) {
                SpatialReleaseLogManager.LogPipesGridComplete(Epoch.Time, !hasFailed);
                SpatialReleaseLogManager.LogPipesFinishRoundDate(DateTime.Now.ToString(), Epoch.Time);
            }

            // After this the solve button is the only active control, and its next press in
            // SolvePressed moves to Complete.
            SetState(hasFailed ? ListenState.ShowingFailedState : ListenState.ShowingSolvedState);
            solveButton.GetComponentInChildren<Text>().text = "Next Level";
        }
    }

    /// <summary>
    /// The grid score is twice the path length minus listens and errors, never below 0. For
    /// example, a 5-cell path with 3 listens and 1 error gives 10 − 4 = 6; with a previous total of
    /// 1 the text reads "07".
    /// </summary>
    void UpdateScore()
    {
        currentScore = Math.Max(0, pipeGrid.CorrectPathLength * 2 - numClues - numErrors);
        if (scoreText != null)
            scoreText.text = $"{previousRoundsScore + currentScore:00}";
    }

    /// <summary>
    /// Changes the state and sets listen, solve and grid usability for it. Everything not named for
    /// the new state is disabled, and a call for the current state does nothing.
    /// </summary>
    void SetState(ListenState newState)
    {
        if (listenState == newState)
            return;

        bool listenInteractable = false;
        bool solveInteractable = false;
        bool gridInteractable = false;
        Color? gridOverrideColor = null;

        switch (newState)
        {
            case ListenState.Initializing: // defaults for buttons are right for this state
                break;
            case ListenState.PlayAfterInitializing: // defaults for buttons are right for this state
                break;
            case ListenState.ReadyToPlay:
                listenInteractable = true;
                // Solve stays disabled in ReadyToPlay until enough answered clicks have been made
                // since the grid started.
                solveInteractable = requiredHintsRemaining <= 0;
                break;
            case ListenState.Playing: // defaults for buttons are right for this state
                break;
            case ListenState.FinishedPlaying:
                gridInteractable = true;
                break;
            case ListenState.Solving:
                gridInteractable = true;
                break;
            case ListenState.ShowingSolvedState:
                solveInteractable = true;
                break;
            case ListenState.ShowingFailedState:
                solveInteractable = true;
                // A failed grid is tinted red; leaving this state restores each cell's saved tint.
                gridOverrideColor = Color.red;
                break;
            case ListenState.Complete: // defaults for buttons are right for this state
                break;
        }

        SetButtonInteractable(listenButton, listenInteractable);
        SetButtonInteractable(solveButton, solveInteractable);
        SetGridInteractable(gridInteractable, gridOverrideColor);
        listenState = newState;
    }

    /// <summary>
    /// Changes a control only when it differs, greying its label text while disabled.
    /// </summary>
    void SetButtonInteractable(Button button, bool interactable)
    {
        if (button.interactable != interactable)
        {
            button.interactable = interactable;
            button.GetComponentInChildren<Text>().color = interactable ? Color.white : Color.grey;
        }
    }

    /// <summary>
    /// Applies usability and tint to all 32 cells at once, using the override color if one is given
    /// and each cell's saved tint otherwise.
    /// </summary>
    void SetGridInteractable(bool interactable, Color? overrideColor)
    {
        for (int i = 0; i < pipeButtons.Length; i++)
        {
            var b = pipeButtons[i];
            b.interactable = interactable;
            b.GetComponent<Image>().color = overrideColor != null ? overrideColor.Value : pipeButtonEnabledColor[i];
        }
    }

    /// <summary>
    /// Wraps a payload in an event carrying EventType and an Epoch millisecond Timestamp. Payload
    /// keys are copied afterward, so a payload key with either of those names replaces it.
    /// </summary>
    void LogTrial(string eventType, JsonObject jsonData)
    {
        var fullEvent = new JsonObject();
        fullEvent.Add("EventType", new JsonValue(eventType));
        fullEvent.Add("Timestamp", new JsonValue(Epoch.Time));

        foreach (var kvp in jsonData)
            fullEvent[kvp.Key] = kvp.Value;

        trialLog.LogJsonObject(fullEvent);
    }

    #endregion

    #region ModePanel Overrides

    /// <summary>
    /// Nothing is needed here; a run is set up by BeginTask.
    /// </summary>
    public override void FocusAcquired()
    {
        
    }

    // Called by the mode system
    public override void FocusLost()
    {
        // Tears down the run: removes the grid objects, clears both clip players, cleans up the
        // assessment and drops the references. With stim null, Update goes idle until the next
        // BeginTask.
        CleanupButtons();

        clipPlayer.Clear();

        Stimuli.PreBuiltNoise.ContinuousClipPlayer.Clear();

        assessment.Cleanup();

        trialLog = null;

        stimulus = null;
        stim = null;
        assessment = null;
        algorithm = null;
        crmPipesTask = null;
    }

    #endregion
}
