/*
 * Describes the settings of an ACT stage that plays a question or story clip and then records a
 * spoken answer: four screen texts, two recording times in seconds and the kind of audio. Each
 * class-level display attribute and the DisplayInputField on its property share a key string, so
 * the two must stay spelled alike. PopulateModuleTypes adds ACT to the collection of module types
 * the caller passes in.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
    [PropertyChoiceTitle("ACT: Play Audio", "WordListPlayAudio")]
    [PropertyChoiceInfo("Play a spoken question or story, then record the user's answer.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Play Audio")]
    [StringFieldDisplay("TitleText", "Title Text", "Listen")]
    [StringFieldDisplay("PlaybackText", "Playback Text", "Listen carefully")]
    [StringFieldDisplay("RecordingText", "Recording Text", "Say your answer")]
    [StringFieldDisplay("CompletedText", "Completed Text", "Done")]
    [IntFieldDisplay("MinimumRecordingTime", "Show Done Button After", 5, 0, int.MaxValue, "s")]
    [IntFieldDisplay("MaximumRecordingTime", "Maximum Recording Time", 60, 0, int.MaxValue, "s")]
    public class WordListPlayAudioStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField("TitleText")]
        public string TitleText { get; set; }

        [DisplayInputField("PlaybackText")]
        public string PlaybackText { get; set; }

        [DisplayInputField("RecordingText")]
        public string RecordingText { get; set; }

        [DisplayInputField("CompletedText")]
        public string CompletedText { get; set; }

        /// <summary>
        /// Bound to the key labelled "Show Done Button After", so this value is the delay before
        /// the done button is offered, not a hard lower limit on the recording.
        /// </summary>
        [DisplayInputField("MinimumRecordingTime")]
        public int MinimumRecordingTime { get; set; }

        [DisplayInputField("MaximumRecordingTime")]
        public int MaximumRecordingTime { get; set; }

        /// <summary>
        /// The selection offers exactly the two listed audio types, question and story.
        /// </summary>
        [AppendSelection(typeof(ACTQuestionAudioType), typeof(ACTStoryAudioType))]
        public IACTAudioType AudioType { get; set; }

        public override string DisplayStageTypeText => "ACT Play Audio";

        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            moduleTypes.Add(ModuleType.ACT);
        }
    }
}
