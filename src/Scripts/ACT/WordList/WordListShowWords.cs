/*
 * Holds the settings of the stage that shows the studied words one at a time. These are the word
 * order, how long each word stays and the blank gap between words in milliseconds, whether the
 * next word follows on its own, and a custom list. CurrentValuesValid rejects a Custom order that
 * has no usable words, and GetWordOrderNames supplies the choices for the order dropdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using Serialization;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT: Word List Show Words", "WordListShowWords")]
    [PropertyChoiceInfo("Show the words of the word list one at a time.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Word List Show Words")]
    [StringDropdownDisplay("WordOrder", "Word Order", null, false, "GetWordOrderNames")]
    [DoubleFieldDisplay("WordShowTime", "Word Show Time", 2000, 0, double.MaxValue, "ms")]
    [DoubleFieldDisplay("WordBlankTime", "Blank Time Between Words", 0, 0, double.MaxValue, "ms")]
    [BoolDisplay("AutoProgress", "Automatically Show Next Word", true)]
    public class WordListShowWordsStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField("WordOrder")]
        public string WordOrder { get; set; }

        [DisplayInputField("WordShowTime")]
        public double WordShowTime { get; set; }

        [DisplayInputField("WordBlankTime")]
        public double WordBlankTime { get; set; }

        [DisplayInputField("AutoProgress")]
        public bool AutoProgress { get; set; }

        // Shown in order when the word order is Custom.
        [PropertyGroupList("Words", false)]
        [AppendAddition(typeof(WordListWordElement))]
        public List<WordListWordElement> Words { get; set; }

        public override string DisplayStageTypeText => "Word List Show Words";

        public override bool CurrentValuesValid()
        {
            // For example, a Custom order with a null or empty list, or with any blank word, is
            // invalid. Any other order passes straight on to the base check, whatever the list
            // holds.
            if (SerializationManager.ParseWordOrderType(WordOrder) == WordOrderType.Custom &&
                (Words == null || Words.Count == 0 || Words.Any(element => string.IsNullOrWhiteSpace(element.Word))))
            {
                return false;
            }

            return base.CurrentValuesValid();
        }

        public static List<string> GetWordOrderNames()
        {
            // The dropdown attribute names this method by the string "GetWordOrderNames", so a
            // rename must update both. The MAX entry is left out of the choices.
            return Enum.GetNames(typeof(WordOrderType)).Where(name => name != nameof(WordOrderType.MAX)).ToList();
        }
    }
}
