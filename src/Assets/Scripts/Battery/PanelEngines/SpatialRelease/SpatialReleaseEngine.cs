using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LightJson;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Localization;
using RALNOFEN.UI.Panels;
using RALNOFEN.Utility;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;

/// <summary>
/// The game logic manager for the Spatial Release task
/// </summary>
public class SpatialReleaseEngine : ModePanel
{
    // Designer editor elements
    [Header("Engine References")]
    [SerializeField]
    private RALNOFENClipPlayer clipPlayer                        = null;

    [Header("Task Buttons")]
    [SerializeField]
    private SRButtons          blueButtons                  = default(SRButtons);
    [SerializeField]
    private SRButtons          redButtons                   = default(SRButtons);
    [SerializeField]
    private SRButtons          whiteButtons                 = default(SRButtons);
    [SerializeField]
    private SRButtons          greenButtons                 = default(SRButtons);
    
    [Header("Task Displays")]
    [SerializeField]
    private Text               parameterDisplay             = null;
    [SerializeField]
    private Text               feedbackText                 = null;

    [Header("Control Elements")]
    [SerializeField]
    private Button             quitButton                   = null;
    [SerializeField]
    private Button             goButton                     = null;

    [Header("Row Labels")]
    [SerializeField]
    private Text               blueRowLabelText             = null;
    [SerializeField]
    private Text               redRowLabelText              = null;
    [SerializeField]
    private Text               whiteRowLabelText            = null;
    [SerializeField]
    private Text               greenRowLabelText            = null;

    #region Local Parameters
    // State variables
    private bool               quitting                     = false;
    private bool               readyToGo                    = false;
    private bool               taskButtonPressed            = false;
    private bool               showParams                   = false;
    private bool               showFeedback                 = false;

    // Local references
    private bool               interruptible                = false;
    private bool               autoprogress                 = false;
    private bool               enableExhaustiveLogging      = false;
    private ConfigurationOptions configurationOptions       = null;

    // Delegate logging flags
    private double                taskStartTime             = -1;
    private double                presentationTime          = -1;
    private string                assessmentName            = string.Empty;

    // Dynamic data objects
    private GeneralPartLog             trialLog               = null;

    // Parameter objects
    private Stimuli.AssessmentInfo     assessment             = null;
    private Stimuli.ICRMGridTask       CRMGridTask            = null;
    private IBinaryOutcomeAlgorithm    algorithm              = null;
    private StimulusCollectionRenderer stim                   = null;
    private Stimuli.SpatialRelease.SpatialReleasePipesRenderer spatialReleaseStim = null;
    private GlobalRuntimeContext       scriptContext          = null;
    private IBGCStream                 stimulus               = null;

    // Trial tracking variables
    private int                    trialNum                   = 0;
    private bool[]                 trialSet                   = { true };
    #endregion

    #region Engine Variables
    // State machine for the task
    private TaskState taskState = TaskState.MAX;
    /// <summary>
    /// TaskState.MAX means "no transition pending". Every transition clears newTaskState back to
    /// MAX after it is applied.
    /// </summary>
    private TaskState newTaskState = TaskState.MAX;

    // Timer for in-state pauses
    private float fStateTimer = 0.0f;
    #endregion

