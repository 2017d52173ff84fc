/*
 * Decides which additively loaded Unity scene is the app's current window, and opens task, editor
 * and dialog screens by switching to that screen's scene and then handing the screen its data once
 * the scene is ready. Every switch goes through SetWindowState into the SetWindow coroutine. That
 * coroutine snapshots the outgoing view into a copy panel, then deactivates and possibly unloads
 * the old scene. It then loads or reuses the new scene, runs per-scene setup, slides the panels,
 * and finally calls the caller's callback. A stack of scene and state pairs lets an editor open on
 * top of a screen and later pop back to that screen without reloading it. Static flags, set by
 * task launchers and polled each frame in Update, trigger fetching the next server battery stage.
 */
using RALNOFEN.IO;
using RALNOFEN.MonoUtility;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// This script manages caching what was the previous state of the menu.
public class MenuManager : MonoBehaviour
{
#pragma warning disable 414
    /// <summary>
    /// Handed on to the Settings panel during setup, and to the drawing, word list and knowledge
    /// builder engines when their tasks begin.
    /// </summary>
    [Header("Engine References")]
    [SerializeField]
    private DownloadCache downloadCache = null;

    /// <summary>
    /// Both dialogs are initialized in Awake, before Start or Update can show a modal.
    /// </summary>
    [Header("Modals")]
    [SerializeField]
    private ModalDialog modalDialog = null;
    [SerializeField]
    private ModalListDialog modalListDialog = null;
#pragma warning restore

    /// <summary>
    /// Shared with the Settings and Instructions screens during setup; CheckVersion hides it once
    /// start-up has passed the recalibration notice.
    /// </summary>
    [SerializeField]
    private StatusPanel statusPanel = null;

    /// <summary>
    /// Axis along which both the outgoing snapshot and the incoming panel slide during a
    /// transition.
    /// </summary>
    [SerializeField]
    private Axis panelAxis = null;

    /// <summary>
    /// Holds a snapshot of the outgoing screen, so that image can slide away after the old scene
    /// itself has been deactivated.
    /// </summary>
    [SerializeField]
    private CopyPanel copyPanel = null;
    /// <summary>
    /// Duration handed to every slide started here, for the snapshot and the incoming panel alike,
    /// so both move in step.
    /// </summary>
    [SerializeField]
    private float flipTime = 0.3f;

    /// <summary>
    /// One value per window, each with a scene name in GetScene and a case in
    /// PreAwakeSceneInitialization. MAX is not a window: it marks that no window has been shown
    /// yet. A new value needs a case in both switches, or switching to it throws.
    /// </summary>
    public enum WindowState
    {
        Title,
        Battery,
        Assessments,
        QAAQTask,
        QCCQTask,
        SRTask,
        DSITask,
        DigitSequenceTask,
        DialTask,
        YesNoTask,
        OpenInvervalTask,
        REABXTask,
        Settings,
        Manage,
        ViewReports,
        Break,
        Input,
        Survey,
        Instructions,
        SoundLevelWarning,
        Report,
        Visualization,
        MatrixReasoning,
        DogsAndMonkeys,
        CorsiBlocks,
        DrawingTask,
        TrailMakingTask,
        WordListTask,
        QuestionTask,
        PodInitialization,
        CustomSelectionTask,
        PipesTask,
        Avdat,
        ReadingSpeed,
        SpaceRace,
        SpaceRaceTutorial,
        CancellationTask,
        LetterNumberTask,
        NBackTask,
        FlankerTask,
        RuleSwitchTask,
        PL_Assessments,
        PL_ABTask,
        PL_YesNoTask,
        PL_PeripheryTask,
        PL_TLTask,
        PL_LandoltCTask,
        PL_Luminance,
        Pod_ViewCalibration,
        PasatPlusTask,
        MagnitudeComparisonTask,
        NumberLineTask,
        RunningSpanTask,
        NumericalStroopTask,
        PasatPlusTraining,
        GaborContourTask,
        GaborContourTutorial,
        ER40Task,
        Pod_YesNoTask,
        Pod_OpenIntervalTask,
        Pod_CustomSelectionTask,
        Pod_AmbientNoiseMonitoring,
        ControlledEditor,
        KnowledgeBuildersTask,
        MAX
    }

    /// <summary>
    /// Starts at MAX so SetWindow can tell the very first switch, which skips the slide, from every
    /// later one.
    /// </summary>
    private WindowState currentWindowState = WindowState.MAX;
    /// <summary>
    /// Null before the first scene is set, and briefly inside SetWindow between dropping the old
    /// scene and taking the new one. PushCurrentWindowState records nothing while it is null.
    /// </summary>
    private Nullable<UnityEngine.SceneManagement.Scene> currentScene = null;

    /// <summary>
    /// Return path for editors opened on top of a screen. Each entry keeps the loaded scene handle,
    /// so PopWindowState can reactivate that scene instead of loading a fresh copy. SetWindow also
    /// reads the top entry to decide whether an outgoing scene must stay loaded.
    /// </summary>
    private readonly Stack<WindowStackEntry> windowStack = new Stack<WindowStackEntry>();
    /// <summary>
    /// Immutable pair of a scene handle and the window state that scene was showing when it was
    /// pushed.
    /// </summary>
    private struct WindowStackEntry
    {
        public readonly UnityEngine.SceneManagement.Scene scene;
        public readonly WindowState windowState;
        public WindowStackEntry(UnityEngine.SceneManagement.Scene scene, WindowState windowState)
        {
            this.scene = scene;
            this.windowState = windowState;
        }
    }

