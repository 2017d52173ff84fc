/*
 * BeginTask turns the stage into a list of question texts and one shared list of answer choices.
 * PortraitAcquired then either finishes at once when there are no questions, builds every row
 * together for a grid, or shows one question at a time. Taps only record a choice and reveal the
 * continue button; ContinueButtonPressed logs one entry per question and moves on or calls
 * FinishTask. FinishTask copies the chosen answers into the stage's output variables, writes the
 * battery log and advances the battery.
 */
using System.Collections.Generic;
using System.Linq;
using ACT.Question;
using ACT.Utility;
using LightJson;
using RALNOFEN.Localization;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the questions of a question stage: a single question, or several with the same answer choices, one after
/// the other or, in a grid layout, all at once (a row for each, with its choices). Each answer is chosen with a tap
/// and confirmed with the continue button; in the grid, once every question is answered.
/// </summary>
public class QuestionTaskEngine : PortraitModePanel
{
    [PropertyChoiceTitle("Question Options", "QuestionOptions")]
    [StringFieldDisplay("ContinueButtonText", "Continue Button Text", "Continue")]
    [StringFieldDisplay("TapArrowText", "Tap Arrow Text", "TAP")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        public string BatteryStageName
        {
            get { return "ACT: Question"; }
        }

        [DisplayInputField("ContinueButtonText")]
        public string ContinueButtonText { get; set; }
        [DisplayInputField("TapArrowText")]
        public string TapArrowText { get; set; }
    }

    [SerializeField]
    Text title;
    [SerializeField]
    Text instructions;
    [SerializeField]
    Text questionText;
    [SerializeField]
    RectTransform answerContainer;
    [SerializeField]
    Button answerButtonPrefab;
    [SerializeField]
    Button continueButton;
    [SerializeField]
    Button quitButton;
    [SerializeField]
    GameObject arrowPrefab;
    /// <summary>
    /// Read only in Awake, where they are handed to the Bouncer.
    /// </summary>
    [SerializeField]
    float arrowBounceLength = 75.0f;
    [SerializeField]
    float arrowBounceSpeed = 2.0f;

    ConfigurationOptions configurationOptions;
    QuestionBaseStageInfo stageInfo;
    GlobalRuntimeContext scriptContext;
    GameObject arrowGameObject;
    Bouncer arrowBouncer;

    /// <summary>
    /// Buttons of the current question in sequential mode; grid rows keep their own lists.
    /// </summary>
    readonly List<Button> answerButtons = new List<Button>();
    List<string> questions;
    /// <summary>
    /// Buttons show text; title is used only to find the correct answer.
    /// </summary>
    List<(string title, string text)> answers;
    int questionIndex;
    /// <summary>
    /// Null until a choice is tapped; continue presses are ignored while it is null.
    /// </summary>
    string selectedAnswer;
    /// <summary>
    /// Set only for multi stages.
    /// </summary>
    bool gridLayout;
    /// <summary>
    /// Aligned by index with questions; a null entry is an unanswered row, and each time is
    /// measured from when the grid appeared.
    /// </summary>
    string[] gridAnswers;
    double[] gridAnswerTimes;
    double taskStartTime;
    double questionStartTime;
    /// <summary>
    /// One entry per answered question, in order; FinishTask also reads the chosen answers back
    /// from it.
    /// </summary>
    JsonArray answerLog;
    bool quitting;

