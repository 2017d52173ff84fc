/*
 * Builds one row per survey question with a dropdown whose first option is blank. On submit it
 * refuses to go on while any dropdown still shows that blank. Otherwise it logs a JSON object that
 * maps each question's text to the chosen answer's text, timed from when the survey was shown, and
 * advances the battery. StartSurvey must run first, since it stores the stage info and start time
 * and fills the list that submit reads. The script context passed to it is not used.
 */
using System.Collections.Generic;
using System.Linq;
using LightJson;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a survey stage's questions, each with its answers to choose from, and logs the chosen answers to the
/// battery log when the user submits.
/// </summary>
public class SurveyPanelUI : ModePanel
{
    [Header("Survey UI Elements")]
    [SerializeField] private Text headerText = null;
    [SerializeField] private GameObject questionArea = null;
    [SerializeField] private Button submitButton = null;

    [Header("Prefabs")]
    [SerializeField] private GameObject questionTemplate = null;

    /// <summary>
    /// The question text doubles as the key of the logged JSON object.
    /// </summary>
    private readonly List<(string question, Dropdown answers)> questions = new List<(string, Dropdown)>();
    private Stimuli.SurveyStageInfo stageInfo;
    private double startTime;

    private void Awake()
    {
        submitButton.onClick.AddListener(SubmitButtonPressed);
    }

    public void StartSurvey(Stimuli.SurveyStageInfo stageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        this.stageInfo = stageInfo;
        // Time.time when the survey appears, passed to the battery log as the stage's start time.
        startTime = Time.time;
        headerText.text = stageInfo.StageLabel;
        foreach (Transform child in questionArea.transform)
        {
            Destroy(child.gameObject);
        }

        questions.Clear();
        foreach (Stimuli.SurveyQuestionElement question in stageInfo.Questions)
        {
            GameObject row = Instantiate(questionTemplate);
            row.transform.SetParent(questionArea.transform, false);
            row.name = question.QuestionText;
            row.GetComponentInChildren<Text>().text = question.QuestionText;
            Dropdown answers = row.GetComponentInChildren<Dropdown>();
            answers.ClearOptions();
            // Answers come as one semicolon-separated string, and each is trimmed; a blank option
            // is placed at index 0, so "Yes; No" gives the options "", "Yes" and "No".
            answers.AddOptions(new List<string> { "" }.Concat(question.Answers.Split(';').Select(x => x.Trim())).ToList());
            answers.value = 0;
            questions.Add((question.QuestionText, answers));
        }
    }

    private void SubmitButtonPressed()
    {
        // Index 0 is the blank option added in StartSurvey, so a dropdown still at 0 counts as
        // unanswered.
        if (questions.Any(x => x.answers.value == 0))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Survey", "Please answer every question.");
            return;
        }

        var answers = new JsonObject();
        foreach ((string question, Dropdown dropdown) in questions)
        {
            answers.Add(question, dropdown.options[dropdown.value].text);
        }
        LogManager.GetBatteryLog().LogJsonObject(stageInfo.StageLabel, startTime, answers);
        BatteryManager.AdvanceBatteryStage();
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
