using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Users;
using RALNOFEN.IO;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.PreBuiltNoise;
using LightJson;
using RALNOFEN.Utility;
using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

/// <summary>
/// Defines engine for task where user hears two different sets of sentences (one in each ear) and must repeat the spoken words
/// </summary>
public class DichoticSentencesTaskEngine : ModePanel
{
    #region enumerators and inspector variables
    /// <summary>
    /// Model of the task in cyclical states
    /// </summary>
    public enum TaskState
    {
        Menu,                //Main menu of Mode
        Stimulus,            //Display of sound
        AwaitingResponse,    //Waiting for user to respond after the system prompts them to
        Feedback,            //Giving feedback.  May be correct/incorrect display of tone identified
        ITI,                 //Buffer between feedback and next beginning of next trial of Mode
        AwaitingStimulus,    //Locked user interface while waiting for sound for next trial to be constructed
        MAX                  //Max Value of Enumerated Type
    }

    [Header("Engine References")]
    [SerializeField]
    private RALNOFENClipPlayer clipPlayer;

    [Header("Task Displays")]
    [SerializeField]
    private Text ParameterDisplay;
    [SerializeField]
    private Text feedbackText;

    [Header("Control Elements")]
    [SerializeField]
    private Button[] taskButtons;

    [SerializeField]
    private Button quitButton;

    private bool quitting = false;

    private bool showParams, showFeedback;

    private bool maskSentences;

    //Task control variables
    private double taskStartTime = -1;
    private double presentationTime = -1;
    private GeneralPartLog trialLog;
    private string assessmentName = "";

    //Task Monitoring Variables
    private int hits;
    private int misses;

    //TestInfo
    AssessmentInfo assessment;

    //Test parameters
    ISentenceTaskParameters sentenceTask;
    IBinaryOutcomeAlgorithm algorithm;
    bool[] trialSet = new bool[]{ true };
    StimulusCollectionRenderer stim;
    DichoticSentencesRenderer dichoticSentencesStim;
    GlobalRuntimeContext scriptContext;
    IBGCStream stimulus;

    /// <summary>
    /// These lists are index-aligned: entry k of taskResponseTimes is the time of response k. A
    /// trial is complete at two entries.
    /// </summary>
    List<int> taskResponses = new List<int>(2);
    List<double> taskResponseTimes = new List<double>(2);

    int trialNum;

    string[] sentencesEN = { "Agree with him only to find out", "Down by the time is real enough", "Go change your car color is red", "Women view men with green paper should",
                                "Built the government with a force almost", "Small boat with a picture has become"};
    string[] sentencesSP = { "Que ignora el fin principal es lograr", "La puerta ancha para ser mas rápido", "Gusta mucho comer te da mucho para",
                                "Cuarto golpe de estado y el campo","Siempre y corre mucho mas bonito que", "Confianza en mi alma queda dentro de" };

    //Stimulus playback variables
    private TaskState taskState;
    private TaskState newTaskState;
    private float stateTimer;
    #endregion

    #region Task Control
    /// <summary>
    /// INITIALIZATION: Run once before task started the first time
    /// </summary>
    void Awake()
    {
        taskState = TaskState.Menu;
        // MAX means no transition is pending. Update calls HandleTaskTransition only while
        // newTaskState differs from it, and every transition resets it to MAX.
        newTaskState = TaskState.MAX;

        trialNum = 0;

        quitButton.onClick.AddListener(QuitButtonPressed);
        //Dynamically adding a listener with an anonymous function here because we want to capture
        //the TaskButton index to use in the ResponseClicked call for this button

        for (int i = 0; i < taskButtons.Length; i++)
        {
            int tempI = i;  //We need a temporary copy of i to avoid complications with closures

            taskButtons[i].onClick.AddListener(() => ResponseClicked(tempI));
        }

        // While player data is locked, the quit button is hidden and the battery can't be left
        // from here.
        if (PlayerData.GlobalData.IsLocked)
            quitButton.gameObject.SetActive(false);
    }