    private void Awake()
    {
        // Hook up the quit button
        quitButton.onClick.AddListener(QuitButtonPressed);

        // Hook up the go button
        goButton  .onClick.AddListener(GoButtonPressed);

        // Hook into the task buttons (one row per color)
        for (int i = 0; i < blueButtons.buttons.Length; ++i)
        {
            // Copy loop variables to local closure to prevent index 'overwrite'
            int index = i;
            // Every row is indexed with blue's length, so each of the other three rows needs at
            // least as many buttons as blue. The button position i becomes SelectionNumber value
            // i.
            blueButtons .buttons[i].onClick.AddListener(() =>
            {
                SRButtonPressed(Stimuli.SpatialRelease.SelectionColor.Blue, (Stimuli.SpatialRelease.SelectionNumber)index);
            });
            redButtons  .buttons[i].onClick.AddListener(() =>
            {
                SRButtonPressed(Stimuli.SpatialRelease.SelectionColor.Red, (Stimuli.SpatialRelease.SelectionNumber)index);
            });
            whiteButtons.buttons[i].onClick.AddListener(() =>
            {
                SRButtonPressed(Stimuli.SpatialRelease.SelectionColor.White, (Stimuli.SpatialRelease.SelectionNumber)index);
            });
            greenButtons.buttons[i].onClick.AddListener(() =>
            {
                SRButtonPressed(Stimuli.SpatialRelease.SelectionColor.Green, (Stimuli.SpatialRelease.SelectionNumber)index);
            });
        }
        
        // Cache common parameters
        enableExhaustiveLogging = RALNOFEN.Settings.BaseSettingsMenu.GetSettingBool("SpatialReleaseLogging");

        // Users can't quit when the battery is locked, only when running clinician tests
        if (PlayerData.GlobalData.IsLocked)
        {
            // Hide quit button
            quitButton.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Check to see if we're quitting the task
        if (quitting || newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
            return;
        }

        switch (taskState)
        {
            case TaskState.AwaitingStartSignal:
                if(readyToGo && stim.AllSoundsReady)
                {
                    // Let the user know about any errors and abort the task if needed
                    if (!string.IsNullOrEmpty(stim.errorReport))
                    {
                        // ConfirmQuit only sets the quitting flag. The actual abort happens on the
                        // next Update through HandleTaskTransition.
                        ConfirmQuit();
                        ModalDialog.ShowSimpleModal(
                            ModalDialog.Mode.Error,
                            "Stimulus Error",
                            stim.errorReport
                            );
                        // The report is cleared so the same error dialog is not raised a second
                        // time.
                        stim.errorReport = null;
                        break;
                    }

                    // Don't progress to the actual task if there are preload errors
                    if (stim.cachedExceptions.Count > 0) { break; }
                   
                    // Only the first clip is played. First() throws if GetClips returns nothing.
                    stimulus = stim.GetClips().First();
                    // This skips AwaitingGoSignal because the Go press has already been consumed
                    // on this first trial.
                    newTaskState = TaskState.Stimulus;
                }
            break;
            
            case TaskState.ITI:
                // Wait out the inter-trial interval
                if (Time.time > fStateTimer)
                {
                    // Check algorithm, we may be done, in which case changine state to WaitingForStart
                    if (algorithm.IsDone())
                    {
                        // Outputs are populated before logging and saving so that both the
                        // assessment log and the saved data hold the final results.
                        JsonArray importantResults = assessment.PopulateOutputs(scriptContext);
                        // Log the task results
                        if (enableExhaustiveLogging)
                        {
                            Stimuli.SpatialRelease.SpatialReleaseLogManager.LogPipesAlgorithmComplete(importantResults);
                            Stimuli.SpatialRelease.SpatialReleaseLogManager.LogPipesFinishRoundDate(DateTime.Now.ToString(), Epoch.Time);
                        }
                        LogManager.LogAssessment(
                            assessmentName,
                            taskStartTime,
                            importantResults,
                            scriptContext.Serialize()
                        );

                        // Batch update and save the player data
                        PlayerData.Save();

                        // Go back to battery menu
                        newTaskState = TaskState.Menu;

                        // End the continuous noise
                        Stimuli.PreBuiltNoise.ContinuousClipPlayer.Stop();
                    }
                    // Check if stim is ready to start
                    else if (stim.AllSoundsReady)
                    {
                        // Let the user know about any errors and abort the task if needed
                        if (!string.IsNullOrEmpty(stim.errorReport))
                        {
                            ConfirmQuit();
                            ModalDialog.ShowSimpleModal(
                                ModalDialog.Mode.Error,
                                "Stimulus Error",
                                stim.errorReport
                                );
                            stim.errorReport = null;
                            break;
                        }

                        // Don't progress to the actual task if there are preload errors
                        if(stim.cachedExceptions.Count > 0) { break; }

                        // Get the first clip
                        stimulus = stim.GetClips().First();
                        newTaskState = TaskState.AwaitingGoSignal;
                    }
                    else
                    {
                        // The next set is not loaded yet, so AwaitingStimulus polls for it each
                        // frame instead of waiting on the timer again.
                        newTaskState = TaskState.AwaitingStimulus;
                    }
                }
            break;

            case TaskState.AwaitingStimulus:
                // Check if stim is ready to start
                if (stim.AllSoundsReady)
                {
                    // Let the user know about any errors and abort the task if needed
                    if (!string.IsNullOrEmpty(stim.errorReport))
                    {
                        ConfirmQuit();
                        ModalDialog.ShowSimpleModal(
                            ModalDialog.Mode.Error,
                            "Stimulus Error",
                            stim.errorReport
                            );
                        stim.errorReport = null;
                        break;
                    }

                    // Don't progress to the actual task if there are preload errors
                    if (stim.cachedExceptions.Count > 0) { break; }

                    // Get the first clip
                    stimulus = stim.GetClips().First();
                    newTaskState = TaskState.AwaitingGoSignal;
                }
                break;

            case TaskState.AwaitingGoSignal:
                if (readyToGo)
                {
                    newTaskState = TaskState.Stimulus;
                }
            break;

            case TaskState.Stimulus:
                // Check if the player pressed a response button early
                if (taskButtonPressed)
                {
                    newTaskState = TaskState.ITI;
                }
                // Check if clip is done
                else if (!clipPlayer.IsPlaying)
                {
                    // The response buttons become available only after this transition when the
                    // task is not interruptible.
                    newTaskState = TaskState.AwaitingResponse;
                }
            break;

            case TaskState.AwaitingResponse:
                if (taskButtonPressed)
                {
                    newTaskState = TaskState.ITI;
                }
            break;

            case TaskState.Menu:
                // Quitting menu is handled by HandleTaskTransition on quitting flag
            break;

            default:
                Debug.LogError(string.Format("Unexpected {0}: {1}",nameof(TaskState),taskState));
            break;
        }

        // Check if a state transition has been requested
        if(newTaskState != TaskState.MAX)
        {
            // This applies the transition in the same frame it was requested.
            HandleTaskTransition();
        }
    }

    public void HandleTaskTransition()
    {
        // Check on transitions that can happen at any time
        if (quitting)
        {
            newTaskState = TaskState.Menu;
        }
        
        switch (newTaskState)
        {
            case TaskState.Menu:
                taskState = newTaskState;
                newTaskState = TaskState.MAX;

                // Signal the animation in the battery we're done
                if (quitting)
                {
                    // The flag is cleared before aborting so that a later Update does not route
                    // through Menu and abort again.
                    quitting = false;
                    BatteryManager.AbortBattery();
                }
                else
                {
                    BatteryManager.AdvanceBatteryStage();
                }
                // This returns early because Menu has already applied and cleared the state above
                // and must skip the generic assignment below.
                return;
            case TaskState.AwaitingStartSignal:
                readyToGo = false;
                goButton.gameObject.SetActive(true);
                goButton.interactable = true;
            break;
            case TaskState.ITI:
                // Build the next stimulus set
                stim.BuildSet(trialSet);

                // Check timer
                fStateTimer = Time.time + (float)CRMGridTask.InterTrialInterval;

                // Show display params if wanted
                if(showParams)
                {
                    parameterDisplay.text = assessment.GetControlledParameterDisplay();
                }
            break;
            case TaskState.AwaitingGoSignal:
                feedbackText.gameObject.SetActive(false);
                // With autoprogress, the next Update finds readyToGo already true and moves
                // straight to Stimulus without a Go press.
                readyToGo = autoprogress; // Don't wait for signal if autoprogress 
                goButton.interactable = true;
            break;
            case TaskState.Stimulus:
                // Record when the stimulus was presented
                presentationTime = Epoch.Time;

                // Reset the response flag
                taskButtonPressed = false;

                // Turn on response buttons if interruptible
                if (interruptible)
                {
                    SetTaskButtonsInteractable(true);
                }

                // Go
                clipPlayer.PlayStream(stimulus);
            break;
            case TaskState.AwaitingResponse:
                // Turn on response buttons if not interruptible
                if (!interruptible)
                {
                    SetTaskButtonsInteractable(true);
                }
            break;
            case TaskState.AwaitingStimulus:
                // Nothing to do here now
            break;
            default:
                Debug.LogError(string.Format("Unexpected {0}: {1}", nameof(TaskState), newTaskState));
            break;
        }

        // Mode UI/task state transition
        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }

    public void BeginTask(Stimuli.AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        // Initialize and store the scripting context
        this.scriptContext = scriptContext;

        // Store the assessment info so that we can modify it safely
        assessment = assessmentInfo.Clone();

        // Ensure there are no name conflicts and save user data
        assessment.InitializeParameters(scriptContext);

        // Assign local variables to reference the proper methods 
        CRMGridTask       = assessment.TaskConfiguration as Stimuli.ICRMGridTask;

        // COnfirgure the engine to display the correct text for the current language
        ApplyConfiguration();

        // Clear the exhaustive logs if needed
        if (enableExhaustiveLogging) Stimuli.SpatialRelease.SpatialReleaseLogManager.ClearAllLogs();

        // Abort on bad context error
        if (CRMGridTask == null)
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Error,
                "Unknown Failure",
                "SpatialReleaseGenerator received inappropriate Stimulus type.  Report to developer.",
                _ => BatteryManager.AdvanceBatteryStage()
                );
            return;
        }

