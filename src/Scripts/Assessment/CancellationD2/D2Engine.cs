/*
 * Defines the cancellation task's stimulus-set and stimulus-type enums, the configurable text
 * shown on its panels, and the step that ends a run by reporting its results. ShowStatistics reads
 * the hit, miss, false-alarm, correct-rejection and perfect-row counters the class keeps, hands
 * them to the stage info, and writes one JSON record to the battery log. It then rebuilds the
 * statistics panel from the configuration strings before calling FinishTask. The counters must
 * already hold the main assessment's final values when it runs, since it only reads them.
 */
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Panels;
using LightJson;
using Stimuli;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using RALNOFEN.Utility;

public partial class D2Engine : ModePanel, IPointerClickHandler
{
    /// <summary>
    /// Designates which sprite set is used. See D2Button class for discussion of this.
    /// </summary>
    public enum StimSet
    {
        /// <summary>
        /// Letters is 0, DogsAndMonkeys 1 and MonkeysOnly 2; MAX is 3, one past the last real set,
        /// so it can serve as a loop or range bound.
        /// </summary>
        Letters,
        DogsAndMonkeys,
        MonkeysOnly,
        MAX,
        // Other names the parts use for the letter set; Letters keeps its saved value and name.
        AlphabetOnly = Letters,
        Text = Letters,
    }

    /// <summary>
    /// Mostly used for logging and debugging purposes. 
    /// </summary>
    public enum StimulusType
    {
        /// <summary>
        /// Values run Dog 0, Monkey 1, Letter 2, Mixed 3; unlike StimSet there is no MAX member.
        /// </summary>
        Dog,
        Monkey,
        Letter,
        Mixed,
    }

