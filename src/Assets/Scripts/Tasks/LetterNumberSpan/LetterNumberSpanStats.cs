/*
 * Drives the single instructions-and-results panel for the letter-number span task.
 * ApplyConfiguration pulls the stage texts from BatteryManager into configuration, and both
 * display methods read that field, so it must run before DisplayInstructions or DisplayStats.
 * DisplayInstructions fills the title, body and button captions for the given stage, picking the
 * spoken-audio wording when engine.enableAudio is set. DisplayStats shows the finish texts with
 * the score counts substituted. The play button hides the panel and hands control back to
 * engine.Play, while the menu button moves the battery on to its next stage.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using RALNOFEN.Parameters;
using Stimuli;
using RALNOFEN.Users;

public class LetterNumberSpanStats : MonoBehaviour
{
    /// <summary>
    /// Engine whose enableAudio and ShuffleTest flags pick the wording shown, and whose Play the
    /// play button resumes.
    /// </summary>
    [Header("Engine References")]
    [SerializeField] protected LetterNumberSpanEngine engine;

    /// <summary>
    /// Title and body labels; each display method overwrites both on every call.
    /// </summary>
    [Header("UI Elements")]
    [SerializeField] protected Text statsTitleField;
    [SerializeField] protected Text statsTextField;

    /// <summary>
    /// playButton resumes the engine and menuButton leaves the task through the battery; both
    /// captions are rewritten on each display call.
    /// </summary>
    [Header("Buttons")]
    [SerializeField] protected Button playButton;
    [SerializeField] protected Button menuButton;

    /// <summary>
    /// Null until ApplyConfiguration runs; DisplayInstructions and DisplayStats dereference it
    /// without a check, so calling either of them first throws NullReferenceException.
    /// </summary>
    private ConfigurationOptions configuration;
    private AssessmentFullnessMode.Mode currentMode { get { return engine.GetMode(); } }

    /// <summary>
    /// Read-only view of the loaded texts, null before ApplyConfiguration.
    /// </summary>
    public ConfigurationOptions Configuration { get { return configuration; } }

    /// <summary>
    /// Each attribute pairs a key with an editor label and a default string, and every property
    /// below names one of these keys in DisplayInputField, 23 in all. The defaults contain
    /// rich-text tags such as &lt;b&gt; and &lt;i&gt;, and the FinishTextField default carries the
    /// {H}, {M} and {N} placeholders that DisplayStats fills in.
    /// </summary>
    [PropertyChoiceTitle("Letter Number Options", "LetterNumberOptions")]
    [StringFieldDisplay("IntroTitleField", "Intro Title Field", "Letters And Numbers")]
    [MultiLineStringFieldDisplay("IntroTextField", "Intro Text Field", "Remember and sort letters and numbers.\n\nA sequence of mixed numbers and letters will be shown.\n\nFirst, enter the numbers in order, starting with the lowest number, then tap <b><i>Done</i></b> or <b><i>Return</i></b>.\n\nSecond, enter the letters in alphabetical order, then tap <b><i>Done</i></b> or <b><i>Return</i></b>.")]
    [MultiLineStringFieldDisplay("IntroTextFieldAudio", "Intro Text Field Audio", "Remember and sort letters and numbers.\n\nA sequence of mixed numbers and letters will be spoken to you.\n\nFirst, enter the numbers in order, starting with the lowest number, then tap <b><i>Done</i></b> or <b><i>Return</i></b>.\n\nSecond, enter the letters in alphabetical order, then tap <b><i>Done</i></b> or <b><i>Return</i></b>.")]
    [StringFieldDisplay("IntroPlayButtonText", "Intro Play Button Text", "Next")]
    [StringFieldDisplay("PracticeTitleField", "Practice Title Field", "Letters And Numbers")]
    [MultiLineStringFieldDisplay("PracticeTextField", "Practice Text Field", "Example: \"9P3C\".\n\nEnter the numbers in order: \"39\"\nEnter the letters in order: \"CP\"\n\nProceed carefully, <i>you can only delete the last character you entered</i>.")]
    [MultiLineStringFieldDisplay("PracticeRemedialTextField", "Practice Remedial Text Field", "It looks like there were a couple errors.  Go ahead and try it again.\n\n")]
    [StringFieldDisplay("PracticePlayButtonText", "Practice Play Button Text", "Practice")]
    [StringFieldDisplay("CalibrationTitleField", "Calibration Title Field", "Letters And Numbers")]
    [MultiLineStringFieldDisplay("CalibrationTextField", "Calibration Text Field", "Well done!  That is the end of the practice.\n\nThe next phase will test your limits on this task.  The trials will look just like the practice you just completed.\n\nAs before, tap <b><i>Done</i></b> or <b><i>Return</i></b> when you are finished entering the numbers and letters in order.")]
    [MultiLineStringFieldDisplay("CalibrationTextFieldAudio", "Calibration Text Field Audio", "Well done!  That is the end of the practice.\n\nThe next phase will test your limits on this task.  The trials will sound just like the practice you just completed.\n\nAs before, tap <b><i>Done</i></b> or <b><i>Return</i></b> when you are finished entering the numbers and letters in order.")]
    [StringFieldDisplay("CalibrationPlayButtonText", "Calibration Play Button Text", "Start")]
    [StringFieldDisplay("AssessmentTitleField", "Assessment Title Field", "Letters And Numbers")]
    [MultiLineStringFieldDisplay("AssessmentTextField", "Assessment Text Field", "Now begins the final phase.\n\nThe trials will look just like the ones you just completed.\n\nTry your best to sort the letters and numbers!")]
    [MultiLineStringFieldDisplay("AssessmentTextFieldAudio", "Assessment Text Field Audio", "Now begins the final phase.\n\nThe trials will sound just like the ones you just completed.\n\nTry your best to sort the letters and numbers!")]
    [MultiLineStringFieldDisplay("AssessmentShuffleTextField", "Assessment Shuffle Text Field", "Now begins the final phase.\n\nThe trials will look just like the ones you just completed, but each trial will have a random number of characters.")]
    [MultiLineStringFieldDisplay("AssessmentShuffleTextFieldAudio", "Assessment Shuffle Text Field Audio", "Now begins the final phase.\n\nThe trials will sound just like the ones you just completed, but each trial will have a random number of characters.")]
    [StringFieldDisplay("AssessmentPlayButtonText", "Assessment Play Button Text", "Start")]
    [StringFieldDisplay("QuitButtonText", "Quit Button Text", "Quit")]
    [StringFieldDisplay("FinishTitleField", "Finish Title Field", "Congratulations!")]
    [MultiLineStringFieldDisplay("FinishTextField", "Finish Text Field", "Hits: {H}\n\nMisses: {M}\nNo Response: {N}")]
    [StringFieldDisplay("FinishPlayButtonText", "Finish Play Button Text", "Replay Full")]
    [StringFieldDisplay("FinishQuitButtonText", "Finish Quit Button Text", "Continue")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        // Fixed stage name for the IBatteryStageConfiguration interface; none of the editable
        // fields changes it.
        public string BatteryStageName { get { return "Letter Number"; } }

        [DisplayInputField("IntroTitleField")]
        public string IntroTitleField { get; set; }
        [DisplayInputField("IntroTextField")]
        public string IntroTextField { get; set; }
        [DisplayInputField("IntroTextFieldAudio")]
        public string IntroTextFieldAudio { get; set; }
        [DisplayInputField("IntroPlayButtonText")]
        public string IntroPlayButtonText { get; set; }

        [DisplayInputField("PracticeTitleField")]
        public string PracticeTitleField { get; set; }
        [DisplayInputField("PracticeTextField")]
        public string PracticeTextField { get; set; }
        // Put in front of PracticeTextField rather than replacing it, so it needs its own trailing
        // spacing; the default ends in two newlines.
        [DisplayInputField("PracticeRemedialTextField")]
        public string PracticeRemedialTextField { get; set; }
        [DisplayInputField("PracticePlayButtonText")]
        public string PracticePlayButtonText { get; set; }

        [DisplayInputField("CalibrationTitleField")]
        public string CalibrationTitleField { get; set; }
        [DisplayInputField("CalibrationTextField")]
        public string CalibrationTextField { get; set; }
        [DisplayInputField("CalibrationTextFieldAudio")]
        public string CalibrationTextFieldAudio { get; set; }
        [DisplayInputField("CalibrationPlayButtonText")]
        public string CalibrationPlayButtonText { get; set; }

        [DisplayInputField("AssessmentTitleField")]
        public string AssessmentTitleField { get; set; }
        [DisplayInputField("AssessmentTextField")]
        public string AssessmentTextField { get; set; }
        [DisplayInputField("AssessmentTextFieldAudio")]
        public string AssessmentTextFieldAudio { get; set; }
        // Used instead of AssessmentTextField when engine.ShuffleTest is true.
        [DisplayInputField("AssessmentShuffleTextField")]
        public string AssessmentShuffleTextField { get; set; }
        [DisplayInputField("AssessmentShuffleTextFieldAudio")]
        public string AssessmentShuffleTextFieldAudio { get; set; }
        [DisplayInputField("AssessmentPlayButtonText")]
        public string AssessmentPlayButtonText { get; set; }

        [DisplayInputField("QuitButtonText")]
        public string QuitButtonText { get; set; }

        [DisplayInputField("FinishTitleField")]
        public string FinishTitleField { get; set; }
        // Template whose {H}, {M} and {N} are replaced by the hit, miss and no-response counts.
        [DisplayInputField("FinishTextField")]
        public string FinishTextField { get; set; }
        // Written to the play button in DisplayStats, which then hides that button.
        [DisplayInputField("FinishPlayButtonText")]
        public string FinishPlayButtonText { get; set; }
        [DisplayInputField("FinishQuitButtonText")]
        public string FinishQuitButtonText { get; set; }
    }

    /// <summary>
    /// Activates the play button and wires both buttons once; the listeners stay for the
    /// component's lifetime, so later clicks reach the handlers without any re-registering.
    /// </summary>
    void Awake()
    {
        playButton.gameObject.SetActive(true);

        playButton.onClick.AddListener(Play);
        menuButton.onClick.AddListener(Menu);
    }

    /// <summary>
    /// rememdial only matters for the Practice stage, where it adds the remedial message ahead of
    /// the practice text.
    /// </summary>
    public void DisplayInstructions(LetterNumberSpanEngine.Stage stage, bool rememdial)
    {
        // Shown first: the labels are looked up in the panel's (active) children.
        gameObject.SetActive(true);
        // Each case sets the title, body and play caption. Intro, Calibration and Assessment have
        // audio wordings chosen by engine.enableAudio; Practice has only one wording.
        switch (stage)
        {
            case LetterNumberSpanEngine.Stage.TaskIntroduction:
                statsTitleField.text = configuration.IntroTitleField;
                statsTextField.text = engine.enableAudio ? configuration.IntroTextFieldAudio : configuration.IntroTextField;
                playButton.GetComponentInChildren<Text>().text = configuration.IntroPlayButtonText;
                break;
            case LetterNumberSpanEngine.Stage.Practice:
                statsTitleField.text = configuration.PracticeTitleField;
                // Stays empty unless rememdial is set, so a first practice shows only
                // PracticeTextField. With the defaults, a repeat starts with the remedial line
                // followed by a blank line.
                string practiceRemedialMessage = "";
                if (rememdial)
                {
                    practiceRemedialMessage = configuration.PracticeRemedialTextField;
                }
                statsTextField.text = practiceRemedialMessage + configuration.PracticeTextField;
                playButton.GetComponentInChildren<Text>().text = configuration.PracticePlayButtonText;
                break;
            case LetterNumberSpanEngine.Stage.Calibration:
                statsTitleField.text = configuration.CalibrationTitleField;
                statsTextField.text = engine.enableAudio ? configuration.CalibrationTextFieldAudio : configuration.CalibrationTextField;
                playButton.GetComponentInChildren<Text>().text = configuration.CalibrationPlayButtonText;
                break;
            case LetterNumberSpanEngine.Stage.Assessment:
                statsTitleField.text = configuration.AssessmentTitleField;
                // Shuffle and audio combine into four possible bodies; for example, ShuffleTest
                // true with audio off gives AssessmentShuffleTextField.
                if (engine.ShuffleTest)
                {
                    statsTextField.text = engine.enableAudio ? configuration.AssessmentShuffleTextFieldAudio : configuration.AssessmentShuffleTextField;
                }
                else
                {
                    statsTextField.text = engine.enableAudio ? configuration.AssessmentTextFieldAudio : configuration.AssessmentTextField;
                }
                playButton.GetComponentInChildren<Text>().text = configuration.AssessmentPlayButtonText;
                break;
            default:
                // An unknown stage keeps the title, body and play caption left by the previous
                // call, but the menu button below is still set up.
                Debug.LogError("Unrecognized Stage: " + stage);
                break;
        }

        // Activated before its caption is looked up, the same way the panel itself is.
        menuButton.gameObject.SetActive(true);
        menuButton.GetComponentInChildren<Text>().text = configuration.QuitButtonText;

        // When the global player data is locked the menu button is hidden again, so the panel can
        // only be left through Play.
        if (PlayerData.GlobalData.IsLocked)
        {
            menuButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// stageInfo.ShowScore alone decides whether the counts appear; unlike DisplayInstructions,
    /// this method does not check IsLocked.
    /// </summary>
    public void DisplayStats(int hits, int misses, int noResponses, LetterNumberStageInfo stageInfo)
    {
        gameObject.SetActive(true);
        if (stageInfo.ShowScore)
        {
            statsTitleField.text = configuration.FinishTitleField;
            // Example: hits 7, misses 2, noResponses 1 with the default template give "Hits: 7", a
            // blank line, "Misses: 2" and "No Response: 1". A placeholder missing from an edited
            // template drops that count, and a placeholder that appears more than once is replaced
            // each time.
            statsTextField.text =
                configuration.FinishTextField
                    .Replace("{H}", hits.ToString())
                    .Replace("{M}", misses.ToString())
                    .Replace("{N}", noResponses.ToString());
        }
        else
        {
            // With ShowScore off the body is cleared, so no text from an earlier stage remains.
            statsTitleField.text = configuration.FinishTitleField;
            statsTextField.text = "";
        }

        menuButton.GetComponentInChildren<Text>().text = configuration.FinishQuitButtonText;
        playButton.GetComponentInChildren<Text>().text = configuration.FinishPlayButtonText;

        // Hidden after its caption is set, so on the results screen only the menu button can be
        // used, which always leads to AdvanceBatteryStage.
        playButton.gameObject.SetActive(false);
        menuButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the panel before resuming the engine; a later DisplayInstructions or DisplayStats call
    /// makes it visible again.
    /// </summary>
    protected void Play()
    {
        gameObject.SetActive(false);
        engine.Play();
    }

    /// <summary>
    /// Leaves the task through the battery; no engine state is touched here.
    /// </summary>
    protected void Menu()
    {
        BatteryManager.AdvanceBatteryStage();
    }

    /// <summary>
    /// Must run before the first display call. Calling it again replaces the texts used by later
    /// displays but does not refresh what is already on screen.
    /// </summary>
    public void ApplyConfiguration()
    {
        configuration = BatteryManager.GetConfiguration<ConfigurationOptions>();
    }
}
