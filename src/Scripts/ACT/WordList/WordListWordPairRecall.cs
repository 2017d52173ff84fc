/*
 * Holds the settings of the ACT word pair recall stage: the first word of each pair is played and
 * the user's spoken partner is recorded. It keeps the title, playback and recording texts and the
 * pair set. It also keeps the silence before each played word and the recording window, both in
 * milliseconds. The pair-set choices come from ACTLibrary, as in the training stage.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT: Word Pair Recall", "WordListWordPairRecall")]
    [PropertyChoiceInfo("Play the first word of each pair and record the user saying its partner.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Word Pair Recall")]
    [StringFieldDisplay("TitleText", "Title Text", "Word Pairs")]
    [StringFieldDisplay("PlaybackText", "Playback Text", "Listen")]
    [StringFieldDisplay("RecordingText", "Recording Text", "Say the other word of the pair")]
    [StringDropdownDisplay("WordPairOrder", "Word Pair Set", null, false, "GetWordPairOrderNames")]
    [IntFieldDisplay("PlaybackSilenceTime", "Silence Before Each Word", 500, 0, int.MaxValue, "ms")]
    [IntFieldDisplay("RecordTime", "Record Time", 8000, 0, int.MaxValue, "ms")]
    public class WordListWordPairRecallStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField("TitleText")]
        public string TitleText { get; set; }

        [DisplayInputField("PlaybackText")]
        public string PlaybackText { get; set; }

        [DisplayInputField("RecordingText")]
        public string RecordingText { get; set; }

        [DisplayInputField("WordPairOrder")]
        public string WordPairOrder { get; set; }

        [DisplayInputField("PlaybackSilenceTime")]
        public int PlaybackSilenceTime { get; set; }

        [DisplayInputField("RecordTime")]
        public int RecordTime { get; set; }

        public override string DisplayStageTypeText => "ACT Word Pair Recall";

        /// <summary>
        /// Adds ACT to the collection the caller passes in, next to whatever entries it already
        /// holds.
        /// </summary>
        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            moduleTypes.Add(ModuleType.ACT);
        }

        public static List<string> GetWordPairOrderNames()
        {
            // Builds a new list from ACTLibrary's names; the dropdown attribute refers to this
            // method by the string GetWordPairOrderNames.
            return ACTLibrary.GetWordPairOrderNames().ToList();
        }
    }
}