    void Update()
    {
        //Quitting or a pending transition locks Update and forces the transition
        if (quitting || newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
            return;
        }

        switch (taskState)
        {
            case TaskState.ITI:
                // Sound building starts on entry to ITI, so it overlaps the interval. If it is
                // still unfinished when the interval ends, the state moves to AwaitingStimulus,
                // which keeps the buttons locked until the sound is ready.
                if (Time.time > stateTimer)
                {
                    if (algorithm.IsDone())
                    {
                        JsonArray outputValues = assessment.PopulateOutputs(scriptContext);

                        JsonObject taskSummary = new JsonObject
                        {
                            ["Hits"] = hits,
                            ["Misses"] = misses
                        };

                        LogManager.LogAssessment(
                            assessmentName, 
                            taskStartTime,
                            outputValues,
                            scriptContext.Serialize(), 
                            taskSummary);

                        // Saving happens only after the assessment has been logged.
                        PlayerData.Save();

                        newTaskState = TaskState.Menu;
                        ContinuousClipPlayer.Stop();
                    }
                    //Wait for sound creation to finish
                    else if (stim.AllSoundsReady)
                    {
                        if (!String.IsNullOrEmpty(stim.errorReport))
                        {
                            // ConfirmQuit only stops playback and sets the flag. The next Update
                            // sees the flag and forces the Menu transition that aborts the
                            // battery. The report is cleared so it is not shown again.
                            ConfirmQuit();

                            ModalDialog.ShowSimpleModal(
                                ModalDialog.Mode.Ok,
                                "Stimulus Error",
                                stim.errorReport);

                            stim.errorReport = null;
                        }
                        else if (stim.cachedExceptions.Count <= 0)
                            newTaskState = TaskState.Stimulus;
                    }
                    else
                        newTaskState = TaskState.AwaitingStimulus;
                }
                break;

            //Sound is being constructed, wait for it to be ready
            case TaskState.AwaitingStimulus:
                if (stim.AllSoundsReady)
                {
                    if (!String.IsNullOrEmpty(stim.errorReport))
                    {
                        ConfirmQuit();

                        ModalDialog.ShowSimpleModal(
                            ModalDialog.Mode.Ok,
                            "Stimulus Error",
                            stim.errorReport);

                        stim.errorReport = null;
                    }
                    else if (stim.cachedExceptions.Count <= 0)
                        newTaskState = TaskState.Stimulus;
                }
                break;

            //Sound has started playing, wait for it to finish
            case TaskState.Stimulus:
                if (!clipPlayer.IsPlaying)
                    newTaskState = TaskState.AwaitingResponse;
                break;

            //Sound is finished, wait for user response
            case TaskState.AwaitingResponse:
                // Both responses are needed before the trial leaves this state.
                if (taskResponses.Count == 2)
                    newTaskState = TaskState.ITI;
                break;

            //Display feedback, then continue to ITI
            case TaskState.Feedback:
                if (Time.time > stateTimer)
                {
                    feedbackText.gameObject.SetActive(false);
                    newTaskState = TaskState.ITI;
                }
                break;
            case TaskState.Menu:
                break;
            default:
                Debug.LogError(string.Format("Unexpected {0}: {1}", nameof(TaskState), taskState));
                break;
        }

        if (newTaskState != TaskState.MAX)
            HandleTaskTransition();
    }
    
