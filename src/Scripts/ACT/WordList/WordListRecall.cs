/*
 * Holds the settings of the recall stage, where the user says the studied words from memory: a
 * title, an instruction line, and two times in seconds. One is the delay before the done button is
 * offered and the other is the overall recall limit. Each property is tied to its class-level
 * display attribute by the same key string.
 */
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT: Word List Recall", "WordListRecall")]
    [PropertyChoiceInfo("Record the user saying the words of the word list from memory.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Word List Recall")]
    [StringFieldDisplay("TitleText", "Title Text", "Word List Recall")]
    [StringFieldDisplay("InstructionsText", "Instructions", "Say the words you remember")]
    [IntFieldDisplay("ShowDoneButtonDelay", "Show Done Button After", 15, 0, int.MaxValue, "s")]
    [IntFieldDisplay("RecallTimeLimit", "Recall Time Limit", 90, 0, int.MaxValue, "s")]
    public class WordListRecallStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField("TitleText")]
        public string TitleText { get; set; }

        [DisplayInputField("InstructionsText")]
        public string InstructionsText { get; set; }

        [DisplayInputField("ShowDoneButtonDelay")]
        public int ShowDoneButtonDelay { get; set; }

        [DisplayInputField("RecallTimeLimit")]
        public int RecallTimeLimit { get; set; }

        public override string DisplayStageTypeText => "Word List Recall";
    }
}