        // Cache the root stimulus collection (we have to do collection->list b/c params)
        stim              = assessment.StimulusCollection.ConstructSound(1);
        spatialReleaseStim = stim.GetSRPipesRenderer();

        // Setup and cache a new assessment log for logging later
        assessment.InitializeScripts(scriptContext);
        algorithm         = CRMGridTask.GetAlgorithm();
        algorithm.Initialize(0.03125);
        #region PostInitializeLookupSetup
        assessment.InitializeAssessment();
        #endregion

        // Begin
        trialNum          = 0;

        // Logging trial data
        taskStartTime     = Epoch.Time;
        assessmentName    = assessment.Name;
        // An unnamed assessment is named from its stimulus titles. For example, items titled "A"
        // and "B" give "Custom_A_B".
        if(string.IsNullOrEmpty(assessmentName)){
            assessmentName = "Custom_"+ 
                string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
        }
        // The name is used for log file names, so both given and generated names are sanitized.
        assessmentName = FilePath.SanitizeForFilename(assessmentName);
        // Item index trial log
        trialLog          = LogManager.CreateNewAssessmentLogFile(
            assessmentName,
            TaskType.CRMGrid,
            assessment,
            scriptContext.Serialize()
        );
        // Standard log
        if (enableExhaustiveLogging)
        {
            Stimuli.SpatialRelease.SpatialReleaseLogManager.CreateNewAssessmentLogFile(
                Epoch.Time,
                assessmentName,
                TaskType.CRMPipes,
                assessment,
                scriptContext.Serialize()
            );
            Stimuli.SpatialRelease.SpatialReleaseLogManager.LogPipesStartTaskDate(DateTime.Now.ToString(), Epoch.Time);
        }

