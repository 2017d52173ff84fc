/*
 * Holds the settings of the ACT word pair training stage: title and playback texts, the chosen
 * word pair set, and two gaps in milliseconds that pace the playback. The set's choices come from
 * ACTLibrary through GetWordPairOrderNames, which the dropdown attribute names by string.
 * PopulateModuleTypes tags the stage as ACT.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT: Word Pair Training", "WordListWordPair")]
    [PropertyChoiceInfo("Play the word pairs of a set, one pair after another.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Word Pair Training")]
    [StringFieldDisplay("TitleText", "Title Text", "Word Pairs")]
    [StringFieldDisplay("PlaybackText", "Playback Text", "Listen to the word pairs")]
    [StringDropdownDisplay("WordPairOrder", "Word Pair Set", null, false, "GetWordPairOrderNames")]
    [IntFieldDisplay("TimeBetweenWordsMS", "Time Between Words", 1500, 0, int.MaxValue, "ms")]
    [IntFieldDisplay("TimeBetweenPairsMS", "Time Between Pairs", 3000, 0, int.MaxValue, "ms")]
    public class WordListWordPairStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField("TitleText")]
        public string TitleText { get; set; }

        [DisplayInputField("PlaybackText")]
        public string PlaybackText { get; set; }

        /// <summary>
        /// Holds one of the names returned by GetWordPairOrderNames, stored as text rather than as
        /// a parsed value.
        /// </summary>
        [DisplayInputField("WordPairOrder")]
        public string WordPairOrder { get; set; }

        // From the start of the first word to the start of the second.
        [DisplayInputField("TimeBetweenWordsMS")]
        public int TimeBetweenWordsMS { get; set; }

        // From the end of one pair to the start of the next.
        [DisplayInputField("TimeBetweenPairsMS")]
        public int TimeBetweenPairsMS { get; set; }

        public override string DisplayStageTypeText => "ACT Word Pair Training";

        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            moduleTypes.Add(ModuleType.ACT);
        }

        public static List<string> GetWordPairOrderNames()
        {
            // Copies the library's names into a new list on each call.
            return ACTLibrary.GetWordPairOrderNames().ToList();
        }
    }
}
