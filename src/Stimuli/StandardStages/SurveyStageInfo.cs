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
        public override string DisplayStageTypeText => "Survey";

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;
    }
}