    /// <summary>
    /// Handles Transition between tasks states and any code that should be run once per state start
    /// </summary>
    public void HandleTaskTransition()
    {
        // A quit overrides any pending transition, so the task always leaves through Menu and
        // aborts the battery instead of advancing it.
        if (quitting)
            newTaskState = TaskState.Menu;

        switch (newTaskState)
        {
            case TaskState.Menu:
                foreach (var tb in taskButtons)
                    tb.interactable = false;
                taskState = newTaskState;
                newTaskState = TaskState.MAX;

                if (quitting)
                {
                    quitting = false;
                    BatteryManager.AbortBattery();
                }
                else
                    BatteryManager.AdvanceBatteryStage();
                // The Menu branch returns early and skips the shared assignments at the end of
                // this method, so it must set taskState and clear newTaskState itself.
                return;
            case TaskState.ITI:
                // trialSet holds one entry, matching the single stimulus constructed in BeginTask.
                stim.BuildSet(trialSet);

                // For example, an InterTrialInterval of 1.5 entered at Time.time 10.0 ends the ITI
                // once Time.time passes 11.5.
                stateTimer = Time.time + (float)sentenceTask.InterTrialInterval;

                taskResponses.Clear();
                taskResponseTimes.Clear();

                //make inputs non-interactable until stimulus presentation is complete
                foreach (var tb in taskButtons)
                {
                    tb.interactable = false;

                    // With masking on, sentence text stays hidden through the ITI and the
                    // stimulus. It is shown again only in AwaitingResponse.
                    if (maskSentences)
                        tb.GetComponentInChildren<Text>().enabled = false;
                }

                if (showParams)
                    ParameterDisplay.text = assessment.GetControlledParameterDisplay();

                break;
            case TaskState.Stimulus:
                // Response times are logged as absolute Epoch times next to this value, so a
                // reaction time is a response time minus presentationTime.
                presentationTime = Epoch.Time;
                taskResponses.Clear();
                taskResponseTimes.Clear();

                // BeginTask constructs a single stimulus, so only the first clip is used. First
                // throws if GetClips returns nothing.
                stimulus = stim.GetClips().First();
                clipPlayer.PlayStream(stimulus); // One clip only for Dichotic Speech Intelligibility Task, Aggregated both sentences.
                break;
            case TaskState.AwaitingResponse:
                foreach (var tb in taskButtons)
                {
                    tb.interactable = true;

                    if (maskSentences)
                        tb.GetComponentInChildren<Text>().enabled = true;     // show sentences
                }
                break;
            case TaskState.Feedback:
                break;
            case TaskState.AwaitingStimulus:
                break;
            default:
                Debug.LogError(string.Format("Unexpected {0}: {1}", nameof(TaskState), newTaskState));
                break;
        }

        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }

    /// <summary>
    /// Received Start event from ModePanel (Battery Manager)
    /// </summary>
    public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;

