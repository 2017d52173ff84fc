using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>A question of a survey stage and the answers offered for it, separated by semicolons.</summary>
    [PropertyGroupTitle("Survey Question", "")]
    [PropertyChoiceTitle("Question", "")]
    [StringFieldDisplay("Answers", "Answers (separated by ;)", "Yes;No")]
    public class SurveyQuestionElement : CommonPropertyGroup
    {
        [PropertyGroupItemTitle("ItemTitle")]
        public string QuestionText { get; set; }

        [DisplayInputField("Answers")]
        public string Answers { get; set; }
    }
}
