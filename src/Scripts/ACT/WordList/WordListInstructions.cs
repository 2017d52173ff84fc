/*
 * Configures an ACT stage that displays multi-line instruction text, with a timeout in
 * milliseconds that defaults to 0 and ranges from 0 to int.MaxValue. Each property is tied to its
 * field attribute by the matching key.
 */
using System.Collections.Generic;
using RALNOFEN.Extensions.Linq;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT: Word List Instructions", "WordListInstructions")]
    [PropertyChoiceInfo("Display Instructions to the user.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Word List Instructions")]
    
    [IntFieldDisplay("Timeout", "Timeout", 0, 0, int.MaxValue, "ms")]
    [MultiLineStringFieldDisplay("Instructions", "Instructions", "")]
    public class WordListInstructionsStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField("Instructions")]
        public string Instructions { get; set; }
        
        [DisplayInputField("Timeout")]
        public int Timeout { get; set; }
        public override string DisplayStageTypeText => "Word List Instructions";
    }
}
