/*
 * Runs a reading-speed test. BeginTask splits a story into three-word chunks, and each press of
 * Next shows the next chunk. After each press, Next stays disabled until the stage's delay has
 * passed. The button handlers only set the finished or quitting flags; Update polls those flags
 * and calls FinishTask. FinishTask works out words per minute, writes a battery log entry and then
 * advances or aborts the battery. BeginTask must run first, because Update does nothing until the
 * stage info is assigned.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LightJson;
using LightJson.Serialization;
using System;
using RALNOFEN.UI.Panels;
using RALNOFEN.Scripting;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using RALNOFEN.Audio;
using Strings = RALNOFEN.Localization.PanelStrings;
using RALNOFEN.Localization;
using System.Linq;
using RALNOFEN.UI.Dialogs;
using Stimuli;
using RngWrapper = RALNOFEN.Mathematics.ProgrammerRng;
using RALNOFEN.Parameters;

/**************************************************************************************************/
public class ReadingSpeedTaskEngine : ModePanel
{

    /// <summary>
    /// Battery-editable texts for the story area and both buttons; ApplyConfiguration reads them
    /// from BatteryManager at the start of each task.
    /// </summary>
    [PropertyChoiceTitle("Reading Speed Options", "ReadingSpeedOptions")]
    [StringFieldDisplay("StoryText", "Story Text", "Display Three Words")]
    [StringFieldDisplay("NextButtonText", "Next Button Text", "Next")]
    [StringFieldDisplay("QuitButtonText", "Quit Button Text", "Quit")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        [DisplayInputField("StoryText")]
        public string StoryText { get; set; }

        [DisplayInputField("NextButtonText")]
        public string NextButtonText { get; set; }

        [DisplayInputField("QuitButtonText")]
        public string QuitButtonText { get;set; }

        // IBatteryStageConfiguration

        public string BatteryStageName { get { return "Reading Speed"; } }
    }

    [Header("Task Elements")]
    [SerializeField] private Text storyText;
    [SerializeField] private Button nextButton;
    [SerializeField] private Button quitButton;

    private ReadingSpeedStageInfo baseStageInfo;
    private GlobalRuntimeContext scriptContext;

    /// <summary>
    /// Holds the three-word chunks built in BeginTask, in story order; nextLineNumber indexes the
    /// next one to show.
    /// </summary>
    private readonly List<string> storyLineStrings = new List<string>();

    private bool finished;
    private bool quitting;

    // Config values

    private ConfigurationOptions configurationOptions;

    // Other state variables

    private int nextLineNumber;
    /// <summary>
    /// Epoch time of the last chunk display, compared against baseStageInfo.Delay in Update to
    /// re-enable Next.
    /// </summary>
    private double lastPressTime;
    private double startTime;
    private int wordCount;

    private GeneralPartLog eventLog;

    private void Awake()
    {

        nextButton.onClick.AddListener(NextPressed);
        quitButton.onClick.AddListener(QuitPressed);

        // When the global player data is locked, the participant cannot abort the battery from
        // this panel.
        if (PlayerData.GlobalData.IsLocked)
            quitButton.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (quitting || finished)
        {
            FinishTask();
            return;
        }

        //If the baseStageInfo hasn't been assigned yet, ignore the update step.
        if(baseStageInfo == null)
        {
            return;
        }

        // Delay is compared with Epoch differences, so it uses the same unit as Epoch.Time.
        if (lastPressTime >= 0 && Epoch.Time - lastPressTime >= baseStageInfo.Delay)
        {
            lastPressTime = 0;
            nextButton.interactable = true;
        }
    }

