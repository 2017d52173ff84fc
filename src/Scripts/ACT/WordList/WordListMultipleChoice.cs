/*
 * Configures an ACT multiple-choice word stage whose word list comes from a JSON address set in
 * the editor, along with a title, instruction text and an optional practice mode.
 */
using System.Collections.Generic;
using RALNOFEN.Extensions.Linq;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT: Multiple Choice Words", "MultipleChoiceWords")]
    [PropertyChoiceInfo("Show words with four answer choices. (Shipley)")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Multiple Choice Words")]
    [StringFieldDisplay("TitleText", "Title Text", "Choose One")]
    [StringFieldDisplay("InstructionsText", "Instructions", "")]
    [StringFieldDisplay("WordsJsonURL", "Json URL", "https://stimuli.example/PART/Images/ShipleyWords.json")]
    [BoolDisplay("Practice", "Practice Mode", false)]
    public class WordListMultipleChoiceStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField("TitleText")]
        public string TitleText { get; set; }
        
        [DisplayInputField("InstructionsText")]
        public string InstructionsText { get; set; }

        /// <summary>
        /// The attribute's default points at a hosted words JSON file, and DirectDownloadURLs uses
        /// the value as it is.
        /// </summary>
        [DisplayInputField("WordsJsonURL")]
        public string WordsJsonURL { get; set; }
        
        [DisplayInputField("Practice")]
        public bool Practice { get; set; }
        public override string DisplayStageTypeText => "Multiple Choice Words";
        
        /// <summary>
        /// Returns WordsJsonURL as a one-item sequence, the only direct download this stage
        /// declares.
        /// </summary>
        public override IEnumerable<string> DirectDownloadURLs()
        {
            return WordsJsonURL.ToSingleItemEnumberable();
        }
    }
}
