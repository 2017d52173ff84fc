/*
 * Base for question stages: adds a title and a continue-arrow toggle that is off by default, and
 * shows the stage's StageLabel as both its display text and its name.
 */
using RALNOFEN.Parameters;
using Stimuli;

namespace ACT.Question
{
    [StringFieldDisplay("TitleText", "Title", "Question")]
    [BoolDisplay("ShowContinueArrow", "Show Continue Arrow", false)]
    public abstract class QuestionBaseStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("TitleText")]
        public string TitleText { get; set; }
        
        [OverrideDefaultOrdering(1000)]
        [DisplayInputField("ShowContinueArrow")]
        public bool ShowContinueArrow { get; set; } = false;
        
        
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;
    }
}