        // Parameters and scripts are initialized on the clone, not on assessmentInfo, and
        // FocusLost cleans up that clone.
        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);

        sentenceTask = assessment.TaskConfiguration as ISentenceTaskParameters;

        if (sentenceTask == null)
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.Ok,
                "Unknown Failure",
                "DichoticSentencesTask received inappropriate Stimulus type.  Report to developer.",
                _ => BatteryManager.AdvanceBatteryStage());

            // newTaskState stays at MAX, so the panel remains in Menu. The dialog callback
            // advances the battery instead.
            return;
        }

        stim = assessment.StimulusCollection.ConstructSound(1); //create one rendered stimulus for trial
        // This must follow ConstructSound. The renderer is used later for the language, the
        // targets and the verification.
        dichoticSentencesStim = stim.GetDSIRenderer(); //Get DichoticSentencesRenderer

        assessment.InitializeScripts(scriptContext);

        algorithm = sentenceTask.GetAlgorithm();
        algorithm.Initialize(1.0 / 15.0);
        assessment.InitializeAssessment();
        
        trialNum = 0;
        hits = 0;
        misses = 0;
        taskStartTime = Epoch.Time;

        assessmentName = assessment.Name;
        if (string.IsNullOrEmpty(assessmentName))
        {
            // An unnamed assessment takes its stimulus titles, e.g. titles "A" and "B" give
            // "Custom_A_B".
            assessmentName = "Custom_"
                + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
        }

        // The name also names the log file, so it is sanitized as a file name.
        assessmentName = FilePath.SanitizeForFilename(
            assessmentName,
            ' ',
            "CustomAssessment");

        trialLog = LogManager.CreateNewAssessmentLogFile(
            assessmentName,
            TaskType.DSI,
            assessment,
            scriptContext.Serialize());

        //retrieve task parameters
        maskSentences = sentenceTask.MaskSentences;

        //Start first trial
        newTaskState = TaskState.ITI;

        showParams = assessment.TestingFeatures.GetDisplayParameters();
        showFeedback = assessment.TestingFeatures.GetDisplayFeedback();

        ParameterDisplay.gameObject.SetActive(showParams);

        if (showParams)
            ParameterDisplay.text = assessment.GetControlledParameterDisplay();

        for (int i = 0; i < taskButtons.Length; i++)
        {
            taskButtons[i].interactable = false;
            // Button index i picks the sentence text and is also the index passed to
            // ResponseClicked, logged and verified. taskButtons must hold no more than the six
            // entries of sentencesEN and sentencesSP.
            taskButtons[i].GetComponentInChildren<Text>().enabled = !maskSentences;     //Hide sentences only while mask is enabled

            // Any language other than En shows the Spanish sentences.
            if (dichoticSentencesStim.GetSelectedLanguage() == DichoticSentencesRenderer.SentencesLanguage.En)
                taskButtons[i].GetComponentInChildren<Text>().text = sentencesEN[i];
            else
                taskButtons[i].GetComponentInChildren<Text>().text = sentencesSP[i];
        }

        feedbackText.gameObject.SetActive(false);
    }
    #endregion

    #region User Interface
    /// <summary>
    /// Handles clicking of the quit button.  Asks for confirmation before quitting
    /// </summary>
    private void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(
            ModalDialog.Mode.YesNo,
            "Confirm Quit",
            "Are you sure you want to quit the current battery?",
            response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.No:
                        break;
                    default:
                        Debug.LogError(string.Format("Unexpected {0}: {1}", nameof(ModalDialog.Response), response));
                        break;
                }
            },
            unlockAfterDone: true);
    }

    private void ConfirmQuit()
    {
        // Both players stop at once. The quitting flag then makes the next Update force the Menu
        // transition.
        clipPlayer.Stop(false);
        ContinuousClipPlayer.Stop();
        quitting = true;
    }
                
    /// <summary>
    /// Handles inputs for button clicks.  Logs result of trial
    /// </summary>
    /// <param name="sentence">Which sentence button was clicked</param>
    public void ResponseClicked(int sentence)
    {
        clipPlayer.Stop(false); // allows the user to hit multiple buttons without hearing the final sound

        taskResponses.Add(sentence);
        taskResponseTimes.Add(Epoch.Time);
        // Disabling the clicked button stops the same sentence from being picked twice, so a
        // trial's two responses are always different indices.
        taskButtons[sentence].interactable = false;

        //Two button press
        if (taskResponses.Count == 2)
        {
            var correct = dichoticSentencesStim.VerifyTargets(taskResponses);

            if (correct)
                hits++;
            else
                misses++;

            JsonObject trialSummary = new JsonObject();

            trialSummary.Add("Trial", trialNum);

            trialSummary.Add("Targets", RALNOFEN.Utility.JsonUtility.ToJsonArray(dichoticSentencesStim.GetTargets().ToList()));

            trialSummary.Add("Responses", RALNOFEN.Utility.JsonUtility.ToJsonArray(taskResponses));

            trialSummary.Add("CorrectResponse", correct);

            trialSummary.Add("PresentationTime", presentationTime);

            trialSummary.Add("ResponseTimes", RALNOFEN.Utility.JsonUtility.ToJsonArray(taskResponseTimes, x => x));

            trialSummary.Add("Parameters", assessment.GetLoggedParameters());

            trialLog.LogJsonObject(trialSummary);

            // The algorithm gets one binary outcome per trial. ITI checks IsDone to decide whether
            // another trial runs or the assessment is logged.
            algorithm.SubmitTrialResult(correct);
            
            if (showFeedback)
            {
                feedbackText.gameObject.SetActive(true);
                feedbackText.text = (correct ? "Correct" : "Incorrect");
                stateTimer = Time.time + (float)sentenceTask.FeedbackDuration;
                newTaskState = TaskState.Feedback;
            }
            else
                newTaskState = TaskState.ITI;

            // trialNum is incremented after logging, so the first trial is logged as Trial 0.
            trialNum++;
        }
    }
    #endregion

    public override void FocusAcquired()
    {
    }

    /// <summary>
    /// Handles the transition out of the Task
    /// </summary>
    public override void FocusLost()
    {
        clipPlayer.Clear();
        ContinuousClipPlayer.Clear();

        // Cleanup runs before the reference is dropped. BeginTask must run again before another
        // trial can use these fields.
        assessment.Cleanup();
        trialLog = null;
        stimulus = null;
        stim = null;
        assessment = null;
        algorithm = null;
        sentenceTask = null;
    }
}