        // Start
        newTaskState      = TaskState.AwaitingStartSignal;

        // We need to get these here so that any non-task screens have access to it.
        showParams        = assessment.TestingFeatures.GetDisplayParameters();
        showFeedback      = assessment.TestingFeatures.GetDisplayFeedback();

        // Show parameter display if wanted
        parameterDisplay.gameObject.SetActive(showParams);
        if (showParams)
        {
            parameterDisplay.text = assessment.GetControlledParameterDisplay();
        }

        interruptible     = CRMGridTask.Interruptible;
        autoprogress      = CRMGridTask.AutoAdvance;

        // We don't need these displays til feedback

        feedbackText.gameObject.SetActive(false);

        // The response buttons stay off until the first stimulus or response state enables them.
        SetTaskButtonsInteractable(false);

        // Generate stimulus, use trial type if your want, otherwise just generate stim

        stim.BuildSet(trialSet);
    }
    
    private void QuitButtonPressed()
    {
        // Modal dialog "Yes" to confirm quitting
        ModalDialog.ShowSimpleModal(
            ModalDialog.Mode.YesNo,
            "Confirm Quit",
            "Are you sure you want to quit the current battery?",
            response => {
                // Choosing "No" simply closes the dialog, and the task continues in its current
                // state.
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.No:
                        break;
                    default:
                        Debug.LogError($"Unexpected {nameof(ModalDialog)}.{nameof(ModalDialog.Response)}: {response}");
                        break;
                }
            }
        );
    }

    private void ConfirmQuit()
    {
        // Stop playback
        clipPlayer.Stop(false);
        Stimuli.PreBuiltNoise.ContinuousClipPlayer.Stop();

        quitting = true;
    }

    private void GoButtonPressed()
    {
        goButton.interactable = false;
        // With autoprogress the button is hidden after the first press, since later trials do not
        // wait for it. Otherwise it stays visible but disabled until AwaitingGoSignal enables it
        // again.
        goButton.gameObject.SetActive(!autoprogress);

        readyToGo = true;
    }
    
    void SetTaskButtonsInteractable(bool interactable)
    {
        for (int i = 0; i < blueButtons.buttons.Length; ++i)
        {
            blueButtons.buttons[i].interactable = interactable;
            redButtons.buttons[i].interactable = interactable;
            whiteButtons.buttons[i].interactable = interactable;
            greenButtons.buttons[i].interactable = interactable;
        }
    }
    /// <summary>
    /// This runs once per trial, because the buttons are disabled below. The trial is logged under
    /// trialNum before the increment, so the first trial is logged as 0.
    /// </summary>
    private void SRButtonPressed(Stimuli.SpatialRelease.SelectionColor color, Stimuli.SpatialRelease.SelectionNumber number)
    {
        // Get if attempt is correct: Aka verify if isTarget
        bool outcome = spatialReleaseStim.VerifyTarget(color, number);

        // Get track info
        Stimuli.SpatialRelease.SpatialReleaseTrackInfo targetInfo = spatialReleaseStim.GetTargetTrackInfo();
        // Both logs read the algorithm metadata before SubmitTrialResult, so they reflect the
        // state the trial was run with.
        Stimuli.SpatialRelease.SpatialReleaseTrackInfo maskerAInfo = spatialReleaseStim.GetTargetMaskerAInfo();
        Stimuli.SpatialRelease.SpatialReleaseTrackInfo maskerBInfo = spatialReleaseStim.GetTargetMaskerBInfo();

        // Log
        trialLog.LogJsonObject(new JsonObject()
        {
            { "Trial"             , trialNum },
            { "TargetColor" , targetInfo.color.ToString() },
            { "TargetNumber" , targetInfo.number.ToString() },
            { "ResponseColor" , color.ToString() },
            { "ResponseNumber" , number.ToString() },
            { "CorrectResponse"   , outcome },
            { "PresentationTime"  , presentationTime },
            { "ResponseTime"      , Epoch.Time },
            { "Parameters"        , assessment.GetLoggedParameters() },
            { "AlgorithmMetaData" , algorithm.GetTrialMetaData() },
            { "TargetInfo" , targetInfo.Serialize() },
            { "MaskerAInfo" , maskerAInfo.Serialize() },
            { "MaskerBInfo" , maskerBInfo.Serialize() }
        });

        if (enableExhaustiveLogging)
        {
            Stimuli.SpatialRelease.SpatialReleaseLogManager.LogSRTrial(
                Epoch.Time,
                trialNum,
                color,
                number,
                Epoch.Time,
                presentationTime,
                assessment.GetLoggedParameters(),
                algorithm.GetTrialMetaData()
            );
        }

        // Feedback
        if (showFeedback)
        {
            feedbackText.gameObject.SetActive(true);
            feedbackText.text = outcome ?
                configurationOptions.FeedbackCorrectText :
                configurationOptions.FeedbackIncorrectText;
        }
        // Stop playback
        clipPlayer.Stop(false);

        // Submit
        algorithm.SubmitTrialResult(outcome);

        trialNum += 1;

        // Shut it off
        SetTaskButtonsInteractable(false);

        // Go back to see if we are done
        taskButtonPressed = true;
    }

    public override void FocusAcquired()
    {
        // Nothing to do here
    }
    
    /// <summary>
    /// The assessment cleanup runs before the references are dropped, and it needs BeginTask to
    /// have set assessment.
    /// </summary>
    public override void FocusLost()
    {
        clipPlayer.Clear();
        Stimuli.PreBuiltNoise.ContinuousClipPlayer.Clear();

        // Cleanup Assessment objects
        assessment.Cleanup();

        // Tacitly flag parameters for garbage collection
        trialLog = null;
        stimulus = null;
        stim = null;
        assessment = null;
        algorithm = null;
        CRMGridTask = null;
    }

    private void ApplyConfiguration()
    {
        // Fetch the configured text for this stage and apply it to the UI
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

        // Each of these objects must carry the named Localized component, otherwise GetComponent
        // returns null and SetText throws.
        quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);
        goButton.GetComponent<LocalizedButton>().SetText(configurationOptions.GoButtonText);
        parameterDisplay.GetComponent<LocalizedText>().SetText(configurationOptions.ParameterDisplayText);
        blueRowLabelText.GetComponent<LocalizedText>().SetText(configurationOptions.BlueRowLabelText);
        redRowLabelText.GetComponent<LocalizedText>().SetText(configurationOptions.RedRowLabelText);
        whiteRowLabelText.GetComponent<LocalizedText>().SetText(configurationOptions.WhiteRowLabelText);
        greenRowLabelText.GetComponent<LocalizedText>().SetText(configurationOptions.GreenRowLabelText);
    }

    #region Configuration
    /// <summary>
    /// Support class which explains which configuration options are configurable in this stage of the battery.  We use this in the StageConfiguration wizard in order to 
    /// modify the displayed texts, and the engine reads it when the task begins.
    /// </summary>
    [PropertyChoiceTitle("Spatial Release Options", "SpatialReleaseOptions", 0)]
    [StringFieldDisplay("GoButtonText", "Go Button Text", "Go")]
    [StringFieldDisplay("QuitButtonText", "Quit Button Text", "Quit")]
    [StringFieldDisplay("ParameterDisplayText", "Parameter Display Text", "Parameters")]
    [StringFieldDisplay("FeedbackCorrectText", "Feedback Correct Text", "Correct")]
    [StringFieldDisplay("FeedbackIncorrectText", "Feedback Incorrect Text", "Incorrect")]
    [StringFieldDisplay("BlueRowLabelText", "Blue Row Label Text", "Blue")]
    [StringFieldDisplay("RedRowLabelText", "Red Row Label Text", "Red")]
    [StringFieldDisplay("WhiteRowLabelText", "White Row Label Text", "White")]
    [StringFieldDisplay("GreenRowLabelText", "Green Row Label Text", "Green")]
    public class ConfigurationOptions : CommonPropertyGroup, Stimuli.IBatteryStageConfiguration
    {
        /// <summary>
        /// Exposes to the wizard the name of the task battery stage
        /// </summary>
        public string BatteryStageName => "Spatial Release";

        /// <summary>
        /// Each DisplayInputField key is the same string as one of the class-level
        /// StringFieldDisplay entries, which supply the label and default text.
        /// </summary>
        [DisplayInputField("GoButtonText")]
        public string GoButtonText
        {
            get;
            set;
        }
        [DisplayInputField("QuitButtonText")]
        public string QuitButtonText
        {
            get;
            set;
        }
        [DisplayInputField("ParameterDisplayText")]
        public string ParameterDisplayText
        {
            get;
            set;
        }
        [DisplayInputField("FeedbackCorrectText")]
        public string FeedbackCorrectText
        {
            get;
            set;
        }
        [DisplayInputField("FeedbackIncorrectText")]
        public string FeedbackIncorrectText
        {
            get;
            set;
        }
        [DisplayInputField("BlueRowLabelText")]
        public string BlueRowLabelText
        {
            get;
            set;
        }
        [DisplayInputField("RedRowLabelText")]
        public string RedRowLabelText
        {
            get;
            set;
        }
        [DisplayInputField("WhiteRowLabelText")]
        public string WhiteRowLabelText
        {
            get;
            set;
        }
        [DisplayInputField("GreenRowLabelText")]
        public string GreenRowLabelText
        {
            get;
            set;
        }
    }
    #endregion

    #region Private Class Properties

    // Used to serialize Unity's crappy ordered pair
    [System.Serializable]
    struct SRButtons
    {
        /// <summary>
        /// This wrapper exists so that each color row serializes as its own button array.
        /// </summary>
        public Button[] buttons;

        public SRButtons(Button[] buttons)
        {
            this.buttons = buttons;
        }
    }

    /// <summary>
    /// Task state
    /// </summary>
    public enum TaskState
    {
        /// <summary>
        /// Exit
        /// </summary>
        Menu,
        /// <summary>
        /// Start Delay
        /// </summary>
        AwaitingStartSignal,
        /// <summary>
        /// The ITI has ended but the next stimulus set is not ready yet.
        /// </summary>
        AwaitingStimulus,
        /// <summary>
        /// The next trial is loaded and waits for Go, or for autoprogress.
        /// </summary>
        AwaitingGoSignal,
        /// <summary>
        /// Stimulus
        /// </summary>
        Stimulus,
        /// <summary>
        /// Clip done of early response
        /// </summary>
        AwaitingResponse,
        /// <summary>
        /// Timed delay
        /// </summary>
        ITI,
        /// <summary>
        /// This is a sentinel for "no state" and must stay last. It is never entered as a real
        /// state.
        /// </summary>
        MAX
    }

    #endregion

}