    void Awake()
    {
        continueButton.onClick.AddListener(ContinueButtonPressed);
        quitButton.onClick.AddListener(QuitButtonPressed);

        // One arrow, created once and reparented under the continue button whenever it is shown.
        arrowGameObject = Instantiate(arrowPrefab);
        arrowGameObject.transform.localScale = Vector3.one;
        arrowGameObject.SetActive(false);
        arrowBouncer = new Bouncer(arrowGameObject, arrowBounceLength, arrowBounceSpeed);

        if (PlayerData.GlobalData.IsLocked)
        {
            quitButton.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (quitting)
        {
            // Cleared first so the abort runs once; the early return skips the arrow update on
            // that frame.
            quitting = false;
            BatteryManager.AbortBattery();
            return;
        }
        arrowBouncer.Update();
    }

    public void BeginTask(QuestionBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext, MenuManager menuManager)
    {
        this.stageInfo = stageInfo;
        this.scriptContext = scriptContext;
        stageInfo.InitializeParameters(scriptContext);
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();
        continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);

        switch (stageInfo)
        {
            case QuestionSingleStageInfo single:
                questions = new List<string> { single.QuestionText };
                // A null answer list becomes empty, so the question is shown without answer
                // buttons.
                answers = (single.Answers ?? new List<AnswerStageElement>()).Select(a => (a.AnswerTitle, a.AnswerText)).ToList();
                instructions.gameObject.SetActive(false);
                break;
            case QuestionMultiStageInfo multi:
                // Questions and answers share one list; OfType splits them by element type,
                // keeping each group's order and ignoring anything else.
                var elements = multi.QuestionsAndAnswers ?? new List<CommonPropertyGroup>();
                questions = elements.OfType<MultiQuestionStageElement>().Select(q => q.QuestionText).ToList();
                answers = elements.OfType<MultiAnswerStageElement>().Select(a => (a.AnswerTitle, a.AnswerText)).ToList();
                instructions.text = multi.GridInstructions;
                // Blank grid instructions hide the text instead of showing an empty line.
                instructions.gameObject.SetActive(!string.IsNullOrWhiteSpace(multi.GridInstructions));
                gridLayout = multi.GridLayout;
                break;
        }

        title.text = stageInfo.TitleText;
        answerLog = new JsonArray();
        questionIndex = 0;
        taskStartTime = Epoch.Time;
        AllowPortraitAcquired = true;
    }

    protected override void PortraitAcquired()
    {
        // With no questions the task finishes at once with an empty answer log.
        if (questions.Count == 0)
        {
            FinishTask();
            return;
        }
        if (gridLayout)
        {
            ShowGrid();
            return;
        }
        ShowQuestion();
    }

    void ShowGrid()
    {
        // questionText serves as the template for each row's label, so the original is hidden.
        questionText.gameObject.SetActive(false);
        gridAnswers = new string[questions.Count];
        gridAnswerTimes = new double[questions.Count];
        for (int i = 0; i < questions.Count; i++)
        {
            // Copied because the for loop variable is shared across iterations; without it every
            // listener would see questions.Count.
            int index = i;
            var row = new GameObject("question" + (i + 1), typeof(RectTransform));
            row.transform.SetParent(answerContainer, false);
            Text rowText = Instantiate(questionText, row.transform);
            rowText.gameObject.SetActive(true);
            rowText.text = questions[i];

            // Captured by each button of this row, so a tap changes interactability only within
            // its own row.
            var rowButtons = new List<Button>();
            foreach (var answer in answers)
            {
                Button button = Instantiate(answerButtonPrefab, row.transform);
                button.name = answer.text;
                button.gameObject.SetActive(true);
                button.GetComponentInChildren<Text>().text = answer.text;
                button.onClick.AddListener(() => GridAnswerPressed(index, rowButtons, button, answer.text));
                rowButtons.Add(button);
            }
        }

        // Hidden until GridAnswerPressed sees every row answered.
        continueButton.gameObject.SetActive(false);
        arrowGameObject.SetActive(false);
        questionStartTime = Epoch.Time;
    }

    void ShowQuestion()
    {
        foreach (var button in answerButtons)
        {
            // The previous question's buttons go first, so only the current answers are on screen.
            Destroy(button.gameObject);
        }
        answerButtons.Clear();

        questionText.text = questions[questionIndex];
        foreach (var answer in answers)
        {
            Button button = Instantiate(answerButtonPrefab, answerContainer);
            button.gameObject.SetActive(true);
            button.GetComponentInChildren<Text>().text = answer.text;
            button.onClick.AddListener(() => AnswerButtonPressed(button, answer.text));
            answerButtons.Add(button);
        }

        // Cleared so a choice from the last question cannot be submitted for this one.
        selectedAnswer = null;
        continueButton.gameObject.SetActive(false);
        arrowGameObject.SetActive(false);
        questionStartTime = Epoch.Time;
    }