    private void NextPressed()
    {
        // A press after the last chunk has been shown ends the task, and that last chunk stays on
        // screen. With an empty story, the first call from BeginTask lands here at once.
        if (nextLineNumber >= storyLineStrings.Count)
        {
            eventLog?.LogJsonObject(new JsonObject()
            {
                { "Event", "End" },
                { "t", Epoch.Time },
            });

            finished = true;
            return;
        }

        storyText.text = storyLineStrings[nextLineNumber];
        nextLineNumber++;
        lastPressTime = Epoch.Time;
        // Blocks rapid presses until Update sees the delay elapse.
        nextButton.interactable = false;

        eventLog?.LogJsonObject(new JsonObject()
        {
            { "Event", "Trial" },
            { "t", Epoch.Time },
            { "Words", storyText.text },
        });
    }

    private void QuitPressed()
    {
        // Quitting only happens on Ok; Cancel leaves the task running unchanged.
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.OkCancel, "Confirm Quit", "Are you sure you want to quit?", response =>
        {
            switch (response)
            {
                case ModalDialog.Response.Ok:
                    ConfirmQuit();
                    break;

                case ModalDialog.Response.Cancel:
                    break;

                default:
                    Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                    break;
            }
        }, null);
    }

    private void ConfirmQuit()
    {
        quitting = true;
    }

    public void BeginTask(ReadingSpeedStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
    {
        this.baseStageInfo = baseStageInfo;
        this.scriptContext = scriptContext;

        finished = false;
        quitting = false;

        startTime = Epoch.Time;

        // Each run gets its own event log, seeded with the stage and script-context parameters.
        eventLog = LogManager.CreateGeneralLog("ReadingSpeedTaskEvents", baseStageInfo.Serialize(), scriptContext.Serialize());

        eventLog.LogJsonObject(new JsonObject()
        {
            { "Event", "Start" },
            { "t", Epoch.Time },
            { "Parameters", baseStageInfo.Serialize() },
        });

        ApplyConfiguration();

        // Split up the story into individual words and then concatenate them into three word phares that displayed on the screen

        string[] storyWords = baseStageInfo.Story.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        wordCount = storyWords.Length;
        storyLineStrings.Clear();

        // Groups words in steps of three, with a shorter final chunk when needed. Seven words give
        // "w1 w2 w3", "w4 w5 w6" and "w7", which is three lines.
        for (int i = 0; i < storyWords.Length; i += 3)
        {
            string storyLineText = storyWords[i].Trim();

            if (i + 1 < storyWords.Length)
                storyLineText += " " + storyWords[i + 1].Trim();

            if (i + 2 < storyWords.Length)
                storyLineText += " " + storyWords[i + 2].Trim();
            
            storyLineStrings.Add(storyLineText);
        }

        nextLineNumber = 0;
        // Shows the first chunk right away, so the timer started above includes reading it.
        NextPressed();
    }

    private void FinishTask()
    {
        // Elapsed time is divided by 60000, treating Epoch time as milliseconds. For example, 300
        // words over 120000 ms is 2 minutes, which gives 150 wpm. The arithmetic is in double, so
        // a zero elapsed time gives infinity instead of throwing.
        double wpm = wordCount / ((Epoch.Time - startTime) / (60.0 * 1000.0));

        LogManager.GetBatteryLog().LogJsonObject("ReadingSpeed", startTime, new JsonObject()
        {
            { "Parameters", baseStageInfo.Serialize() },
            { "EventLogName", eventLog?.JsonFilename ?? "" },
            { "WordCount", wordCount },
            { "WordsPerMinute", wpm },
        });

        // Once the log is closed and cleared, the ?? above records an empty EventLogName if this
        // method runs again.
        if (eventLog != null)
        {
            eventLog.CloseFile(true);
            eventLog = null;
        }

        if (quitting)
        {
            // The flag is cleared before aborting, so the next Update does not take the quit
            // branch again.
            quitting = false;
            BatteryManager.AbortBattery();
        }
        else
        {
            BatteryManager.AdvanceBatteryStage();
        }
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }

    private void ApplyConfiguration()
    {
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

        // Both buttons must carry a LocalizedButton component, or GetComponent returns null here.
        nextButton.GetComponent<LocalizedButton>().SetText(configurationOptions.NextButtonText);
        quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);
    }
}
