using RALNOFEN.Extensions;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using static RALNOFEN.Users.PlayerData;
using RALNOFEN.Localization;
using RALNOFEN.Parameters;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the MonoBehaviour for the Break Panel
/// </summary>
public class BreakPanelUI : ModePanel
{
    /// <summary>
    /// The options for the Break stage
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitle("Break Options", "BreakOptions")]
    [RALNOFEN.Parameters.StringFieldDisplay("SkipBreakText", "Skip Break Text", "Skip Break")]
    [RALNOFEN.Parameters.StringFieldDisplay("BreakText", "Break Text", "Take a break")]
    [RALNOFEN.Parameters.StringFieldDisplay("QuitButtonText", "Quit Button Text", "Quit")]
    public class ConfigurationOptions : RALNOFEN.Parameters.CommonPropertyGroup, Stimuli.IBatteryStageConfiguration
    {
        /// <inheritdoc/>
        public string BatteryStageName => "Break";

        /// <summary>
        /// The text to display on the Skip Break button
        /// </summary>
        [RALNOFEN.Parameters.DisplayInputField(nameof(SkipBreakText))]
        public string SkipBreakText { get; set; }

        /// <summary>
        /// The text to be displayed on the break panel
        /// </summary>
        [RALNOFEN.Parameters.DisplayInputField(nameof(BreakText))]
        public string BreakText { get; set; }

        /// <summary>
        /// The text to be displayed on the Quit button
        /// </summary>
        [RALNOFEN.Parameters.DisplayInputField(nameof(QuitButtonText))]
        public string QuitButtonText { get; set; }
    }

    [Header("Break UI Elements")]
    [SerializeField]
    private Button quitButton = null;
    [SerializeField]
    private Button skipBreakButton = null;
    [SerializeField]
    private Text breakText = null;
    [SerializeField]
    private Text countDownText = null;

    private ConfigurationOptions configurationOptions;


    /// <summary>
    /// This matches the default of the BreakText field. When the passed text equals it, the
    /// configured break text is left in place.
    /// </summary>
    private const string initialBreakText = "Take a break";

    private bool paused = false;              // whether or not the timer is paused on the break
    private bool waitingForContinue = false;  // a setting, for if the skip button to advance, or a new continue button should
    private float remainingSeconds;            // the number of seconds remaining on the break
    private bool automaticallyEnd = false;
    private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;

    /// <summary>
    /// Will called by the BatteryManager when a new break is to be issued.
    /// </summary>
    /// <param name="breakInfo">The data describing the break.</param>
    /// <param name="scriptContext">The script context</param>
    public void StartBreak(Stimuli.BreakStageInfo breakInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        breakInfo.InitializeParameters(scriptContext);
        StartBreak(breakInfo.BreakText, breakInfo.BreakDuration, breakInfo.AutomaticallyEndBreak, breakInfo.AllowSkipBreak, scriptContext);
    }

    /// <summary>
    /// Sets the correct break text and begins the countdown to the end of the break
    /// </summary>
    /// <param name="breakText">The text to display on the panel.</param>
    /// <param name="breakDuration">The length of time to wait.</param>
    /// <param name="automaticallyEnd">Determines if the break contines to the next task or has to wait for the skip button to be pressed.</param>
    /// <param name="allowSkip">If the skip break button is interactable on a controlled task.</param>
    /// <param name="scriptContext">The script context</param>
    public void StartBreak(string breakText, int breakDuration, bool automaticallyEnd, bool allowSkip, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;
        // Sets the break and the text
        remainingSeconds = breakDuration;
        // Durations under 2 seconds, including zero and negative values, are raised to 2. With
        // zero remaining, Update would never count down and so would never end the break.
        if (remainingSeconds < 2)
        {
            remainingSeconds = 2;
        }

        // For example, 125 seconds gives 2 minutes and 5 seconds, shown as "2:05".
        int remainingMinutes = (int)Math.Floor(remainingSeconds / 60f);

        // strangely, the D2 format doesn't seem to include a "0" in front of one digit numbers.  This makes sure a "0" is there
        int displaySeconds = (int)Math.Floor(remainingSeconds - (remainingMinutes * 60));
        this.countDownText.text = string.Format("{0}:{1:D2}", remainingMinutes, displaySeconds);
        // The shown seconds are seeded here so Update only redraws when the whole-second value
        // changes.
        lastSeconds = displaySeconds;
        this.paused = false;
        this.waitingForContinue = false;
        this.automaticallyEnd = automaticallyEnd;

        // you can always quit
        skipBreakButton.gameObject.SetActive(allowSkip);
        skipBreakButton.interactable = true;
        // Configuration is applied before the override below, so a non-default breakText passed in
        // wins over the configured text.
        ApplyConfiguration();
        if (breakText != initialBreakText)
        {
            // Only overriding the default break options if there's break text left behind by a controlled stage when the battery ends
            this.breakText.text = breakText;
        }
    }

    /// <summary>
    /// A value of -1 marks "nothing shown". EndBreak and the expiry branch reset to it.
    /// </summary>
    private int lastSeconds = -1;
    private void Awake()
    {
        // set up the listeners for the two buttons
        quitButton.onClick.AddListener(QuitButtonPressed);
        skipBreakButton.onClick.AddListener(SkipBreakButtonPressed);
        // The lock is only checked once, in Awake; a later change does not show or hide the quit
        // button.
        if (GlobalData.IsLocked)
        {
            // if it's locked, don't show quit buttons.  The controlled task format will lock out attempts to review
            quitButton.gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // Once remainingSeconds is at or below zero, nothing here runs again, so the end action
        // fires at most once per break.
        if (!paused && remainingSeconds > 0)
        {
            // if not paused, and there's still time remaining, update the timer
            remainingSeconds -= Time.deltaTime;
            int remainingMinutes = (int)Math.Floor(remainingSeconds / 60f);

            // strangely, the D2 format doesn't seem to include a "0" in front of one digit numbers.  This makes sure a "0" is there
            int displaySeconds = (int)Math.Floor(remainingSeconds - (remainingMinutes * 60));
            // When remainingSeconds first drops below zero, the minutes floor to -1 and
            // displaySeconds becomes 59. That differs from the last shown 0, so the expiry branch
            // below runs in that same frame.
            if (displaySeconds != lastSeconds)
            {
                if (remainingSeconds > 0)
                {
                    lastSeconds = displaySeconds;
                    this.countDownText.text = string.Format("{0}:{1:D2}", remainingMinutes, displaySeconds);
                }
                else
                {
                    lastSeconds = -1;
                    if (automaticallyEnd)
                    {
                        EndBreak();
                    }
                    else
                    {
                        WaitForContinuePress();
                    }
                }

            }
        }
    }

    /// <summary>
    /// Closes the break panel and moves to the next battery stage.
    /// </summary>
    public void EndBreak()
    {
        // break period is over (or skip button has been pressed)
        skipBreakButton.interactable = false;
        paused = true;  // pause this panel in case the user is actively reviewing previous tasks or the like.
        lastSeconds = -1;
        // Paused is set before advancing so Update cannot count down or end this break again while
        // the panel is still live.
        BatteryManager.AdvanceBatteryStage();
    }

    private void WaitForContinuePress()
    {
        // Pausing stops the countdown. waitingForContinue makes the next skip press end the break
        // without a confirmation dialog.
        paused = true;
        skipBreakButton.gameObject.SetActive(true);
        skipBreakButton.GetComponentInChildren<Text>().text = "Continue";
        waitingForContinue = true;
    }

    private void QuitButtonPressed()
    {
        // pause the timer
        paused = true;

        ModalDialog.ShowSimpleModal(
            ModalDialog.Mode.YesNo,
            "Confirm Quit",
            "Are you sure you want to quit this battery?",
            (response) =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes: // yes, quit.
                        BatteryManager.AbortBattery();
                        break;
                    case ModalDialog.Response.No: // no, continue the break
                        // Only "No" resumes the countdown; any other response leaves the timer
                        // paused.
                        paused = false;
                        break;
                    default:
                        Debug.LogError("Unexpected ModalDialog.Response: " + response);
                        break;
                }
            });
    }
    private void SkipBreakButtonPressed()
    {
        // "skip break" and "continue" always exit the break, no matter what the break is set to do after it expires
        if (waitingForContinue)
        {
            EndBreak();
            return;
        }

        // pause the timer
        paused = true;

        ModalDialog.ShowSimpleModal(
            ModalDialog.Mode.YesNo,
            "Confirm Skip",
            "Are you sure you want to skip this break?",
            (response) =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes: // yes, skip
                        EndBreak();
                        break;
                    case ModalDialog.Response.No: // no, continue the break
                        paused = false;
                        break;
                    default:
                        Debug.LogError("Unexpected ModalDialog.Response: " + response);
                        break;
                }
            });
    }

    /// <inheritdoc/>
    public override void FocusAcquired()
    {
    }


    /// <inheritdoc/>
    public override void FocusLost()
    {
        // The context is dropped on focus loss and is only set again by the next StartBreak.
        scriptContext = null;
    }

    private void ApplyConfiguration()
    {
        // Configuration is read again on every break, so changes made between breaks are applied.
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();
        skipBreakButton.GetComponent<LocalizedButton>().SetText(configurationOptions.SkipBreakText);
        quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);
        breakText.GetComponent<LocalizedText>().SetText(configurationOptions.BreakText);
    }
}