    /// <summary>
    /// Each attribute pairs a key with an editor label and default text; the keys repeat, letter
    /// for letter, the DisplayInputField keys on the properties below.
    /// </summary>
    [PropertyChoiceTitle("Cancellation Options", "CancellationOptions")]
    [StringFieldDisplay("NextButton", "Next Button", "Next")]
    [StringFieldDisplay("QuitButton", "Quit Button", "Quit")]
    [StringFieldDisplay("StartButton", "Start Button", "Start")]
    [StringFieldDisplay("ContinueButton", "Continue Button", "Continue")]
    [StringFieldDisplay("ReplayButton", "Replay Button", "Replay")]
    [StringFieldDisplay("IntroTitle", "Intro Title", "CANCELLATION")]
    [StringFieldDisplay("IntroDescMonkeyOnly", "Intro Desc (Monkey Only)", "Catch your monkeys! Tap on your monkey every time you see it in the row.")]
    [StringFieldDisplay("IntroDescPets", "Intro Desc (Animals)", "Catch your pets! Tap on your pet every time you see it in the row.")]
    [StringFieldDisplay("IntroDescLetters", "Intro Desc (Letters)", "In this game, you'll need to tap on letters to mark them. We only want to mark d letters with two marks exactly like the ones below:")]
    [StringFieldDisplay("IntroDogDesc", "Intro Dog Desc", "Your dog looks like this")]
    [StringFieldDisplay("IntroMonkeyDesc", "Intro Monkey Desc", "Your monkey looks like this")]
    [StringFieldDisplay("PracticeDogsTitle", "Practice Dogs Title", "Dogs Practice")]
    [StringFieldDisplay("PracticeDogsTap", "Practice Dogs Tap", "Tap all of your dogs")]
    [StringFieldDisplay("PracticeBegin", "Practice Begin", "Begin Practice")]
    [StringFieldDisplay("PracticeAgain", "Practice Again", "Looks like you had some mistakes. Let's try that one more time!")]
    [StringFieldDisplay("PracticeAgainLetters", "Practice Again (Letters)", "Looks like you had some mistakes. Let's try that one more time! Remember, we only want to tap on the d letters with two marks.")]
    [StringFieldDisplay("PracticeEraseMarkedMessage", "Practice Erase Marked Message", "Your selections are permanent. You cannot change your mind.")]
    [StringFieldDisplay("PracticeEraseMessage", "Practice Erase Message", "You cannot go back.")]
    [StringFieldDisplay("PracticeMonkeysTitle", "Practice Monkeys Title", "Monkeys Practice")]
    [StringFieldDisplay("PracticeMonkeysTap", "Practice Monkeys Tap", "Tap all of your monkeys")]
    [StringFieldDisplay("PracticeDogsMonkeysTitle", "Practice Dogs & Monkeys Title", "Dogs and Monkeys Practice")]
    [StringFieldDisplay("PracticeDogsMonkeysTap", "Practice Dogs & Monkeys Tap", "Tap all of your dogs and monkeys")]
    [StringFieldDisplay("PracticeLettersTitle", "Practice Letters Title", "Letters Practice")]
    [StringFieldDisplay("PracticeLettersTap", "Practice Letters Tap", "Tap all the d letters with two marks")]
    [StringFieldDisplay("PracticeWrongDog", "Practice Wrong Dog", "You missed a dog. Select each of your dogs in order because you cannot go back.")]
    [StringFieldDisplay("PracticeWrongMonkey", "Practice Wrong Monkey", "You missed a monkey. Select each of your monkeys in order because you cannot go back.")]
    [StringFieldDisplay("PracticeWrongMixed", "Practice Wrong Mixed", "You missed a dog or monkey. Select each of your dogs or monkeys in order because you cannot go back.")]
    [StringFieldDisplay("PracticeWrongLetter", "Practice Wrong Letter", "Only tap the d letters with two marks.")]
    [StringFieldDisplay("PracticeDogsInstruction", "Practice Dogs Instruction", "Only tap your dogs.")]
    [StringFieldDisplay("PracticeMonkeysInstruction", "Practice Monkeys Instruction", "Only tap your monkeys.")]
    [StringFieldDisplay("PracticeMixedInstruction", "Practice Mixed Instruction", "Only tap your dogs and monkeys.")]
    [StringFieldDisplay("PracticeLettersInstruction", "Practice Letters Instruction", "Only tap the d letters with two marks.")]
    [StringFieldDisplay("PracticeContinueInstruction", "Practice Continue Instruction", "If you finish before the time limit, click the green arrow to continue.")]
    [StringFieldDisplay("PracticeDogsContinue", "Practice Dogs Continue", "Select all of your dogs before you continue!")]
    [StringFieldDisplay("PracticeMonkeysContinue", "Practice Monkeys Continue", "Select all of your monkeys before you continue!")]
    [StringFieldDisplay("PracticeMixedContinue", "Practice Mixed Continue", "Select all of your dogs and monkeys before you continue!")]
    [StringFieldDisplay("PracticeLettersContinue", "Practice Letters Continue", "Select all d letters with two marks before you continue!")]
    [StringFieldDisplay("DogsGameTitle", "Dogs Game Title", "Dogs Game")]
    [StringFieldDisplay("DogsGameInstructions", "Dogs Game Instructions", "Tap all your dogs fast! Don't let the time run out...")]
    [StringFieldDisplay("MonkeysGameTitle", "Monkeys Game Title", "Monkeys Game")]
    [StringFieldDisplay("MonkeysGameInstructions", "Monkeys Game Instructions", "Tap all your monkeys fast! Don't let the time run out...")]
    [StringFieldDisplay("DogsMonkeysGameTitle", "Dogs & Monkeys Game Title", "Dogs and Monkeys Game")]
    [StringFieldDisplay("DogsMonkeysGameInstructions", "Dogs & Monkeys Game Instructions", "Tap all your pets fast! Don't let the time run out...")]
    [StringFieldDisplay("LettersGameTitle", "Letters Game Title", "Letters Assessment")]
    [StringFieldDisplay("LettersGameInstructions", "Letters Game Instructions", "Now try to tap all the d letters with two marks that you can within a time limit. And remember: once you tap a letter, you can't go back! You will also no longer be shown which taps were incorrect.")]
    [StringFieldDisplay("LettersGameBegin", "Letters Game Begin", "Begin Assessment")]
    [StringFieldDisplay("StatsTitle", "Stats Title", "Congratulations!")]
    [MultiLineStringFieldDisplay("StatsDesc", "Stats Description", "You are finished with CANCELLATION! \nYou got {S} rows perfect out of {T}.")]
    [StringFieldDisplay("StatsTitleHidden", "Stats Title Hidden", "Congratulations!")]
    [MultiLineStringFieldDisplay("StatsDescHidden", "Stats Description Hidden", "You are finished with CANCELLATION! \nConcentration Performance: {C}\nTotal Performance: {T}\nTotal Perfect Rows: {P}")]
    [StringFieldDisplay("StatsDescNoScore", "Stats Description No Score", "Congratulations, you are finished with CANCELLATION! ")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        // Fixed stage name given through IBatteryStageConfiguration; ShowStatistics logs under its
        // own "Cancellation" literal, which is a separate string with the same text.
        public string BatteryStageName => "Cancellation";
        [DisplayInputField("NextButton")] public string NextButton { get; set; }
        [DisplayInputField("QuitButton")] public string QuitButton { get; set; }
        [DisplayInputField("StartButton")] public string StartButton { get; set; }
        [DisplayInputField("ContinueButton")] public string ContinueButton { get; set; }
        [DisplayInputField("ReplayButton")] public string ReplayButton { get; set; }

        // Intro texts: one description per stimulus set, plus captions shown with the dog and
        // monkey examples.
        [DisplayInputField("IntroTitle")] public string IntroTitle { get; set; }
        [DisplayInputField("IntroDescMonkeyOnly")] public string IntroDescMonkeyOnly { get; set; }
        [DisplayInputField("IntroDescPets")] public string IntroDescPets { get; set; }
        [DisplayInputField("IntroDescLetters")] public string IntroDescLetters { get; set; }
        [DisplayInputField("IntroDogDesc")] public string IntroDogDesc { get; set; }
        [DisplayInputField("IntroMonkeyDesc")] public string IntroMonkeyDesc { get; set; }

        [DisplayInputField("PracticeDogsTitle")] public string PracticeDogsTitle { get; set; }
        [DisplayInputField("PracticeDogsTap")] public string PracticeDogsTap { get; set; }
        [DisplayInputField("PracticeBegin")] public string PracticeBegin { get; set; }
        [DisplayInputField("PracticeAgain")] public string PracticeAgain { get; set; }
        [DisplayInputField("PracticeAgainLetters")] public string PracticeAgainLetters { get; set; }

        [DisplayInputField("PracticeEraseMarkedMessage")]
        public string PracticeEraseMarkedMessage { get; set; }

        [DisplayInputField("PracticeEraseMessage")] public string PracticeEraseMessage { get; set; }
        [DisplayInputField("PracticeMonkeysTitle")] public string PracticeMonkeysTitle { get; set; }
        [DisplayInputField("PracticeMonkeysTap")] public string PracticeMonkeysTap { get; set; }
        [DisplayInputField("PracticeDogsMonkeysTitle")] public string PracticeDogsMonkeysTitle { get; set; }
        [DisplayInputField("PracticeDogsMonkeysTap")] public string PracticeDogsMonkeysTap { get; set; }
        [DisplayInputField("PracticeLettersTitle")] public string PracticeLettersTitle { get; set; }
        [DisplayInputField("PracticeLettersTap")] public string PracticeLettersTap { get; set; }
        // The Wrong, Instruction and Continue messages each come in dog, monkey, mixed and letter
        // variants, matching the StimulusType members one to one.
        [DisplayInputField("PracticeWrongDog")] public string PracticeWrongDog { get; set; }
        [DisplayInputField("PracticeWrongMonkey")] public string PracticeWrongMonkey { get; set; }
        [DisplayInputField("PracticeWrongMixed")] public string PracticeWrongMixed { get; set; }
        [DisplayInputField("PracticeWrongLetter")] public string PracticeWrongLetter { get; set; }
        [DisplayInputField("PracticeDogsInstruction")] public string PracticeDogsInstruction { get; set; }
        [DisplayInputField("PracticeMonkeysInstruction")] public string PracticeMonkeysInstruction { get; set; }
        [DisplayInputField("PracticeMixedInstruction")] public string PracticeMixedInstruction { get; set; }
        [DisplayInputField("PracticeLettersInstruction")] public string PracticeLettersInstruction { get; set; }
        [DisplayInputField("PracticeContinueInstruction")] public string PracticeContinueInstruction { get; set; }
        [DisplayInputField("PracticeDogsContinue")] public string PracticeDogsContinue { get; set; }
        [DisplayInputField("PracticeMonkeysContinue")] public string PracticeMonkeysContinue { get; set; }
        [DisplayInputField("PracticeMixedContinue")] public string PracticeMixedContinue { get; set; }
        [DisplayInputField("PracticeLettersContinue")] public string PracticeLettersContinue { get; set; }

        [DisplayInputField("DogsGameTitle")] public string DogsGameTitle { get; set; }
        [DisplayInputField("DogsGameInstructions")] public string DogsGameInstructions { get; set; }
        [DisplayInputField("MonkeysGameTitle")] public string MonkeysGameTitle { get; set; }
        [DisplayInputField("MonkeysGameInstructions")] public string MonkeysGameInstructions { get; set; }
        [DisplayInputField("DogsMonkeysGameTitle")] public string DogsMonkeysGameTitle { get; set; }
        [DisplayInputField("DogsMonkeysGameInstructions")] public string DogsMonkeysGameInstructions { get; set; }
        [DisplayInputField("LettersGameTitle")] public string LettersGameTitle { get; set; }
        [DisplayInputField("LettersGameInstructions")] public string LettersGameInstructions { get; set; }
        [DisplayInputField("LettersGameBegin")] public string LettersGameBegin { get; set; }

        [DisplayInputField("StatsTitle")] public string StatsTitle { get; set; }
        // Carries {S} and {T}, which ShowStatistics replaces with the perfect and total
        // main-assessment row counts; 7 and 10 give "You got 7 rows perfect out of 10."
        [DisplayInputField("StatsDesc")] public string StatsDesc { get; set; }
        [DisplayInputField("StatsTitleHidden")] public string StatsTitleHidden { get; set; }
        // This text carries {C}, {T} and {P}; here {T} stands for total performance, not total
        // rows as in StatsDesc.
        [DisplayInputField("StatsDescHidden")] public string StatsDescHidden { get; set; }
        // Has no placeholders and is used in place of StatsDesc when the stage info's ShowScore is
        // false.
        [DisplayInputField("StatsDescNoScore")] public string StatsDescNoScore { get; set; }
    }

