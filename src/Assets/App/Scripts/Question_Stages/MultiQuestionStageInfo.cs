/*
 * Declares two list-item property groups, one for a question and one for an answer. Each has a
 * title property marked with PropertyGroupItemTitle and a text input tied by its key to the
 * class's StringFieldDisplay. The answer element has the same shape as AnswerStageElement in the
 * single-question stage.
 */
using RALNOFEN.Parameters;

namespace ACT.Question
{
    [PropertyGroupTitle("Question Stage Element", "")]
    [PropertyChoiceTitle("Question Choice", "", ChoiceRenderingModifier.Default)]
    [StringFieldDisplay("QuestionText", "Question Text", "")]
    public class MultiQuestionStageElement : CommonPropertyGroup
    {
        [PropertyGroupItemTitle("ItemTitle")]
        public string QuestionTitle { get; set; }

        [DisplayInputField("QuestionText")]
        public string QuestionText { get; set; }
    }

    [PropertyGroupTitle("Answer Stage Element", "")]
    [PropertyChoiceTitle("Answer Choice", "", ChoiceRenderingModifier.Default)]
    [StringFieldDisplay("AnswerText", "Answer Text", "")]
    public class MultiAnswerStageElement : CommonPropertyGroup
    {
        [PropertyGroupItemTitle("ItemTitle")]
        public string AnswerTitle { get; set; }

        [DisplayInputField("AnswerText")]
        public string AnswerText { get; set; }
    }
}
