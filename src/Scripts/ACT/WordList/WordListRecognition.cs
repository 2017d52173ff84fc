/*
 * Holds the settings of the recognition stage, which shows words one at a time for a yes/no
 * judgement. The word order is kept as a string chosen from the names GetWordOrderNames returns.
 * CurrentValuesValid parses that string back to decide whether the custom word list has to be
 * filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using Serialization;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT: Word List Recognition", "WordListRecognition")]
    [PropertyChoiceInfo("Show words one at a time and ask whether each was on the word list.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Word List Recognition")]
    [StringDropdownDisplay("WordOrder", "Word Order", null, false, "GetWordOrderNames")]
    public class WordListRecognitionStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField("WordOrder")]
        public string WordOrder { get; set; }

        // Asked in order when the word order is Custom; each word says whether "yes" is the right answer.
        [PropertyGroupList("Words", false)]
        [AppendAddition(typeof(WordListRecognitionWordElement))]
        public List<WordListRecognitionWordElement> Words { get; set; }

        public override string DisplayStageTypeText => "Word List Recognition";

        public override bool CurrentValuesValid()
        {
            // A Custom order needs a non-empty list with no blank or whitespace-only word, so a
            // list such as ["cat", " "] fails here. Any other order ignores the list and defers to
            // the base checks.
            if (SerializationManager.ParseRecognitionWordOrderType(WordOrder) == RecognitionWordOrderType.Custom &&
                (Words == null || Words.Count == 0 || Words.Any(element => string.IsNullOrWhiteSpace(element.Word))))
            {
                return false;
            }

            return base.CurrentValuesValid();
        }

        public static List<string> GetWordOrderNames()
        {
            return Enum.GetNames(typeof(RecognitionWordOrderType))
                .Where(name => name != nameof(RecognitionWordOrderType.MAX))
                .ToList();
        }
    }
}