    /// <summary>
    /// Reports, logs and displays the main assessment's results, in that order, and only then calls
    /// FinishTask. The fifth value passed to NotifyStats is hits over hits plus misses plus false
    /// alarms, cast to float so it is not integer division: 40 hits, 5 misses and 5 false alarms
    /// give 40 / 50 = 0.8. Correct rejections are reported but left out of that ratio.
    /// </summary>
    private void ShowStatistics()
    {
        //Grab the gamestate stats here to send to scriptable object
        baseStageInfo.NotifyStats(mainAssessmentHits,
            mainAssessmentMisses, mainAssessmentFalseAlarms, mainAssessmentCorrectRejections,
            mainAssessmentHits / (float)(mainAssessmentHits + mainAssessmentMisses + mainAssessmentFalseAlarms),
            ConcentrationPerformance, TotalPerformance, perfectMainAssessmentRows);

        // Runs after NotifyStats, so this run's numbers have been handed to the stage info before
        // it fills the script context.
        baseStageInfo.PopulateScriptContextOutputs(scriptContext);

        //Evidently we want to log the raw data here
        double acc = GeneralMath.Accuracy(mainAssessmentHits, mainAssessmentHits + mainAssessmentMisses + mainAssessmentFalseAlarms);

        BatteryLog globalLog = LogManager.GetBatteryLog(); //Our battery log
        // One record per finished run, stamped with assessmentStartTime rather than the time of
        // logging. It repeats every count handed to NotifyStats, adds the stim set name and
        // serialized parameters, and names the event and trial logs; a null log is written as an
        // empty name instead of throwing.
        globalLog.LogJsonObject("Cancellation", assessmentStartTime, new JsonObject
        {
            {"StimSet", stimSet.ToString()},
            {"Hits", mainAssessmentHits},
            {"Misses", mainAssessmentMisses},
            {"FalseAlarms", mainAssessmentFalseAlarms},
            {"CorrectRejections", mainAssessmentCorrectRejections},
            {"TotalHitAccuracy", acc},
            {"ConcentrationPerformance", ConcentrationPerformance},
            {"TotalPerformance", TotalPerformance},
            {"TotalPerfectRows", perfectMainAssessmentRows },
            {"Parameters", baseStageInfo.Serialize() },
            {"EventLogName", eventLog?.JsonFilename ?? "" },
            {"TrialLogName", trialLog?.JsonFilename ?? "" }
        });

        //Stats panel display code here
        foreach (Transform child in statsTextArea.transform)
        {
            // Unity defers Destroy to the end of the frame, so removing children while iterating
            // the transform is allowed; clearing first keeps a second call from stacking another
            // text area under the first.
            Destroy(child.gameObject);
        }

        // Builds a new legacy UI Text object at runtime, taking its font and size from the
        // engine's textFont and instructionsFontSize fields.
        GameObject textArea = new GameObject("TextArea");
        Text currentTextField = textArea.AddComponent<Text>();
        currentTextField.font = textFont;
        currentTextField.alignment = TextAnchor.MiddleCenter;
        currentTextField.fontSize = instructionsFontSize;
        // With best fit on and the maximum set to instructionsFontSize, long text shrinks to fit
        // the area but short text never grows past the instructions size.
        currentTextField.resizeTextForBestFit = true;
        currentTextField.resizeTextMaxSize = instructionsFontSize;
        // SetParent with one argument keeps the world transform, so the local scale can come out
        // other than one under a scaled parent; the scale is reset below.
        textArea.transform.SetParent(statsTextArea.transform);

        statsTitleField.text = configuration.StatsTitle;

        // ShowScore chooses between the scored text, with its placeholders filled, and the fixed
        // no-score text; the title above is set the same way in both cases.
        currentTextField.text = baseStageInfo.ShowScore
            ? configuration.StatsDesc.Replace("{S}", perfectMainAssessmentRows.ToString()).Replace("{T}", totalMainAssessmentRows.ToString())
            : configuration.StatsDescNoScore;

        currentTextField.rectTransform.localScale = Vector3.one; //For some reason the text rasterizer at the battery level tries to change the size

        // The menu button takes the Continue text and the hidden menu button is switched on;
        // further down, the play button's label becomes the Replay text.
        menuButton.GetComponentInChildren<TMP_Text>().text = configuration.ContinueButton;
        hiddenMenuButton.gameObject.SetActive(true);

        // Points hiddenTextField at the text area built in this call.
        hiddenTextField = currentTextField;
        playButton.GetComponentInChildren<TMP_Text>().text = configuration.ReplayButton;

        // All three objects are switched on so the stats panel shows even if the engine object was
        // hidden; a child set active under an inactive parent would stay hidden in the hierarchy.
        gameObject.SetActive(true);
        menuButton.gameObject.SetActive(true);
        statsPanel.gameObject.SetActive(true);

        FinishTask();
    }
}
