/*
 * Holds the configuration and results of the letter/number task. Input fields cover score display,
 * the lives algorithm, sequence length bounds and audio options. Eight int output fields, each
 * paired with a key string, are filled by NotifyStats after a run. The stage requests the
 * LetterNumber module type, always reports valid values, and adds nothing during variable
 * rectification.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using System.Collections.Generic;

namespace Stimuli
{
    [PropertyChoiceTitle("Letter/Number Task", "LetterNumberTask")]
    [PropertyChoiceInfo("The Letter/Number Task")]
    [BoolDisplay("ShowScore", "Show Score", true)]
    [BoolDisplay("EnableLivesAlgorithm", "Enable Lives Algorithm", false)]
    [IntFieldDisplay("MinSequenceLength", "Minimum Sequence Length", 4, int.MinValue, int.MaxValue)]
    [IntFieldDisplay("MaxSequenceLength", "Maximum Sequence Length", 8, int.MinValue, int.MaxValue)]
    [BoolDisplay("EnableAudio", "Enable Audio", false)]
    [EnumDropdownDisplay("AudioGender", "Gender", 0, nameof(GetAudioGender))]
    [IntFieldDisplay("AudioSoundLevel", "Audio Sound Level", 75, 45, 90, "dB")]
    [StringFieldDisplay("LongestPerfectSequenceLength", "Longest Perfect Sequence Length Output", "")]
    [StringFieldDisplay("LetterNumberHits", "Letter Number Hits Output", "")]
    [StringFieldDisplay("LetterNumberMisses", "Letter Number Misses Output", "")]
    [StringFieldDisplay("StartingSequenceLength", "Starting Sequence Length Output", "")]
    [StringFieldDisplay("EndingSequenceLength", "Ending Sequence Length Output", "")]
    [StringFieldDisplay("ImperfectTrials", "Imperfect Trials Output", "")]
    [StringFieldDisplay("CorrectResponsesCorrectSpot", "Correct Responses Correct Spot Output", "")]
    [StringFieldDisplay("CorrectResponsesWrongSpot", "Correct Responses Wrong Spot Output", "")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Letter/Number Task")]
    public class LetterNumberStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("ShowScore")]
        public bool ShowScore { get; set; }

        [DisplayInputField("EnableLivesAlgorithm")]
        public bool EnableLivesAlgorithm { get; set; }

        // Both sequence length fields allow the full int range in the editor, with defaults 4 and
        // 8.
        [DisplayInputField("MinSequenceLength")]
        public int MinSequenceLength { get; set; }

        [DisplayInputField("MaxSequenceLength")]
        public int MaxSequenceLength { get; set; }

        [DisplayInputField("EnableAudio")]
        public bool EnableAudio { get; set; }

        // Chosen from the GetAudioGender dropdown; the default value 0 is the entry labelled Male.
        [DisplayInputField("AudioGender")]
        public LetterNumber.LetterNumberGender AudioGender { get; set; }

        // Editor range is 45 to 90, with default 75 and the unit label dB.
        [DisplayInputField("AudioSoundLevel")]
        public int AudioSoundLevel { get; set; }

        // Each statistic has an int value and a key string set through DisplayOutputFieldKey; the
        // key fields default to empty text.
        [OutputField("LongestPerfectSequenceLength")]
        public int LongestPerfectSequenceLength { get; set; }
        [DisplayOutputFieldKey("LongestPerfectSequenceLength")]
        public string LongestPerfectSequenceLengthKey { get; set; }

        [OutputField("LetterNumberHits")]
        public int LetterNumberHits { get; set; }
        [DisplayOutputFieldKey("LetterNumberHits")]
        public string LetterNumberHitsKey { get; set; }

        [OutputField("LetterNumberMisses")]
        public int LetterNumberMisses { get; set; }
        [DisplayOutputFieldKey("LetterNumberMisses")]
        public string LetterNumberMissesKey { get; set; }

        [OutputField("StartingSequenceLength")]
        public int StartingSequenceLength { get; set; }
        [DisplayOutputFieldKey("StartingSequenceLength")]
        public string StartingSequenceLengthKey { get; set; }

        [OutputField("EndingSequenceLength")]
        public int EndingSequenceLength { get; set; }
        [DisplayOutputFieldKey("EndingSequenceLength")]
        public string EndingSequenceLengthKey { get; set; }

        [OutputField("ImperfectTrials")]
        public int ImperfectTrials { get; set; }
        [DisplayOutputFieldKey("ImperfectTrials")]
        public string ImperfectTrialsKey { get; set; }

        [OutputField("CorrectResponsesCorrectSpot")]
        public int CorrectResponsesCorrectSpot { get; set; }
        [DisplayOutputFieldKey("CorrectResponsesCorrectSpot")]
        public string CorrectResponsesCorrectSpotKey { get; set; }

        [OutputField("CorrectResponsesWrongSpot")]
        public int CorrectResponsesWrongSpot { get; set; }
        [DisplayOutputFieldKey("CorrectResponsesWrongSpot")]
        public string CorrectResponsesWrongSpotKey { get; set; }

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        // No checks are made, so any combination of settings passes.
        public override bool CurrentValuesValid()
        {
            return true;
        }

        // Adds no declarations or dependencies and, unlike InputStageInfo, does not forward to a
        // stage precursor.
        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            
        }

        public override string DisplayStageTypeText
        {
            get
            {
                // List text is "Letter Number Task", without the slash used in the choice title.
                return "Letter Number Task";
            }
        }

        // Dropdown options for AudioGender: value 0 is labelled Male and value 1 Female.
        public static List<RALNOFEN.Parameters.ValueNamePair> GetAudioGender()
        {
            return new List<RALNOFEN.Parameters.ValueNamePair>()
            {
                new RALNOFEN.Parameters.ValueNamePair(0, "Male"),
                new RALNOFEN.Parameters.ValueNamePair(1, "Female"),
            };
        }

        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            // Adds only the LetterNumber module type to the caller's collection.
            moduleTypes.Add(ModuleType.LetterNumber);
        }

        /// <summary>
        /// Sets the values in this stage to the statistics reported by the letter number stage run.
        /// </summary>
        public void NotifyStats(int longestPerfectSequenceLength, int hitCount, int missCount, int startingSequenceLength, int endingSequenceLength, int imperfectTrials, int correctResponsesCorrectSpot, int correctResponsesWrongSpot)
        {
            // All eight outputs are overwritten, so a later call replaces the earlier run's
            // values.
            LongestPerfectSequenceLength = longestPerfectSequenceLength;
            LetterNumberHits = hitCount;
            LetterNumberMisses = missCount;
            StartingSequenceLength = startingSequenceLength;
            EndingSequenceLength = endingSequenceLength;
            ImperfectTrials = imperfectTrials;
            CorrectResponsesCorrectSpot = correctResponsesCorrectSpot;
            CorrectResponsesWrongSpot = correctResponsesWrongSpot;
        }
    }
}