    /// <summary>
    /// Describes the server battery to request. Its StudyName and the log built from it are sent on
    /// the next server fetch in Update.
    /// </summary>
    public Stimuli.ServerBatteryStageInfo serverBatteryStageInfo = new Stimuli.ServerBatteryStageInfo();
    /// <summary>
    /// Result of the latest server fetch. When it is null an error modal is shown, and nothing is
    /// run.
    /// </summary>
    public Stimuli.BatteryInfo serverBatteryInfo = null;
    /// <summary>
    /// Update fetches the next server stage only when this flag and usingServerBattery are both
    /// true, and then it clears both. The flags are static and public, so other code can set them
    /// without holding this instance.
    /// </summary>
    public static bool sendToServer = false;
    public static bool usingServerBattery = false;
    /// <summary>
    /// Set to true after a successful server fetch, just before BatteryManager runs the fetched
    /// battery.
    /// </summary>
    public static bool pushNewStage = false;

    /// <summary>
    /// One-time setup before the first frame, in this order: time base, modal dialogs, saved data,
    /// then the first window. SetWindow runs synchronously up to its first yield, so the Settings
    /// scene is already loading when Awake returns.
    /// </summary>
    void Awake()
    {
        RALNOFEN.Utility.Epoch.Init();
        // The dialogs are made ready before anything below could raise a modal.
        modalDialog.Initialize();
        modalListDialog.Initialize();

        // Ensure our static variables are reset.
        sendToServer = false;
        usingServerBattery = false;

        // Saved assessments and batteries are loaded before the first window is requested, so they
        // are already in memory when that window's scene is set up.
        Serialization.AssessmentSerialization.DeserializeAll();
        Serialization.BatterySerialization.DeserializeAll();

        // Start with Settings.
        SetWindowState(WindowState.Settings);
    }

    /// <summary>
    /// Shows the recalibration notice once per flagged change. CheckVersion then runs either when
    /// the notice's OK is pressed or straight away.
    /// </summary>
    void Start()
    {
        if(RALNOFEN.Audio.Calibration.RecalibrationNeeded)
        {
            // The flag is cleared before the modal opens, so the notice is not shown again.
            RALNOFEN.Audio.Calibration.RecalibrationNeeded = false;
            ModalDialog.ShowSimpleModal
            (
                ModalDialog.Mode.OK,
                "Recalibration",
                "The calibration procedures and data have changed. It is recommended you recalibrate.",
                (_) => CheckVersion()
            );
        }
        else
        {
            CheckVersion();
        }
    }