    void AnswerButtonPressed(Button selectedButton, string answer)
    {
        selectedAnswer = answer;
        foreach (var button in answerButtons)
        {
            // The chosen button is disabled and the rest re-enabled, so another tap switches the
            // choice.
            button.interactable = button != selectedButton;
        }

        ShowContinueButton();
    }

    void GridAnswerPressed(int index, List<Button> rowButtons, Button selectedButton, string answer)
    {
        gridAnswers[index] = answer;
        // A later tap in the same row replaces both answer and time, the time still counted from
        // when the grid appeared.
        gridAnswerTimes[index] = Epoch.Time - questionStartTime;
        foreach (var button in rowButtons)
        {
            button.interactable = button != selectedButton;
        }

        // Once shown, the continue button stays up, since every row keeps an answer after its
        // first tap.
        if (gridAnswers.All(a => a != null))
        {
            ShowContinueButton();
        }
    }

    void ShowContinueButton()
    {
        continueButton.gameObject.SetActive(true);
        if (stageInfo.ShowContinueArrow)
        {
            // worldPositionStays false keeps the arrow's local layout relative to the button.
            arrowGameObject.transform.SetParent(continueButton.transform, false);
            arrowGameObject.GetComponentInChildren<LocalizedText>(true).SetText(configurationOptions.TapArrowText);
            arrowGameObject.SetActive(true);
        }
    }

    void ContinueButtonPressed()
    {
        if (gridLayout)
        {
            // Ignores presses before every row has an answer.
            if (gridAnswers.Contains(null))
            {
                return;
            }
            for (int i = 0; i < questions.Count; i++)
            {
                answerLog.Add(new JsonObject
                {
                    { "Question", questions[i] },
                    { "Answer", gridAnswers[i] },
                    { "AnswerTime", gridAnswerTimes[i] },
                });
            }
            FinishTask();
            return;
        }
        if (selectedAnswer == null)
        {
            return;
        }

        var entry = new JsonObject
        {
            { "Question", questions[questionIndex] },
            { "Answer", selectedAnswer },
            { "AnswerTime", Epoch.Time - questionStartTime },
        };
        // Correctness is logged only for a single question whose check type is
        // CorrectAnswerCheckType.
        if (stageInfo is QuestionSingleStageInfo single && single.AnswerCheckType is CorrectAnswerCheckType check)
        {
            // CorrectAnswerTitle may match either a title or a text. Example: choices (A, Yes) and
            // (B, No) with B give No, so selecting No logs true; with no match the default tuple
            // has a null text and the entry logs false.
            var correct = answers.FirstOrDefault(a => a.title == check.CorrectAnswerTitle || a.text == check.CorrectAnswerTitle);
            entry.Add("IsCorrect", correct.text != null && correct.text == selectedAnswer);
        }
        answerLog.Add(entry);

        // Pre-increment: after the last question the index equals the count and the task finishes.
        if (++questionIndex < questions.Count)
        {
            ShowQuestion();
            return;
        }
        FinishTask();
    }

    void FinishTask()
    {
        // Answers in the order they were logged, one per question.
        var chosen = answerLog.Select(x => (string)((JsonObject)x)["Answer"]).ToList();
        switch (stageInfo)
        {
            case QuestionSingleStageInfo single:
                single.QuestionVariable = single.QuestionText;
                single.AnswerVariable = chosen.FirstOrDefault();
                break;
            case QuestionMultiStageInfo multi:
                multi.QuestionsVariable = questions;
                multi.AnswersVariable = chosen;
                break;
        }
        // Called after the variables above are set, so it sees this run's answers.
        stageInfo.PopulateScriptContextOutputs(scriptContext);

        LogManager.GetBatteryLog().LogJsonObject("Question", taskStartTime, new JsonObject
        {
            { "Parameters", stageInfo.Serialize() },
            { "Answers", answerLog },
        });

        arrowGameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);
        BatteryManager.AdvanceBatteryStage();
    }

    void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?", response =>
        {
            if (response == ModalDialog.Response.Yes)
            {
                // Only a flag is set; Update aborts the battery on its next frame.
                quitting = true;
            }
        });
    }
}
