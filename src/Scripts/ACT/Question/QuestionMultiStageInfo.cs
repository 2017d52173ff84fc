/*
 * Configures a stage that asks several questions sharing one set of answer choices. Questions and
 * answers are entered together as a list of property groups, and the stage publishes the question
 * and answer text as two string lists. These go out under the variable keys held in
 * QuestionsVariableKey and AnswersVariableKey. Grid layout is on by default.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace ACT.Question
{
    [PropertyChoiceTitle("Question: Multi", "QuestionMulti")]
    [PropertyChoiceInfo("Ask multiple questions all with the same answer choices.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Question: Multi")]
    [StringFieldDisplay("GridInstructions", "Grid Instructions", "")]
    [BoolDisplay("GridLayout", "Use Grid Layout", true)]
    [StringFieldDisplay("QuestionsVariable", "Questions Variable", "")]
    [StringFieldDisplay("AnswersVariable", "Answers Variable", "")]
    public class QuestionMultiStageInfo : QuestionBaseStageInfo
    {
        [DisplayInputField("GridInstructions")]
        public string GridInstructions { get; set; }
        
        [DisplayInputField("GridLayout")]
        public bool GridLayout { get; set; }
        
        [OutputField("QuestionsVariable")]
        public List<string> QuestionsVariable { get; set; }

        [DisplayOutputFieldKey("QuestionsVariable")]
        public string QuestionsVariableKey { get; set; }
        
        [OutputField("AnswersVariable")]
        public List<string> AnswersVariable { get; set; }

        [DisplayOutputFieldKey("AnswersVariable")]
        public string AnswersVariableKey { get; set; }

        /// <summary>
        /// One list holds both MultiQuestionStageElement and MultiAnswerStageElement entries, so
        /// code reading it must tell the two apart by their type.
        /// </summary>
        [PropertyGroupList("Questions", true)]
        [AppendAddition(typeof(MultiQuestionStageElement), typeof(MultiAnswerStageElement))]
        public List<CommonPropertyGroup> QuestionsAndAnswers { get; set; }
        
        public override string DisplayStageTypeText => "Multiple Question";
    }
}