    /// <summary>
    /// Last step of start-up; all it does here is hide the status panel.
    /// </summary>
    private void CheckVersion()
    {
        statusPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Polled every frame. Both flags are cleared before the await, so the frames that run while
    /// the request is pending cannot start a second fetch.
    /// </summary>
    private async void Update()
    {
        if(sendToServer)
        {
            if(usingServerBattery)
            {
                sendToServer = false;
                usingServerBattery = false;

                // Show the user a modal since we are about to call a server.
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.NoButton, "Server Battery", "Loading next trials...");

                // Unity resumes an await on its main thread, so the modal and BatteryManager calls
                // below run there.
                serverBatteryInfo = await serverBatteryStageInfo.GetServerBatteryAsync(serverBatteryStageInfo.StudyName, LogManager.LogServerLogs(serverBatteryStageInfo));

                // On a null result an OK error modal is shown, and no battery is run.
                if(null == serverBatteryInfo)
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Error", "Unable to retrieve battery from server.");
                }
                else
                {
                    // Closes the loading modal, marks a new stage, and hands the fetched battery
                    // and its stage info to BatteryManager.
                    ModalDialog.CloseCurrentModal();
                    pushNewStage = true;
                    
                    BatteryManager.RunServerBattery(serverBatteryInfo, serverBatteryStageInfo);
                }
            }
        }
    }

    // Use mode InstantPop to simply switch the scene active state without any panel animation.
    // Use PushToEditor to open a Configuration Panel while preserving the current scene state.
    public void SetWindowState(WindowState windowState, ShowPanelMode mode = ShowPanelMode.InstantSwap, Nullable<UnityEngine.SceneManagement.Scene> scene = null, Action<UnityEngine.SceneManagement.Scene> initializationCallback = null)
    {
        // Switches run as a coroutine because loading and unloading a scene take several frames.
        // The caller returns at once, and initializationCallback fires only when the switch has
        // finished.
        StartCoroutine(SetWindow(windowState, mode, scene, initializationCallback));
    }

    /// <summary>
    /// Records the current screen before switching, so PopWindowState can return to it with its
    /// scene still loaded. The slide uses the PushToEditor direction.
    /// </summary>
    public void PushWindowState(WindowState windowState, Action<UnityEngine.SceneManagement.Scene> initializationCallback = null)
    {
        PushCurrentWindowState();
        SetWindowState(windowState, ShowPanelMode.PushToEditor, null, initializationCallback);
    }

    /// <summary>
    /// One-shot flag, consumed by the next PushCurrentWindowState.
    /// </summary>
    private bool subvertNextWindowPush = false;
    /// <summary>
    /// Makes the next push record nothing. The screen being left then has no return entry, so its
    /// scene is unloaded on the switch unless the stack top happens to name the same state.
    /// </summary>
    public void SubvertNextWindowPush()
    {
        subvertNextWindowPush = true;
    }

    /// <summary>
    /// When a push was subverted this only clears the flag. Nothing is recorded while no scene is
    /// current, for example before the first load completes.
    /// </summary>
    public void PushCurrentWindowState()
    {
        if(subvertNextWindowPush)
        {
            subvertNextWindowPush = false;
        }
        else if(currentScene != null)
        {
            windowStack.Push(new WindowStackEntry((UnityEngine.SceneManagement.Scene)currentScene, currentWindowState));
        }
    }

    /// <summary>
    /// Restores the top entry by passing its stored scene to SetWindowState, so SetWindow
    /// reactivates that scene instead of loading it again. PopFromEditor reverses the slide
    /// direction that PushToEditor uses. The screen being left is unloaded unless the new top entry
    /// names its state. An empty stack makes this a no-op.
    /// </summary>
    public void PopWindowState()
    {
        if(windowStack.Count > 0)
        {
            WindowStackEntry entry = windowStack.Pop();
            SetWindowState(entry.windowState, ShowPanelMode.PopFromEditor, entry.scene);
        }
    }

    public void ClearWindowStack()
    {
        // Drops every return entry. Scenes are unloaded only when they are switched away from, so
        // after this the next switch to a different window unloads the outgoing scene.
        windowStack.Clear();
    }

    /// <summary>
    /// Opens the battery editor on top of the current screen and selects the named battery once the
    /// editor scene is set up.
    /// </summary>
    public void PushBatteryToEditor(string batteryName)
    {
        PushWindowState(WindowState.Battery,
        (scene) => {
            scene.GetMonoBehaviour<BatteryCustomizationUI>().FillSelectedBattery(batteryName);
        });
    }

    /// <summary>
    /// Performs one window switch across several frames: snapshot, deactivate the old scene, load
    /// or reuse the new one, per-scene setup, focus changes, unload, slide, and finally the
    /// caller's callback. Setup runs before the new panel takes focus. The callback runs last,
    /// after any unload has finished.
    /// </summary>
    private IEnumerator SetWindow(WindowState windowState, ShowPanelMode mode, Nullable<UnityEngine.SceneManagement.Scene> scene, Action<UnityEngine.SceneManagement.Scene> initializationCallback)
    {
        // True only for the first switch, because currentWindowState is overwritten below before
        // the first yield.
        bool isInitialScene = currentWindowState == WindowState.MAX;
        bool sameScene = false;
        if(!isInitialScene && currentScene != null)
        {
            // Asking for the state already shown reuses its scene. Nothing is loaded, deactivated
            // or unloaded; the panel only loses and regains focus while the slide plays.
            if(windowState == currentWindowState)
            {
                sameScene = true;
            }
        }
        // With no current scene there is nothing to snapshot, and InstantPop never animates.
        bool useCopyPanel = currentScene != null && mode != ShowPanelMode.InstantPop;

        if(useCopyPanel)
        {
            // The snapshot has to be taken now, while the old scene is still active and visible.
            StartCopyPanel();
        }

        Nullable<UnityEngine.SceneManagement.Scene> previousScene = null;
        bool unloadPreviousScene = false;
        if(!sameScene && currentScene != null)
        {
            // An outgoing scene stays loaded only if the top stack entry names its state, which is
            // what PushCurrentWindowState leaves behind. Example: Battery is shown and pushed,
            // then Assessments opens. The top entry is Battery, equal to the current state, so the
            // Battery scene is only deactivated. Popping back empties the stack, so the
            // Assessments scene is then unloaded. The check compares states, not scene handles.
            if(windowStack.Count == 0 || windowStack.Peek().windowState != currentWindowState)
            {
                unloadPreviousScene = true;
            }

            // The old scene goes inactive at once; the snapshot covers the view until the new
            // panel slides in.
            previousScene = currentScene;
            previousScene.Value.SetActive(false);
            currentScene = null;
        }

        // Set before any yield, so isInitialScene is false for any switch started later, even
        // while this one is still loading.
        currentWindowState = windowState;

        if(!sameScene)
        {
            // Load the requested scene.
            if(scene != null)
            {
                // A scene handed in, as PopWindowState does, is reused as it is, with no loading.
                currentScene = scene;
            }
            else
            {
                string sceneName = GetScene(windowState);
                // Loaded additively, so other loaded scenes stay in memory, including scenes kept
                // alive for the stack. Unity loads by name only those scenes that are included in
                // the build.
                UnityEngine.AsyncOperation loadSceneProgress = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                // The handle is taken right after the load starts, while the scene is still
                // loading; this same handle is later activated, searched for its panel and
                // possibly unloaded.
                currentScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);
                if(currentScene == null)
                {
                    throw new ArgumentException("Cannot find scene named " + sceneName);
                }

                // Waits one frame per pass until the load's completed event sets the captured
                // local flag.
                bool loadComplete = false;
                loadSceneProgress.completed += (_) => loadComplete = true;
                while(!loadComplete)
                {
                    yield return null;
                }
            }
        }

        // Picks which side the panels travel toward: pushes and plain swaps go one way, and pops
        // go the reverse way. InstantPop keeps the default, but no slide is played for it.
        bool newPanelInferior = true;
        switch(mode)
        {
            case ShowPanelMode.PushToEditor:
            case ShowPanelMode.PopToCaller:
            case ShowPanelMode.InstantSwap:
                newPanelInferior = true;
                break;

            case ShowPanelMode.PopFromEditor:
            case ShowPanelMode.PopFromCaller:
                newPanelInferior = false;
                break;

            case ShowPanelMode.InstantPop:
                break;

            // An unrecognized mode is logged and then treated like a push.
            default:
                newPanelInferior = true;
                Debug.LogError(string.Format("Unrecognized ShowPanelMode: {0}", mode));
                break;
        }

        if(useCopyPanel)
        {
            // Slides the snapshot off along the axis. The panel callback passed to Activate drops
            // the copy panel's focus.
            copyPanel.LerpHandler.Activate(flipTime, new ModePanelTranslator(Direction.Up, panelAxis, newPanelInferior ? Orientation.Inferior : Orientation.Superior, 10.0f),
                null, (panel) => { panel.FocusLost(); }, null);
        }

        if(!sameScene)
        {
            // Activation and scene-specific setup happen before FocusAcquired below, so panels are
            // configured before they take focus.
            currentScene.Value.SetActive(true);
            
            PreAwakeSceneInitialization(windowState, (UnityEngine.SceneManagement.Scene)currentScene);

            if(previousScene != null)
            {
                // If we don't inform the previous panel, there can be script-specific state changes seen by the user (example: quit the popup and the bottom panel's tabs shift/re-align themselves).
                previousScene.Value.GetMonoBehaviour<ModePanel>().FocusLost();
            }
        }

        // If it's the same scene, focusLost/focusAcquired here instead of earlier (to avoid seeing state change ahead of swipe animation).
        ModePanel newModePanel = currentScene.Value.GetMonoBehaviour<ModePanel>();
        if(sameScene)
        {
            newModePanel.FocusLost();
        }
        // Every switch, whether to the same scene or a new one, ends with the incoming panel
        // taking focus.
        newModePanel.FocusAcquired();

        if(unloadPreviousScene)
        {
            // Unloading starts only after the new panel has focus, and the coroutine waits for it
            // to finish. The callback below therefore never runs while the old scene is still
            // being unloaded.
            UnityEngine.AsyncOperation unloadSceneProgress = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(previousScene.Value);
            while(!unloadSceneProgress.isDone)
            {
                yield return null;
            }
        }

        // If we planned for a panel animation, start it now.
        if(mode != ShowPanelMode.InstantPop && !isInitialScene)
        {
            // The incoming panel slides in from the side opposite to the one the snapshot leaves
            // toward. The first switch and InstantPop skip this slide.
            ModePanelTranslator action = new ModePanelTranslator(Direction.Down, panelAxis, newPanelInferior ? Orientation.Superior : Orientation.Inferior, 10.0f);
            newModePanel.LerpHandler.Activate(flipTime, action, null, null, null);
            action.CallAction(0.0f); // Setting this to time zero, instead of null, will change the inferiority action earlier ahead of the first frame render.
        }
        else
        {
            // Set panel for the applicable instant mode while main panel renderers are off.
            newModePanel.RectTransform.localPosition = Vector2.zero;
        }

        // Runs last, after loading, setup, focus and any unload, so Initiate methods start their
        // task on a fully prepared scene. The argument is the scene that is now current.
        initializationCallback?.Invoke((UnityEngine.SceneManagement.Scene)currentScene);
    }

    // NOTE: This method is used to configure the scene before it becomes Awake, which is necessary for critical methods to run properly (example: SoundManager will play the sound it has when it goes Awake so setting the sound ahead of its time is necessary).
    private void PreAwakeSceneInitialization(WindowState windowState, UnityEngine.SceneManagement.Scene scene)
    {
        // Only screens that need references from this manager before they wake are set up here;
        // the listed task and dialog states do nothing. A state with no case here, such as MAX,
        // throws.
        switch(windowState)
        {
            case WindowState.Settings:
                // Settings is the only screen here that receives the download cache, along with
                // this manager and the status panel.
                scene.GetMonoBehaviour<SettingsInnerPanel>().Initialize(this, downloadCache, statusPanel);
                break;

            case WindowState.Title:
                scene.GetMonoBehaviour<TitleScreenUI>().Initialize(this);
                break;

            case WindowState.Assessments:
                scene.GetMonoBehaviour<AssessmentSettingsUI>().Initialize(this);
                break;

            case WindowState.Battery:
                scene.GetMonoBehaviour<BatteryCustomizationUI>().Initialize(this);
                break;

            case WindowState.Manage:
                scene.GetMonoBehaviour<ManagePanelUI>().Initialize(this);
                break;

            case WindowState.ViewReports:
                scene.GetMonoBehaviour<ViewReportsPanelUI>().Initialize(this);
                break;

            case WindowState.Instructions:
                // Instructions receives the status panel rather than this manager.
                scene.GetMonoBehaviour<InstructionsPanelUI>().Initialize(statusPanel);
                break;

            case WindowState.PL_Assessments:
                scene.GetMonoBehaviour<PLAssessmentSettingsUI>().Initialize(this);
                break;

            case WindowState.PL_Luminance:
                scene.GetMonoBehaviour<PL.LuminanceCalibrationUI>().Initialize(this);
                break;

            case WindowState.Pod_ViewCalibration:
                scene.GetMonoBehaviour<Pod.ViewPodCalibrationPanel>().Initialize(this);
                break;

            case WindowState.ControlledEditor:
                scene.GetMonoBehaviour<ControlledSettingsUI>().Initialize(this);
                break;
            
            case WindowState.SoundLevelWarning:
                // Currently, nothing is needed to configure the Dialog while it is still deactivated.
                break;

            case WindowState.QAAQTask:
            case WindowState.QCCQTask:
            case WindowState.SRTask:
            case WindowState.DSITask:
            case WindowState.DigitSequenceTask:
            case WindowState.DialTask:
            case WindowState.YesNoTask:
            case WindowState.OpenInvervalTask:
            case WindowState.REABXTask:
            case WindowState.Break:
            case WindowState.Input:
            case WindowState.Survey:
            case WindowState.Report:
            case WindowState.Visualization:
            case WindowState.MatrixReasoning:
            case WindowState.DogsAndMonkeys:
            case WindowState.CorsiBlocks:
            case WindowState.DrawingTask:
            case WindowState.TrailMakingTask:
            case WindowState.WordListTask:
            case WindowState.QuestionTask:
            case WindowState.PodInitialization:
            case WindowState.CustomSelectionTask:
            case WindowState.PipesTask:
            case WindowState.Avdat:
            case WindowState.ReadingSpeed:
            case WindowState.SpaceRace:
            case WindowState.SpaceRaceTutorial:
            case WindowState.CancellationTask:
            case WindowState.LetterNumberTask:
            case WindowState.NBackTask:
            case WindowState.FlankerTask:
            case WindowState.RuleSwitchTask:
            case WindowState.PL_ABTask:
            case WindowState.PL_YesNoTask:
            case WindowState.PL_PeripheryTask:
            case WindowState.PL_TLTask:
            case WindowState.PL_LandoltCTask:
            case WindowState.PasatPlusTask:
            case WindowState.MagnitudeComparisonTask:
            case WindowState.NumberLineTask:
            case WindowState.RunningSpanTask:
            case WindowState.NumericalStroopTask:
            case WindowState.PasatPlusTraining:
            case WindowState.GaborContourTask:
            case WindowState.GaborContourTutorial:
            case WindowState.ER40Task:
            case WindowState.Pod_YesNoTask:
            case WindowState.Pod_OpenIntervalTask:
            case WindowState.Pod_CustomSelectionTask:
            case WindowState.Pod_AmbientNoiseMonitoring:
            case WindowState.KnowledgeBuildersTask:
                // Nothing to do as they are fed the information with a callback (or otherwise fetch it normally) after Awake has been triggered.
                break;

            default:
                throw new Exception(string.Format("WindowState Unsupported: {0}", windowState));
        }
    }

    private string GetScene(WindowState windowState)
    {
        // Maps each window state to the scene name loaded for it. Several names differ from their
        // state's name (SRTask loads CRMGridTaskScene, CancellationTask loads D2), so look names
        // up here rather than derive them. A state with no case, such as MAX, throws.
        switch(windowState)
        {
            case WindowState.Title:
                return "TitleScene";

            case WindowState.Settings:
                return "SettingsMenuScene";

            case WindowState.Battery:
                return "BatteryEditorScene";

            case WindowState.Assessments:
                return "AssessmentEditorScene";
                
            case WindowState.Manage:
                return "ManageEditorScene";

            case WindowState.ViewReports:
                return "ViewReportsScene";

            case WindowState.Instructions:
                return "InstructionsScene";

            case WindowState.SoundLevelWarning:
                return "SoundLevelWarningScene";

            case WindowState.Input:
                return "InputScene";

            case WindowState.Break:
                return "BreakScene";

            case WindowState.Report:
                return "ReportScene";
            
            case WindowState.PodInitialization:
                return "PodInitializationScene";

            case WindowState.Visualization:
                return "VisualizationScene";

            case WindowState.QAAQTask:
                return "QAAQTaskScene";

            case WindowState.QCCQTask:
                return "QCCQTaskScene";

            case WindowState.SRTask:
                return "CRMGridTaskScene";

            case WindowState.REABXTask:
                return "SwipeTaskScene";

            case WindowState.DialTask:
                return "DialTaskScene";

            case WindowState.DSITask:
                return "DichoticSentencesTaskScene";

            case WindowState.DigitSequenceTask:
                return "DigitSequenceTaskScene";

            case WindowState.YesNoTask:
                return "YesNoTaskScene";

            case WindowState.OpenInvervalTask:
                return "OpenIntervalTaskScene";

            case WindowState.CustomSelectionTask:
                return "CustomSelectionTaskScene";

            case WindowState.CorsiBlocks:
                return "CorsiTaskScene";

            case WindowState.MatrixReasoning:
                return "MatrixReasoningTaskScene";

            case WindowState.DogsAndMonkeys:
                return "DogsAndMonkeysTaskScene";

            case WindowState.Survey:
                return "SurveyScene";

            case WindowState.WordListTask:
                return "WordListScene";

            case WindowState.DrawingTask:
                return "DrawingScene";

            case WindowState.TrailMakingTask:
                return "TrailMakingScene";

            case WindowState.QuestionTask:
                return "QuestionScene";

            case WindowState.PipesTask:
                return "PipesScene";

            case WindowState.Avdat:
                return "AvdatScene";

            case WindowState.ReadingSpeed:
                return "ReadingSpeedScene";

            case WindowState.SpaceRace:
                return "SpaceRaceScene";

            case WindowState.SpaceRaceTutorial:
                return "SpaceRaceTutorialScene";

            case WindowState.CancellationTask:
                return "D2";

            case WindowState.LetterNumberTask:
                return "LetterNumberSpan";

            case WindowState.FlankerTask:
                return "Flanker";

            case WindowState.NBackTask:
                return "nearTransferTask";

            case WindowState.RuleSwitchTask:
                return "RuleSwitch";

            case WindowState.PL_Assessments:
                return "PLAssessmentEditorScene";

            case WindowState.PL_ABTask:
                return "PLABTaskScene";

            case WindowState.PL_YesNoTask:
                return "PLYesNoTaskScene";

            case WindowState.PL_PeripheryTask:
                return "PLPeripheryTaskScene";

            case WindowState.PL_TLTask:
                return "PLTLTaskScene";

            case WindowState.PL_LandoltCTask:
                return "PLLandoltCTaskScene";

            case WindowState.PL_Luminance:
                return "PLLuminanceScene";

            case WindowState.Pod_ViewCalibration:
                return "PodViewCalibrationScene";

            case WindowState.PasatPlusTask:
                return "PASATPlusScene";

            case WindowState.PasatPlusTraining:
                return "PASATPlusTrainingScene";

            case WindowState.MagnitudeComparisonTask:
                return "MagnitudeComparisonTaskScene";

            case WindowState.NumberLineTask:
                return "NumberLineTaskScene";

            case WindowState.RunningSpanTask:
                return "RunningSpanTaskScene";

            case WindowState.NumericalStroopTask:
                return "NumericalStroopTaskScene";

            case WindowState.GaborContourTask:
                return "VisionContourTaskScene";

            case WindowState.GaborContourTutorial:
                return "VisionContourTutorialScene";

            case WindowState.ER40Task:
                return "ER40Scene";

            case WindowState.Pod_YesNoTask:
                return "PodYesNoTaskScene";

            case WindowState.Pod_OpenIntervalTask:
                return "PodOpenIntervalTaskScene";

            case WindowState.Pod_CustomSelectionTask:
                return "PodCustomSelectionTaskScene";

            case WindowState.Pod_AmbientNoiseMonitoring:
                return "PodAmbientNoiseMonitoringScene";

            case WindowState.ControlledEditor:
                return "ControlledEditorScene";

            case WindowState.KnowledgeBuildersTask:
                return "KnowledgeBuildersScene";

            default:
                throw new Exception(string.Format("WindowState Unsupported: {0}", windowState));
        }
    }

    public void InitiateInstructions(Stimuli.InstructionsStageInfo instructionsStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // Launchers like this one switch with PushToEditor but do not push onto the window stack.
        // The screen being left is therefore unloaded unless the stack top names its state. The
        // stage data reaches the new screen through the callback, once the scene is ready.
        SetWindowState(WindowState.Instructions, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<InstructionsPanelUI>().ShowInstructions(instructionsStageInfo, scriptContext);
        });
    }

    public void InitiateSoundLevelWarning()
    {
        // The sound level dialog needs no setup before activation; it is shown through the
        // callback once its scene is current.
        SetWindowState(WindowState.SoundLevelWarning, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<SoundLevelDialog>().Show();
        });
    }

    public void InitiateSpaceRaceTutorial(Stimuli.SpaceRaceTutorialStageInfo tutorialStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // The tutorial for the space race is started in its own scene, apart from the SpaceRace
        // window that InitiateTask uses.
        SetWindowState(WindowState.SpaceRaceTutorial, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<SpaceRaceEngineTutorial>().StartSpaceRaceInstructions(tutorialStageInfo, scriptContext);
        });
    }

    public void InitiateSurvey(Stimuli.SurveyStageInfo surveyStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Survey, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<SurveyPanelUI>().StartSurvey(surveyStageInfo, scriptContext);
        });
    }

    public void InitiateVisualization(Stimuli.AssessmentInfo assessmentInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // Receives the whole assessment info rather than a stage info, together with the script
        // context.
        SetWindowState(WindowState.Visualization, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<VisualizationPanelUI>().ShowVisualization(assessmentInfo, scriptContext);
        });
    }

    public void InitiateMatrixReasoning(Stimuli.MatrixReasoningStageInfo matrixReasoningStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.MatrixReasoning, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<Cognitive.MatrixReasoning.MatrixReasoningEngine>().PrepareMRAssessment(matrixReasoningStageInfo, scriptContext);
        });
    }

    public void InitiateDogsAndMonkeys(Stimuli.DogsAndMonkeysStageInfo dogsAndMonkeysStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.DogsAndMonkeys, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<Cognitive.DogsAndMonkeys.DogsAndMonkeysEngine>().PrepareAssessment(dogsAndMonkeysStageInfo, scriptContext);
        });
    }

    public void InitiateCorsiBlocks(Stimuli.CorsiBlocksStageInfo corsiBlocksStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // Unlike the other launchers, this one also raises sendToServer. Update then starts a
        // server fetch on a later frame if usingServerBattery is also set, while this switch may
        // still be loading its scene.
        sendToServer = true;
        SetWindowState(WindowState.CorsiBlocks, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<Cognitive.CorsiBlocks.NeoCorsiBlocksEngine>().PrepareAssessment(corsiBlocksStageInfo, scriptContext);
        });
    }

    public void InitiateDrawingTask(ACT.Drawing.DrawingBaseStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // The drawing engine also receives the download cache.
        SetWindowState(WindowState.DrawingTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<DrawingTaskEngine>().BeginTask(stageInfo, scriptContext, downloadCache);
        });
    }

    public void InitiateTrailMakingTask(ACT.TrailMaking.TrailMakingBaseStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.TrailMakingTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<TrailMakingTaskEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateWordListTask(ACT.WordList.WordListBaseStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // The word list engine receives the stage info and the download cache.
        SetWindowState(WindowState.WordListTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<WordListTaskEngine>().BeginTask(stageInfo, downloadCache);
        });
    }

    public void InitiateQuestionTask(ACT.Question.QuestionBaseStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // The question engine is also handed this manager.
        SetWindowState(WindowState.QuestionTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<QuestionTaskEngine>().BeginTask(stageInfo, scriptContext, this);
        });
    }

    public void InitiateAvdatTask(Stimuli.AvdatStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Avdat, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<AvdatTaskEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateReadingSpeedTask(Stimuli.ReadingSpeedStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.ReadingSpeed, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<ReadingSpeedTaskEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateCancellationTask(Stimuli.CancellationTaskStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.CancellationTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<D2Engine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateLetterNumberTask(Stimuli.LetterNumberStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.LetterNumberTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<LetterNumberSpanEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateFlankerTask(Stimuli.FlankerStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.FlankerTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<FlankerEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateNBackTask(Stimuli.NBackStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // The N-back task is begun on the JalveMexBase component found in the nearTransferTask
        // scene.
        SetWindowState(WindowState.NBackTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<Jalvemex.JalveMexBase>().BeginNBackTask(stageInfo, scriptContext);
        });
    }

    public void InitiateRuleSwitchTask(Stimuli.RuleSwitchStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.RuleSwitchTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<RuleSwitchEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiatePasatPlusTask(Stimuli.PasatPlusStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.PasatPlusTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<PasatPlusEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateMagnitudeComparisonTask(Stimuli.MagnitudeComparisonTaskStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.MagnitudeComparisonTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            // The magnitude comparison, number line, running span, numerical stroop and PASAT
            // training screens begin their tasks on the scene's mode panel component, not on a
            // separate engine.
            scene.GetMonoBehaviour<MagnitudeComparisonTaskModePanel>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateNumberLineTask(Stimuli.NumberLineTaskStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.NumberLineTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<NumberLineTaskModePanel>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateRunningSpanTask(Stimuli.RunningSpanTaskStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.RunningSpanTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<RunningSpanTaskModePanel>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateNumericalStroopTask(Stimuli.NumericalStroopTaskStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.NumericalStroopTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<NumericalStroopTaskModePanel>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiatePasatPlusTraining(Stimuli.PasatPlusTrainingStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.PasatPlusTraining, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<PasatPlusTrainingModePanel>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateGaborContourTask(Stimuli.GaborContourTaskStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.GaborContourTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<Vision.GaborContourTaskEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateGaborContourTutorial(Stimuli.GaborContourTutorialStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.GaborContourTutorial, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<Vision.GaborContourTutorialEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateER40Task(Stimuli.ER40StageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.ER40Task, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<ER40Engine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiatePodYesNoTask(Stimuli.Pod.PodYesNoStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Pod_YesNoTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<Pod.PodYesNoTaskEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiatePodOpenIntervalTask(Stimuli.Pod.PodOpenIntervalStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Pod_OpenIntervalTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<Pod.PodOpenIntervalTaskEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiatePodCustomSelectionTask(Stimuli.Pod.PodCustomSelectionStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Pod_CustomSelectionTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<Pod.PodCustomSelectionTaskEngine>().BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateKnowledgeBuildersTask(Stimuli.KBStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.KnowledgeBuildersTask, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            // The knowledge builders panel receives the stage info and the download cache.
            scene.GetMonoBehaviour<KnowledgeBuilder.KBModePanel>().BeginTask(stageInfo, downloadCache);
        });
    }

    public void InitiateTask(Stimuli.AssessmentInfo assessment, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext, bool hideTransition)
    {
        // hideTransition selects InstantPop, which swaps scenes without the snapshot or the slide.
        // The error breaks below always use a PushToEditor transition, whatever this flag says.
        ShowPanelMode mode = hideTransition ? ShowPanelMode.InstantPop : ShowPanelMode.PushToEditor;
        // Routes a general assessment to its scene by TaskType. Type names differ from window
        // names: _4I2A maps to QAAQTask, CRMGrid to SRTask, CRMPipes to PipesTask and
        // SpaceRacePipes to SpaceRace.
        switch(assessment.TaskType)
        {
            // The two unsupported interval types open an error break that does not end on its own
            // but can be skipped.
            case TaskType._4I2C:
                InitiateErrorBreak("Four Interval Choice Tasks\n\nNot Yet Fully Implemented: " + assessment.Name, 6, false, true, scriptContext);
                break;

            case TaskType._3I2A:
                InitiateErrorBreak("Three Interval Tasks\n\nNot Yet Fully Implemented: " + assessment.Name, 6, false, true, scriptContext);
                break;

            case TaskType._4I2A:
                SetWindowState(WindowState.QAAQTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<QAAQTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            case TaskType.CRMGrid:
                SetWindowState(WindowState.SRTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<SpatialReleaseEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            case TaskType.CRMPipes:
                SetWindowState(WindowState.PipesTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<PipesTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            case TaskType.SpaceRacePipes:
                SetWindowState(WindowState.SpaceRace, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<SpaceRaceEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            case TaskType.REABX:
                SetWindowState(WindowState.REABXTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<SwipeTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            case TaskType.DSI:
                SetWindowState(WindowState.DSITask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<DichoticSentencesTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            case TaskType.DigitSequence:
                SetWindowState(WindowState.DigitSequenceTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<DigitSequenceEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            case TaskType.DialTask:
                SetWindowState(WindowState.DialTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<DialTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            case TaskType.YesNo:
                SetWindowState(WindowState.YesNoTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<YesNoTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            case TaskType.OpenInterval:
                SetWindowState(WindowState.OpenInvervalTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<OpenIntervalTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            case TaskType.CustomSelection:
                SetWindowState(WindowState.CustomSelectionTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<CustomSelectionTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;

            default:
                // An unknown type is logged here, and logged again by InitiateErrorBreak with the
                // break text.
                Debug.LogError(string.Format("Unexpected TaskType: {0}", assessment.TaskType));
                InitiateErrorBreak(string.Format("Unexpected TaskType ({0}) for Task: {1}", assessment.TaskType, assessment.Name), 6, false, true, scriptContext);
                break;
        }
    }

    public void InitiatePLTask(Stimuli.PL.PLAssessmentInfo assessment, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext, bool hideTransition)
    {
        // Same routing as InitiateTask, for the PL family of task types, with the same
        // hideTransition handling.
        ShowPanelMode mode = hideTransition ? ShowPanelMode.InstantPop : ShowPanelMode.PushToEditor;
        switch(assessment.TaskType)
        {
            case Stimuli.PL.PLTaskType.ABTask:
                SetWindowState(WindowState.PL_ABTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<PL.ABTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;
                
            case Stimuli.PL.PLTaskType.YesNoTask:
                SetWindowState(WindowState.PL_YesNoTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<PL.YesNoTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;
                
            case Stimuli.PL.PLTaskType.PeripheryTask:
                SetWindowState(WindowState.PL_PeripheryTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<PL.Periphery.PeripheryTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;
                
            case Stimuli.PL.PLTaskType.TLTask:
                SetWindowState(WindowState.PL_TLTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<PL.TL.TLTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;
                
            case Stimuli.PL.PLTaskType.LandoltCTask:
                SetWindowState(WindowState.PL_LandoltCTask, mode, initializationCallback:
                (scene) => {
                    scene.GetMonoBehaviour<PL.LandoltC.LandoltCTaskEngine>().BeginTask(assessment, scriptContext);
                });
                break;
                
            default:
                // An unknown PL type falls back to the same skippable error break.
                Debug.LogError(string.Format("Unexpected TaskType: {0}", assessment.TaskType));
                InitiateErrorBreak(string.Format("Unexpected PLTaskType ({0}) for Task: {1}", assessment.TaskType, assessment.Name), 6, false, true, scriptContext);
                break;
        }
    }

    public void InitiateAmbientMonitoring(Stimuli.AmbientNoiseStageInfo ambientNoiseStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // Opens the ambient noise monitor and passes it the stage info and the script context once
        // its scene is current.
        SetWindowState(WindowState.Pod_AmbientNoiseMonitoring, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<AmbientNoiseMonitorPanelUI>().ShowAmbientNoiseMonitoring(ambientNoiseStageInfo, scriptContext);
        });
    }

    public void InitiateLockdown(string message, bool showQuitButton)
    {
        // Reuses the Instructions scene as a lockdown screen with a fixed title; no script context
        // is involved.
        SetWindowState(WindowState.Instructions, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<InstructionsPanelUI>().ShowLockdown("Session Completed", message, showQuitButton);
        });
    }

    public void InitiateBreak(Stimuli.BreakStageInfo breakStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // Starts a break screen from stage info.
        SetWindowState(WindowState.Break, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<BreakPanelUI>().StartBreak(breakStageInfo, scriptContext);
        });
    }

    public void InitiateErrorBreak(string breakText, int breakDuration, bool automaticallyEnd, bool allowSkip, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // Uses the same Break scene as InitiateBreak, but driven by explicit text, duration and
        // end options instead of stage info.
        SetWindowState(WindowState.Break, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<BreakPanelUI>().StartBreak(breakText, breakDuration, automaticallyEnd, allowSkip, scriptContext);
        });

        // Logged at once, before the scene switch, which finishes on later frames.
        Debug.LogError("Error break initiated with message: " + breakText);
    }

    public void InitiatePodInitialization(Stimuli.Pod.PodInitializationStageInfo podInitializationStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // Pod initialization gets its stage info and script context only after its scene is set up
        // and focused.
        SetWindowState(WindowState.PodInitialization, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<Pod.PodInitializationPanelUI>().StartPodInitialization(podInitializationStageInfo, scriptContext);
        });
    }

    public void InitiateInput(Stimuli.InputStageInfo inputStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // The input screen starts collecting input from its stage info once its scene is ready.
        SetWindowState(WindowState.Input, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<InputPanelUI>().StartInput(inputStageInfo, scriptContext);
        });
    }

    public void InitiateReport(Stimuli.ReportStageInfo reportStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // The report screen is shown with its stage info once its scene is ready.
        SetWindowState(WindowState.Report, ShowPanelMode.PushToEditor, initializationCallback:
        (scene) => {
            scene.GetMonoBehaviour<ReportPanelUI>().ShowReport(reportStageInfo, scriptContext);
        });
    }

    private void StartCopyPanel()
    {
        // The snapshot is taken, the copy panel gains focus and is centred, so it covers the view
        // exactly before anything changes underneath it.
        copyPanel.TakeSnapshot();
        copyPanel.FocusAcquired();
        copyPanel.RectTransform.localPosition = Vector2.zero;
    }

    /// <summary>
    /// Plays the same slide as a window switch, but for panel changes within one scene. The
    /// snapshot covers the view, betweenSwipeAction changes content out of sight, then the snapshot
    /// slides out and the given panel slides in. afterSwipeAction is passed to the incoming panel's
    /// Activate.
    /// </summary>
    public void SimulatePanelSwipe(ModePanel panel, Action betweenSwipeAction = null, Action<ModePanel> afterSwipeAction = null, bool newPanelInferior = true)
    {
        // "panel" param is used to tell which panel will come into focus (inferior panel if inferior == true, vice-versa).
        StartCopyPanel();

        // Runs after the snapshot, so whatever it changes stays hidden until the slide.
        if(betweenSwipeAction != null)
        {
            betweenSwipeAction();
        }

        // newPanelInferior picks the directions in the same way SetWindow does for a push (true)
        // or a pop (false).
        copyPanel.LerpHandler.Activate(flipTime, new ModePanelTranslator(Direction.Up, panelAxis, newPanelInferior ? Orientation.Inferior : Orientation.Superior, 10.0f),
            null, (b) => { b.FocusLost(); }, null);

        ModePanelTranslator action = new ModePanelTranslator(Direction.Down, panelAxis, newPanelInferior ? Orientation.Superior : Orientation.Inferior, 10.0f);
        panel.LerpHandler.Activate(flipTime, action, null, afterSwipeAction, null);
        // Moves the panel to its start position now, before the next frame is rendered.
        action.CallAction(0.0f);
    }

    public void PushSharedAssessmentToEditor(Stimuli.AssessmentInfo assessment)
    {
        // Opens the assessment editor on top of the current screen with a shared assessment
        // loaded; PopWindowState returns to the screen that was left.
        PushWindowState(WindowState.Assessments,
        (scene) => {
            scene.GetMonoBehaviour<AssessmentSettingsUI>().LoadAssessmentInfo(assessment);
        });
    }

    public void PushLocalAssessmentToEditor(Stimuli.LocalAssessmentStageInfo localAssessmentStageInfo)
    {
        // Same editor, loaded from a local assessment stage instead of a shared assessment.
        PushWindowState(WindowState.Assessments,
        (scene) => {
            scene.GetMonoBehaviour<AssessmentSettingsUI>().LoadLocalAssessmentInfo(localAssessmentStageInfo);
        });
    }

    public void PushLocalPLAssessmentToEditor(Stimuli.PL.LocalPLAssessmentStageInfo localPLAssessmentStageInfo)
    {
        // Opens the PL assessment editor on top of the current screen with a local PL stage
        // loaded.
        PushWindowState(WindowState.PL_Assessments,
        (scene) => {
            scene.GetMonoBehaviour<PLAssessmentSettingsUI>().LoadLocalAssessmentInfo(localPLAssessmentStageInfo);
        });
    }

    public void PushControlledStageInfoToEditor(Stimuli.ControlledStageInfo controlledStageInfo)
    {
        // Opens the controlled settings editor on top of the current screen with the given stage
        // loaded; PopWindowState returns to the screen that was left.
        PushWindowState(WindowState.ControlledEditor,
        (scene) => {
            scene.GetMonoBehaviour<ControlledSettingsUI>().LoadControlledStageInfo(controlledStageInfo);
        });
    }
}
