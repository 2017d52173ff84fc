/*
 * Runs a multiple-choice listening task as a per-frame state machine inside a Unity panel.
 * BeginTask sets up the assessment, stimulus renderer, response algorithm and trial log, then
 * queues the ITI state. Update polls timers, stimulus readiness, async stream preparation and
 * playback, and hands each requested change to HandleTaskTransition, with MAX in newTaskState
 * meaning no change is pending. A button press goes through SubmitResponse, which logs the trial,
 * feeds the algorithm and queues the next ITI. When the algorithm reports done, the outputs are
 * logged and saved and the battery advances, while a confirmed quit or a stimulus error aborts the
 * battery instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.Settings;
using RALNOFEN.UI;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using Stimuli.Pod;
using Stimuli.PreBuiltNoise;
using UnityEngine;
using UnityEngine.UI;

public class CustomSelectionTaskEngine : ModePanel
{

    [Header("Engine References")]
    [SerializeField]
    private PodAwareClipPlayer clipPlayer = default;
    

    [Header("Task Displays")]
    [SerializeField]
    private Text instructionsText = default;
    [SerializeField]
    private Text button1Text = default;
    [SerializeField]
    private Text button2Text = default;
    [SerializeField]
    private Text button3Text = default;
    [SerializeField]
    private Text button4Text = default;

    [Header("Control Elements")]
    [SerializeField]
    private Button button1 = default;
    [SerializeField]
    private Button button2 = default;
    [SerializeField]
    private Button button3 = default;
    [SerializeField]
    private Button button4 = default;
    [SerializeField]
    private Button quitButton = default;

    /// <summary>
    /// Set by ConfirmQuit. While it is true, Update goes straight to HandleTaskTransition, which
    /// forces the Menu state, aborts the battery and clears the flag.
    /// </summary>
    private bool quitting = false;

    private GeneralPartLog trialLog;
    private AssessmentInfo assessment;
    private ICustomSelectionTask customSelectionTask;
    private RALNOFEN.Parameters.Algorithms.IResponseCollectionAlgorithm algorithm;
    private StimulusCollectionRenderer stim;
    private GlobalRuntimeContext scriptContext;

    /// <summary>
    /// Holds the first clip of the rendered set, which the clip player prepares and then plays.
    /// </summary>
    private IBGCStream stimulus;
    private Task stimulusPreparationTask;
    /// <summary>
    /// Single-entry array handed to stim.BuildSet at the start of every trial. Nothing in this
    /// class changes it.
    /// </summary>
    private readonly bool[] trialSet = new bool[] { true };
    private bool automate;

    /// <summary>
    /// Time.timeAsDouble at which automation may press a button, set one second after playback
    /// starts when automate is on. It stays 0 until then, and a value of 0 disables automatic
    /// presses.
    /// </summary>
    private double pressButtonTime;

    private int trialNum;
    /// <summary>
    /// Epoch time captured in BeginTask and passed with the results to LogManager.LogAssessment. It
    /// is -1 until a task begins.
    /// </summary>
    private double taskStartTime = -1;
    private string assessmentName = "";

    /// <summary>
    /// MAX is not a real state: newTaskState holds it to mean that no transition is pending.
    /// </summary>
    public enum TaskState
    {
        Menu,
        ITI,
        AwaitingStimulus,
        AwaitingStimulusPreparation,
        Stimulus,
        ISI,
        MAX
    }

    private TaskState taskState;
    private TaskState newTaskState;
    /// <summary>
    /// Time.time deadline for the ITI and ISI waits, set when HandleTaskTransition enters those
    /// states.
    /// </summary>
    private float stateTimer;

    private void Awake()
    {
        taskState = TaskState.Menu;
        newTaskState = TaskState.MAX;

        trialNum = 0;

        // Each button reports its 1-based index as the response value.
        button1.onClick.AddListener(() => SubmitResponse(1));
        button2.onClick.AddListener(() => SubmitResponse(2));
        button3.onClick.AddListener(() => SubmitResponse(3));
        button4.onClick.AddListener(() => SubmitResponse(4));
        quitButton.onClick.AddListener(QuitButtonPressed);
        if (RALNOFEN.Users.PlayerData.GlobalData.IsLocked)
        {
            quitButton.gameObject.SetActive(false);
        }

    }

    private void Update()
    {
        // A pending transition or quit is applied first and the frame ends there. Otherwise the
        // current state is polled, and any transition it requests is applied in the same frame at
        // the bottom of Update.
        if (quitting || newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
            return;
        }

        switch (taskState)
        {
            case TaskState.ITI:
                {
                    if (Time.time > stateTimer)
                    {
                        if (algorithm.IsDone())
                        {
                            // Completion runs in this order: hand the algorithm's step value to
                            // the task, gather the outputs, log them with the serialized script
                            // context, and save player data. It then requests Menu, whose
                            // transition advances the battery.
                            double stepValue = algorithm.GetOutputStepValue();
                            customSelectionTask.SubmitAverageResponse(stepValue);

                            JsonArray results = assessment.PopulateOutputs(scriptContext);
                            LogManager.LogAssessment(assessmentName, taskStartTime, results, scriptContext.Serialize());

                            PlayerData.Save();

                            newTaskState = TaskState.Menu;
                            ContinuousClipPlayer.Stop();
                        }
                        else
                        {
                            // Enable response buttons:
                            SetButtonsInteractable(true);
                            
                            // Play a new stimulus
                            stim.BuildSet(trialSet);
                            
                            // Playback does not start here: AwaitingStimulus waits until the
                            // renderer reports that all sounds are ready.
                            newTaskState = TaskState.AwaitingStimulus;
                        }
                    }
                }

                break;
            case TaskState.ISI:
                {
                    // After the inter-stimulus delay, the current trial's stimulus is rebuilt and
                    // played again. The buttons keep their state, so a response can still be given
                    // during repeats.
                    if (Time.time > stateTimer)
                    {
                        // Build Stimulus
                        stim.RebuildStimulus(true);
                        // Go to play
                        newTaskState = TaskState.AwaitingStimulus;
                    }
                }
                break;
            case TaskState.AwaitingStimulus:
                {
                    if (stim.AllSoundsReady)
                    {
                        // An error report makes the task quit and shows the report once, because
                        // the report is cleared afterwards. If there are cached exceptions but no
                        // report, the state stays in AwaitingStimulus.
                        if (!string.IsNullOrEmpty(stim.errorReport))
                        {
                            ConfirmQuit();
                            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Stimulus Error", stim.errorReport);
                            stim.errorReport = null;
                            break; // Don't play buggy stimuli
                        }
                        if (stim.cachedExceptions.Count > 0) break;
                        newTaskState = TaskState.AwaitingStimulusPreparation;
                    }
                }

                break;
            case TaskState.AwaitingStimulusPreparation:
                // Waits here until the asynchronous stream preparation started by the transition
                // has finished.
                if (stimulusPreparationTask.IsCompleted)
                {
                    newTaskState = TaskState.Stimulus;
                }

                break;
            case TaskState.Stimulus:
                {
                    // Once playback ends, automation presses a button; if no button is active, or
                    // automation is off, the stimulus is replayed after the ISI. While audio is
                    // still playing, automation presses as soon as its deadline passes. For
                    // example, if playback starts at 10.0 s, the deadline is 11.0 s, and a frame
                    // at 11.02 s presses. A successful press has already queued ITI through
                    // SubmitResponse.
                    if (!clipPlayer.IsPlaying)
                    {
                        // If there are no buttons to push for some reason we should still timeout the assessment.
                        if (pressButtonTime > 0)
                        {
                            if (PressAutomaticButton())
                            {
                                // Go to the next trial
                                break;
                            }
                            else
                            {
                                // The buttons probably are not showing. We should still timeout the assessment just in case.
                                newTaskState = TaskState.ISI;
                            }
                        }
                        else
                        {
                            newTaskState = TaskState.ISI;
                        }
                    }
                    else
                    {
                        if (pressButtonTime > 0 && (Time.time > pressButtonTime) && PressAutomaticButton())
                        {
                            // Go to the next trial
                            break;
                        }
                    }
                }

                break;
            case TaskState.Menu:
                break;
            default:
                Debug.LogError($"Unexpected {nameof(TaskState)}: {taskState}");
                break;
        }

        if (newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
        }
    }

    /// <summary>
    /// Prefers an active button whose lowercased label is exactly "right", and otherwise takes the
    /// first active button in order 1 to 4. For example, labels "Left", "", "Right", "" submit
    /// response 3. The method returns false only when no button is active.
    /// </summary>
    private bool PressAutomaticButton()
    {
        // If the assessment is set to automate, look for the right button and press it otherwise just press the first button that is available.
        // 1 for button 1, etc.
        (Button button, string text)[] buttons = new (Button, string)[]
        {
            (button1, button1Text.text.ToLowerInvariant()),
            (button2, button2Text.text.ToLowerInvariant()),
            (button3, button3Text.text.ToLowerInvariant()),
            (button4, button4Text.text.ToLowerInvariant())
        };

        // Check for Right button.
        for (int i = 0; i < buttons.Length; i++)
        {
            (Button button, string text) = buttons[i];

            if (button != null && button.gameObject.activeSelf && text == "right")
            {

                // Submit the response for the Right button
                SubmitResponse(i + 1);
                return true; // Exit the loop after pressing the Right button.
            }
        }

        // If no Right button was found, fallback to the first available button.
        for (int i = 0; i < buttons.Length; i++)
        {
            var button = buttons[i].Item1;

            if (button != null && button.gameObject.activeSelf)
            {
                // Submit the response for the first available button.
                SubmitResponse(i + 1);
                return true; // Exit the loop after pressing the first available button.
            }
        }

        return false; // Indicate that no button was pressed.
    }

    public void HandleTaskTransition()
    {
        // A pending quit overrides whatever target was requested, so every path leads to Menu.
        if (quitting)
        {
            newTaskState = TaskState.Menu;
        }

        switch (newTaskState)
        {
            case TaskState.Menu:
                taskState = newTaskState;
                newTaskState = TaskState.MAX;

                // Menu returns early after resetting the state fields. Reaching it through a quit
                // aborts the battery; normal completion advances it.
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
            case TaskState.ITI:
                // The durations are doubles, so they are cast to float to compare with Time.time.
                stateTimer = Time.time + (float)customSelectionTask.InterTrialDuration;
                break;
            case TaskState.ISI:
                stateTimer = Time.time + (float)customSelectionTask.InterStimulusDelay;
                break;
            case TaskState.AwaitingStimulusPreparation:
                // Starts the asynchronous preparation of the first clip. If that task is already
                // complete, control falls into the Stimulus entry in the same call and no polling
                // frame is spent; otherwise Update polls IsCompleted.
                stimulus = stim.GetClips().First();
                stimulusPreparationTask = clipPlayer.PrepareStreamAsync(stimulus);
                if (stimulusPreparationTask.IsCompleted)
                {
                    newTaskState = TaskState.Stimulus;
                    goto case TaskState.Stimulus;
                }

                break;
            case TaskState.Stimulus:
                clipPlayer.Play();
                // The preparation task is dropped once playback starts. A new one is created for
                // every presentation.
                stimulusPreparationTask = null;
                if (automate)
                {
                    // Automation schedules its press one second after this playback starts.
                    pressButtonTime = Time.timeAsDouble + 1.0;
                }

                break;
            case TaskState.AwaitingStimulus:
                // Do nothing
                break;
            default:
                Debug.LogError($"Unexpected {nameof(TaskState)}: {newTaskState}");
                break;
        }

        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }

    public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;

        // Check if automation is enabled
        automate = BaseSettingsMenu.GetSettingBool("EnableAutomation");

        // Parameters are initialized before TaskConfiguration is read, and scripts are initialized
        // after the stimulus collection has been constructed.
        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);

        customSelectionTask = assessment.TaskConfiguration as ICustomSelectionTask;
        // A configuration of the wrong type shows an alert that advances the battery when
        // dismissed. The method returns with the state still Menu, so Update stays idle.
        if (customSelectionTask is null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Unknown Failure",
                "CustomSelectionTask received inappropriate Stimulus type.  Report to developer.",
                (_) => { BatteryManager.AdvanceBatteryStage(); });
            return;
        }

        stim = assessment.StimulusCollection.ConstructSound();
        assessment.InitializeScripts(scriptContext);

        algorithm = customSelectionTask.GetAlgorithm();
        algorithm.Initialize();

        assessment.InitializeAssessment();
        trialNum = 0;

        // Initialize Log File
        taskStartTime = Epoch.Time;
        assessmentName = assessment.Name;

        // Falls back to a name built from the stimulus titles: titles "Speech" and "Babble" give
        // "Custom_Speech_Babble". The name is then sanitized so it can be used as a file name for
        // the log.
        if (string.IsNullOrEmpty(assessmentName))
        {
            assessmentName = "Custom_" + string.Join(
                "_",
                from x in assessment.StimulusCollection.Stimuli
                select x.ItemTitle);
        }

        assessmentName = FilePath.SanitizeForFilename(assessmentName);

        trialLog = LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.CustomSelection, assessment, scriptContext.Serialize());

        // Transition to New State
        newTaskState = TaskState.ITI;

        instructionsText.text = customSelectionTask.InstructionsText;

        button1Text.text = customSelectionTask.Button1Text;
        button2Text.text = customSelectionTask.Button2Text;
        button3Text.text = customSelectionTask.Button3Text;
        button4Text.text = customSelectionTask.Button4Text;

        // A button is shown only when its configured label is non-empty. Hidden buttons are also
        // skipped by PressAutomaticButton.
        button1.gameObject.SetActive(!string.IsNullOrEmpty(customSelectionTask.Button1Text));
        button2.gameObject.SetActive(!string.IsNullOrEmpty(customSelectionTask.Button2Text));
        button3.gameObject.SetActive(!string.IsNullOrEmpty(customSelectionTask.Button3Text));
        button4.gameObject.SetActive(!string.IsNullOrEmpty(customSelectionTask.Button4Text));
    }

    private void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Question,
            "Confirm Quit", "Are you sure you want to quit the current battery?",
            response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Confirm:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.Cancel:
                        break;
                    default:
                        Debug.LogError($"Unexpected {nameof(ModalDialog.Response)}: {response}");
                        break;
                }
            });
    }

    /// <summary>
    /// Stops both players and only raises the flag. The Menu transition and the battery abort
    /// happen on the next Update.
    /// </summary>
    private void ConfirmQuit()
    {
        clipPlayer.Stop(false);
        ContinuousClipPlayer.Stop();
        quitting = true;
    }

    private void SetButtonsInteractable(bool interactable)
    {
        button1.interactable = interactable;
        button2.interactable = interactable;
        button3.interactable = interactable;
        button4.interactable = interactable;
    }

    /// <summary>
    /// The buttons are disabled so a trial takes only one response. The trial is logged with its
    /// number, time, 1-based response and current parameters before the algorithm receives the
    /// result. Finally ITI is queued and trialNum is incremented, so the next log entry carries the
    /// next number.
    /// </summary>
    public void SubmitResponse(int response)
    {
        SetButtonsInteractable(false);

        trialLog.LogJsonObject(new JsonObject()
            .Add("Trial", trialNum)
            .Add("SubmissionTime", Epoch.Time)
            .Add("Response", response)
            .Add("Parameters", assessment.GetLoggedParameters()));

        algorithm.SubmitTrialResult(response);
        newTaskState = TaskState.ITI;

        trialNum++;
    }


    public override void FocusAcquired()
    {

    }



    /// <summary>
    /// Releases the players and the assessment and drops all references. BeginTask must run again
    /// before Update leaves the Menu state.
    /// </summary>
    public override void FocusLost()
    {

        clipPlayer.Clear();
        ContinuousClipPlayer.Clear();
        assessment.Cleanup();

        trialLog = null;
        stimulus = null;
        stim = null;
        assessment = null;
        algorithm = null;
        customSelectionTask = null;
    }
}
