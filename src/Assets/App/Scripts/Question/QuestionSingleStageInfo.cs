/*
 * Declares the editable settings for a single-question stage: the question text, the names of
 * output variables for the answer and the question, a list of answer choices, and a choice of how
 * answers are checked. Class-level display attributes and property-level field attributes are tied
 * together by shared string keys such as "QuestionText" and "AnswerVariable".
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace ACT.Question
{
    /// <summary>
    /// Each key given to StringFieldDisplay here reappears on a property attribute below, so the
    /// two sides are changed together.
    /// </summary>
    [PropertyChoiceTitle("Question: Single", "QuestionSingle", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Ask a single question with multiple answer choices.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Question: Single")]
    [StringFieldDisplay("ConditionVariableName", "Condition Variable Name", "")]
    [StringFieldDisplay("ConditionVariableValue", "Condition Variable Value", "")]
    [StringFieldDisplay("QuestionText", "Question", "")]
    [StringFieldDisplay("AnswerVariable", "Answer Variable", "")]
    [StringFieldDisplay("QuestionVariable", "Question Variable", "")]
    public class QuestionSingleStageInfo : QuestionBaseStageInfo
    {
        public override string DisplayStageTypeText => "Single Question";

        [DisplayInputField("QuestionText")]
        public string QuestionText { get; set; }

        [OutputField("AnswerVariable")]
        public string AnswerVariable { get; set; }
        /// <summary>
        /// Shares the key "AnswerVariable" with the output field above; QuestionVariable and
        /// QuestionVariableKey are paired the same way.
        /// </summary>
        [DisplayOutputFieldKey("AnswerVariable")]
        public string AnswerVariableKey { get; set; }
        [OutputField("QuestionVariable")]
        public string QuestionVariable { get; set; }
        [DisplayOutputFieldKey("QuestionVariable")]
        public string QuestionVariableKey { get; set; }

        /// <summary>
        /// requireAtLeastOne is set, so an empty answer list is not meant to be accepted; new items
        /// are of type AnswerStageElement.
        /// </summary>
        [PropertyGroupList("Answers", requireAtLeastOne: true)]
        [AppendAddition(typeof(AnswerStageElement))]
        public List<AnswerStageElement> Answers { get; set; }

        /// <summary>
        /// The two selectable check types are the classes at the end of this file.
        /// </summary>
        [AppendSelection(typeof(NoAnswerCheckType), typeof(CorrectAnswerCheckType))]
        public IAnswerCheckType AnswerCheckType { get; set; }
    }

    [PropertyGroupTitle("Answer Stage Element", "")]
    [PropertyChoiceTitle("Answer Choice", "", ChoiceRenderingModifier.Default)]
    [StringFieldDisplay("AnswerText", "Answer Text", "")]
    public class AnswerStageElement : CommonPropertyGroup
    {
        [PropertyGroupItemTitle("ItemTitle")]
        public string AnswerTitle { get; set; }

        [DisplayInputField("AnswerText")]
        public string AnswerText { get; set; }
    }

    [PropertyChoiceTitle("No answer check", "NoAnswerCheck", ChoiceRenderingModifier.Default)]
    public class NoAnswerCheckType : CommonPropertyGroup, IAnswerCheckType
    {
    }

    [PropertyChoiceTitle("Correct answer check", "CorrectAnswerCheck", ChoiceRenderingModifier.Default)]
    [StringFieldDisplay("CorrectAnswerTitle", "Correct Answer", "")]
    public class CorrectAnswerCheckType : CommonPropertyGroup, IAnswerCheckType
    {
        /// <summary>
        /// Holds the correct answer as a title string; this file does no matching between it and
        /// any AnswerStageElement.AnswerTitle.
        /// </summary>
        [DisplayInputField("CorrectAnswerTitle")]
        public string CorrectAnswerTitle { get; set; }
    }
}
