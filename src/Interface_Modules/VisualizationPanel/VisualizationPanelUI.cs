/*
 * Shows sound visualizations for an assessment. ShowVisualization clones the assessment and calls
 * InitiateRun, which initializes parameters, scripts and the task's algorithm and starts building
 * a stimulus set, then disables the action buttons. Update polls each frame while waiting is set.
 * Once the selected interval's sound is ready, Update either reports an error or draws the graphic
 * and enables the buttons. Simulate buttons feed results to the algorithm and rebuild the set,
 * restart re-runs initialization, and save writes WAV files plus a one-time JSON. FocusLost
 * releases the player, assessment, algorithm and stimulus collection.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.Study;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Stimuli;

public class VisualizationPanelUI : ModePanel
{
    // ============================================================
    #region Constants

    private readonly bool[] standardVisualizationSet = new bool[] { true, false };
    /// <summary>
    /// Passed to BuildSet with one entry per interval. Full sets build two intervals, Target at
    /// index 0 and Standard at index 1, matching the interval dropdown and SaveSetAsWav.
    /// Target-only sets build just index 0.
    /// </summary>
    private readonly bool[] targetOnlyVisualizationSet = new bool[] { true };

    #endregion
    
    #region UIReferencesDefinitions

    [Header("Engine References")]
    [SerializeField] RALNOFENClipPlayer clipPlayer;

    [Header("UI Elements")]
    [SerializeField] Dropdown plotTypeDropdown;
    [SerializeField] Dropdown intervalDropdown;
    [SerializeField] Dropdown channelDropdown;
    [SerializeField] GameObject visualizationWidgetArea;
    [SerializeField] Text visualizationTitle;
    [SerializeField] RectTransform titlePanel;
    [SerializeField] RectTransform bodyPanel;

    [Header("Buttons")]
    [SerializeField] Button playButton;
    [SerializeField] Button regenerateButton;
    [SerializeField] Button saveWavButton;
    [SerializeField] Button closeButton;
    [SerializeField] Button simulateCorrectButton;
    [SerializeField] Button simulateIncorrectButton;
    [SerializeField] Button simulateRestartButton;
    [SerializeField] Button simulateParametersButton;

    [Header("Parameters")]
    [SerializeField] RectTransform parameterPanel;
    [SerializeField] Text parameterText1;
    [SerializeField] Text parameterText2;
    
    #endregion

    private StimulusCollectionRenderer stimCollection;
    /// <summary>
    /// Cleared for dial tasks in InitiateRun. While false, the simulate-incorrect button stays
    /// disabled.
    /// </summary>
    private bool showSimulateError = true;
    /// <summary>
    /// Chosen per task type in InitiateRun. It selects the two- or one-interval set and decides
    /// whether the interval dropdown is visible.
    /// </summary>
    private bool fullStimulusSet = true;
    /// <summary>
    /// True while a set is being built. Update polls only when it is set, and ChangedPlotType
    /// ignores dropdown changes while it is set.
    /// </summary>
    private bool waiting = false;
    /// <summary>
    /// Limits the assessment JSON to one write per focus. FocusAcquired clears it.
    /// </summary>
    private bool taskSerialized = false;
    private bool showingParameters = false;
    /// <summary>
    /// Reset to 1 by InitiateRun and incremented by each simulated result. It is shown as the first
    /// parameter line.
    /// </summary>
    private int trialNum = 1;

    /// <summary>
    /// Dropdown indices are cast straight to enums, so option order must match enum values: plot
    /// types are added from PlotType.word upward, and channels as Left, Right, Both.
    /// </summary>
    private PlotType CurrentPlotType => (PlotType)plotTypeDropdown.value;
    private int CurrentInterval => intervalDropdown.value;
    private AudioChannel CurrentChannel => (AudioChannel)channelDropdown.value;

    private GlobalRuntimeContext scriptContext;
    private AssessmentInfo assessment;
    private IAlgorithm algorithm;

    private void Awake()
    {
        closeButton.onClick.AddListener(ClosePanel);
        regenerateButton.onClick.AddListener(Regenerate);
        playButton.onClick.AddListener(Play);
        saveWavButton.onClick.AddListener(SaveSetAsWav);
        simulateCorrectButton.onClick.AddListener(SimulateCorrect);
        simulateIncorrectButton.onClick.AddListener(SimulateIncorrect);
        simulateRestartButton.onClick.AddListener(SimulateRestart);
        simulateParametersButton.onClick.AddListener(ToggleParameters);

        // populate the dropdown from the model
        var options = new List<string>();
        // Adds each PlotType from word up to, but not including, PlotType.count.
        for (var i = PlotType.word; i < PlotType.count; i++) options.Add(i.ToDisplayName());
        plotTypeDropdown.ClearOptions();
        plotTypeDropdown.AddOptions(options);
        plotTypeDropdown.value = 0;
        plotTypeDropdown.RefreshShownValue();
        // All three dropdowns share ChangedPlotType, so any change redraws the current interval,
        // plot type and channel.
        plotTypeDropdown.onValueChanged.AddListener(ChangedPlotType);

        intervalDropdown.ClearOptions();
        intervalDropdown.AddOptions(new List<string> { "Target", "Standard" });
        intervalDropdown.value = 0;
        intervalDropdown.RefreshShownValue();
        intervalDropdown.onValueChanged.AddListener(ChangedPlotType);

        channelDropdown.ClearOptions();
        channelDropdown.AddOptions(new List<string>{"Left", "Right", "Both"});
        channelDropdown.value = 0;
        channelDropdown.RefreshShownValue();
        channelDropdown.onValueChanged.AddListener(ChangedPlotType);
    }

    private void ClosePanel()
    {
        // Stops Update's polling and drops the set before handing control back to the battery.
        stimCollection = null;
        waiting = false;
        BatteryManager.AdvanceBatteryStage();
    }

    private void ObliterateWidgets() {
        // Destroy removes objects at the end of the frame, so iterating the children while
        // destroying them is allowed.
        foreach (Transform child in visualizationWidgetArea.transform)
        {
            Destroy(child.gameObject);
        }
    }

    public void ShowVisualization(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        ObliterateWidgets();

        // Initialization and simulated trials act on this clone, not on the assessmentInfo
        // reference passed in.
        assessment = assessmentInfo.Clone();
        this.scriptContext = scriptContext;

        // Without an assessment name, the first stimulus's selection title is shown.
        visualizationTitle.text = assessment.Name ?? assessment.StimulusCollection.Stimuli[0].GetSelectionTitle();

        // InitiateRun sets fullStimulusSet, so it must run before the interval dropdown's
        // visibility is set below.
        InitiateRun();
        
        intervalDropdown.gameObject.SetActive(fullStimulusSet);

        plotTypeDropdown.value = 0;
        plotTypeDropdown.RefreshShownValue();
        intervalDropdown.value = 0;
        intervalDropdown.RefreshShownValue();
        channelDropdown.value = 0;
        channelDropdown.RefreshShownValue();
        
        // The buttons stay disabled until Update finds the built sound and re-enables them.
        saveWavButton.interactable = false;
        regenerateButton.interactable = false;
        playButton.interactable = false;
        simulateCorrectButton.interactable = false;
        simulateIncorrectButton.interactable = false;
        simulateRestartButton.interactable = false;
    }
    
    private void InitiateRun()
    {
        // Parameters and scripts are initialized against the context before the algorithm is
        // fetched and initialized.
        assessment.InitializeParameters(scriptContext);
        assessment.InitializeScripts(scriptContext);

        showSimulateError = true;
        algorithm = assessment.TaskConfiguration.GetAlgorithm();
        // Each supported task type initializes its algorithm and picks one or two intervals. Most
        // start at 0.5 and yes/no starts at 0.0. Dial tasks take no start value and disable
        // simulated errors. Any other type throws.
        switch (assessment.TaskConfiguration)
        {
            case ICRMGridTask crmGridTask:
                crmGridTask.GetAlgorithm().Initialize(.5);
                fullStimulusSet = false;
                break;
            case ICRMPipesTask crmPipesTask:
                crmPipesTask.GetAlgorithm().Initialize(.5);
                fullStimulusSet = false;
                break;
            case ISpaceRacePipesTask spaceRacePipesTask:
                spaceRacePipesTask.GetAlgorithm().Initialize(.5);
                fullStimulusSet = false;
                break;
            case ISentenceTaskParameters sentenceTask:
                sentenceTask.GetAlgorithm().Initialize(.5);
                fullStimulusSet = false;
                break;
            case IDialTaskParameters dialTask:
                dialTask.GetAlgorithm().Initialize();
                fullStimulusSet = false;
                showSimulateError = false;
                break;
            case IDigitSequenceTask digitSequenceTask:
                digitSequenceTask.GetAlgorithm().Initialize(.5);
                fullStimulusSet = false;
                break;
            case IIntervalTaskParameters intervalTask:
                intervalTask.GetAlgorithm().Initialize(.5);
                fullStimulusSet = true;
                break;
            case IREABXTask reabxTask:
                reabxTask.GetAlgorithm().Initialize(.5);
                fullStimulusSet = true;
                break;
            case IYesNoTask yesNoTask:
                yesNoTask.GetAlgorithm().Initialize(0.0);
                fullStimulusSet = true;
                break;
            default:
                throw new NotSupportedException($"Unsupported Task Configuration: {assessment.TaskConfiguration}");
        }

        // Runs after the algorithm is initialized and before the sound is constructed from the
        // stimulus collection.
        assessment.InitializeAssessment();

        stimCollection = assessment.StimulusCollection.ConstructSound();
        // Stops any current playback before the new set starts building.
        clipPlayer.Stop(false);
        if(fullStimulusSet) stimCollection.BuildSet(standardVisualizationSet);
        else stimCollection.BuildSet(targetOnlyVisualizationSet);
        // Hands over to Update, which waits until the selected interval's sound is ready.
        waiting = true;

        trialNum = 1;
        UpdateParameterText();
    }
    
    /// <summary>
    /// Rebuilds the set with the same interval layout chosen in InitiateRun and locks the buttons
    /// until Update sees the new sound.
    /// </summary>
    private void Regenerate()
    {
        if(fullStimulusSet) stimCollection.BuildSet(standardVisualizationSet);
        else stimCollection.BuildSet(targetOnlyVisualizationSet);
        waiting = true;
        saveWavButton.interactable = false;
        regenerateButton.interactable = false;
        playButton.interactable = false;
        simulateCorrectButton.interactable = false;
        simulateIncorrectButton.interactable = false;
        simulateRestartButton.interactable = false;

        UpdateParameterText();
    }

    private void Update()
    {
        // Only the currently selected interval is checked for readiness before drawing.
        if (!waiting || !stimCollection.SoundReady(CurrentInterval)) return;
        
        ObliterateWidgets();

        // A non-empty error report is shown once and then cleared. Polling stops and only
        // Regenerate is re-enabled.
        if (!string.IsNullOrEmpty(stimCollection.errorReport))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Stimulus Error", stimCollection.errorReport);
            stimCollection.errorReport = null;
            waiting = false;
            regenerateButton.interactable = true;
            return;
        }
        
        saveWavButton.interactable = true;
        playButton.interactable = true;
        regenerateButton.interactable = true;
        // Simulating is allowed only while the algorithm is not done. Incorrect also requires
        // showSimulateError.
        simulateCorrectButton.interactable = !algorithm.IsDone();
        simulateIncorrectButton.interactable = !algorithm.IsDone() && showSimulateError;
        simulateRestartButton.interactable = true;
        
        // Clearing waiting after drawing means this block runs once per built set.
        stimCollection.GenerateGraphic(CurrentInterval, CurrentPlotType, CurrentChannel).PopulateWidget(visualizationWidgetArea);
        waiting = false;
    }

    private void Play()
    {
        // Stops the previous playback and resets the selected interval's stream before playing it.
        clipPlayer.Stop(false);
        var stream = stimCollection.GetClip(CurrentInterval);
        stream.Reset();
        clipPlayer.PlayStream(stream, false);
    }

    private void ChangedPlotType(int arg0)
    {
        // Changes during a build are skipped. Update draws with whatever selection is current once
        // the sound is ready.
        if (waiting) return;
        clipPlayer.Stop(false);
        var currentStream = stimCollection.GetClip(CurrentInterval);
        currentStream.Reset();
        ObliterateWidgets();
        stimCollection.GenerateGraphic(CurrentInterval, CurrentPlotType, CurrentChannel).PopulateWidget(visualizationWidgetArea);
        
    }

    /// <summary>
    /// Set in FocusAcquired, so every save during one focus lands in the same folder.
    /// </summary>
    private string dateTimeString = "";
    
    private void SaveSetAsWav()
    {
        var setName = assessment.Name;

        if (string.IsNullOrEmpty(setName))
        {
            // For example, stimuli titled A and B give the name Custom_A_B.
            setName = "Custom_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
        }

        setName = FilePath.SanitizeForFilename(setName, ' ', "CustomAssessment");
        
        var directory = DataManagement.PathForDataDirectory("Stimuli");
        // The folder is the sanitized set name plus the focus timestamp, e.g. Name_ followed by
        // yy_MM_dd_HH_mm_ss.
        var targetDirectory = Path.Combine(directory, setName + "_" + dateTimeString);
        Directory.CreateDirectory(targetDirectory);
        
        // CRM grid and pipes tasks save one file from interval 0. All other tasks save interval 0
        // as _Target and interval 1 as _Standard.
        if (assessment.TaskConfiguration is ICRMGridTask || assessment.TaskConfiguration is ICRMPipesTask)
        {
            stimCollection.Save(0, Path.Combine(targetDirectory, setName + ".wav").NextAvailableFilePath());
        }
        else
        {
            stimCollection.Save(0, Path.Combine(targetDirectory, setName + "_Target.wav").NextAvailableFilePath());
            stimCollection.Save(1, Path.Combine(targetDirectory, setName + "_Standard.wav").NextAvailableFilePath());
        }

        // The JSON is written only on the first save of a focus, into that save's folder.
        if (!taskSerialized)
        {
            taskSerialized = true;
            var json = assessment.Serialize();
            File.WriteAllText(Path.Combine(targetDirectory, setName + ".json"), json.ToString(false));
        }
    }

    private void SimulateCorrect()
    {
        // The counter advances before the result is submitted, so the shown trial number is the
        // one about to be built.
        trialNum++;
        clipPlayer.Stop(false);
        switch (algorithm)
        {
            case IBinaryOutcomeAlgorithm boa:
                boa.SubmitTrialResult(true);
                break;
            case IResponseCollectionAlgorithm rca:
                // Response-collection algorithms receive 0 for a simulated correct trial.
                rca.SubmitTrialResult(0);
                break;
            default:
                Debug.LogError($"Unexpected IAlgorithm type: {algorithm}");
                break;
        }

        Regenerate();
    }
    private void SimulateIncorrect()
    {
        trialNum++;
        clipPlayer.Stop(false);
        switch (algorithm)
        {
            case IBinaryOutcomeAlgorithm boa:
                boa.SubmitTrialResult(false);
                break;
            // Response-collection algorithms have no incorrect result here and fall through to the
            // log, but the set is still regenerated.
            case IResponseCollectionAlgorithm _:
            default:
                Debug.LogError($"Unexpected IAlgorithm type: {algorithm}");
                break;
        }

        Regenerate();
    }
    private void SimulateRestart()
    {
        // Re-initializes parameters, scripts and algorithm on the same cloned assessment and
        // resets the trial counter.
        InitiateRun();
    }

    private void ToggleParameters()
    {
        showingParameters = !showingParameters;
        UpdateParameterLayout();
    }

    private void UpdateParameterLayout()
    {
        // When parameters are shown, the title spans 0.92 to 1, parameters 0.8 to 0.92 and the
        // body 0.15 to 0.8. When hidden, the title spans 0.9 to 1 and the body 0.15 to 0.9.
        titlePanel.anchorMin = showingParameters ? new Vector2(0f, 0.92f) : new Vector2(0f, 0.9f);
        titlePanel.anchorMax = new Vector2(1f, 1f);
        parameterPanel.anchorMin = new Vector2(0f, 0.8f);
        parameterPanel.anchorMax = new Vector2(1f, 0.92f);
        parameterPanel.gameObject.SetActive(showingParameters);
        bodyPanel.anchorMin = new Vector2(0f, 0.15f);
        bodyPanel.anchorMax = showingParameters ? new Vector2(1f, 0.8f) : new Vector2(1f, 0.9f);
        UpdateParameterText();
    }

    private void UpdateParameterText()
    {
        if(!showingParameters) return;
        
        // The trial number becomes the first line, ahead of the assessment's controlled parameter
        // lines.
        var lines = assessment.GetControlledParameterLines().Prepend($"Trial: {trialNum}").ToArray();
        // Up to four lines fill the first column. From five on they split with the extra line
        // first, e.g. 7 lines give 4 and 3.
        if (lines.Length < 5)
        {
            parameterText1.text = string.Join("\n", lines);
            parameterText2.text = "";
        }
        else
        {
            int split = (lines.Length + 1) / 2;
            parameterText1.text = string.Join("\n", lines.Take(split));
            parameterText2.text = string.Join("\n", lines.Skip(split));
        }
    }

    public override void FocusAcquired()
    {
        // Timestamp for the save folder, taken once per focus.
        dateTimeString = DateTime.Now.ToString("yy_MM_dd_HH_mm_ss");
        taskSerialized = false;
        showingParameters = false;
        UpdateParameterLayout();
        parameterText1.text = "";
        parameterText2.text = "";
    }

    public override void FocusLost()
    {
        // Releases playback and the assessment, then nulls the references so the next
        // ShowVisualization starts fresh.
        clipPlayer.Clear();
        assessment.Cleanup();
        scriptContext = null;
        stimCollection = null;
        assessment = null;
        algorithm = null;
        parameterText1.text = "";
        parameterText2.text = "";
    }
}
