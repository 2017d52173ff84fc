/*
 * Holds a survey stage's settings: a label, used as both the stage's display text and its name,
 * and a list of questions that the editor lets users add to. Each question is a
 * SurveyQuestionElement carrying its semicolon-separated answers.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>
    /// Opens the survey screen (MenuManager.InitiateSurvey), which takes the stage from here.
    /// </summary>
    [PropertyChoiceTitle("Survey", "Survey")]
    [PropertyChoiceInfo("Present a survey to the user.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Survey")]
    public class SurveyStageInfo : GeneralBatteryStageInfo
    {
        [PropertyGroupList("Questions", true)]
        [AppendAddition(typeof(SurveyQuestionElement))]
        public List<SurveyQuestionElement> Questions { get; set; }

        public override string DisplayStageTypeText => "Survey";

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;
    }
}
