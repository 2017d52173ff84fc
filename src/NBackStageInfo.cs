/*
 * Holds the editor settings and result slots for an n-back stage. Class-level attributes declare
 * each editor field with its label and default, and each property below carries the same key
 * string, so the field's value lands in that property. Each of the seven integer results is paired
 * with a string property under the same key, and those string fields default to empty. NotifyStats
 * writes all seven results in one call, and GetStimSet supplies the stimulus-set dropdown named in
 * the attributes. Validation and variable rectification add nothing beyond the base class.
 */
using RALNOFEN.Parameters;
using System.Collections.Generic;
using RALNOFEN.Audio;

namespace Stimuli
{
    // Each display attribute's first argument is the key that links it to the property below
    // tagged with the same string, so renaming a key on one side only breaks that link.
    [PropertyChoiceTitle("nBack Task", "nBackTask", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("The nBack Task")]
    [StringFieldDisplay("StageLabel", "Stage Label", "nBack Task")]
    [BoolDisplay("ShowScore", "Show Score", true)]
    [BoolDisplay("EnableSlowMode", "Enable Slow Mode", false)]
    [IntFieldDisplay("ProgressCutoff", "Progress Cutoff", 3)]

    [IntFieldDisplay("BlockProgressCutoff", "Block Progression Cutoff", 3,1,5)]


    [IntFieldDisplay("ThresholdToAdvance", "Threshold to Advance", 3)]
    [IntFieldDisplay("MinNLevel", "Min N Level", 1)]


    [IntFieldDisplay("MaxNLevel", "Max N Level", 20)]
    [IntFieldDisplay("TrialPerLevelAmount", "Trial Per Level Amount", 30)]
    [IntFieldDisplay("PracticeTrialBatchSize", "Practice Trial Batch Size", 10)]
    [DoubleFieldDisplay("AudioSoundLevel", "Audio Sound Level", 80, double.MinValue, double.MaxValue, "DB")]
    
    [StringFieldDisplay("BlockNumber", "Block Number Output", "")]
    [StringFieldDisplay("EndingLevel", "Ending Level Output", "")]
    [StringFieldDisplay("HighestNLevel", "Highest N Level Output", "")]
    [StringFieldDisplay("Trials", "Trials Output", "")]
    [StringFieldDisplay("NBackHits", "N Back Hits Output", "")]
    [StringFieldDisplay("NBackMisses", "N Back Misses Output", "")]
    [StringFieldDisplay("NBackFalseAlarms", "N Back False Alarms Output", "")]
    [EnumDropdownDisplay("StimSet", "Stim Set", (int)NearTransferSet.Animals, "GetStimSet")] //Default NearTransferSet.Animals
    public class NBackStageInfo : GeneralBatteryStageInfo
    {
        [RALNOFEN.Parameters.DisplayInputField("StimSet")]
        public NearTransferSet StimSet
        {
            get; set;
        }

        [RALNOFEN.Parameters.DisplayInputField("ShowScore")]
        public bool ShowScore { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("EnableSlowMode")]
        public bool EnableSlowMode { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("ThresholdToAdvance")]
        public int ThresholdToAdvance { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("ProgressCutoff")]
        public int ProgressCutoff { get; set; }


        [RALNOFEN.Parameters.DisplayInputField("BlockProgressCutoff")]
        public int BlockProgressCutoff { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("MinNLevel")]
        public int MinNLevel { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("MaxNLevel")]
        public int MaxNLevel { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("TrialPerLevelAmount")]
        public int TrialPerLevelAmount { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("PracticeTrialBatchSize")]
        public int PracticeTrialBatchSize { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("AudioSoundLevel")]
        public double AudioSoundLevel { get; set; }

        // Each result pairs an OutputField integer, filled by NotifyStats, with a
        // DisplayOutputFieldKey string under the same key that holds the text entered in the
        // editor for that output.
        [RALNOFEN.Parameters.OutputField("BlockNumber")]
        public int BlockNumber { get; set; }
        [RALNOFEN.Parameters.DisplayOutputFieldKey("BlockNumber")]
        public string BlockNumberKey
        {
            get; set;
        }

        [RALNOFEN.Parameters.OutputField("EndingLevel")]
        public int EndingLevel { get; set; }
        [RALNOFEN.Parameters.DisplayOutputFieldKey("EndingLevel")]
        public string EndingLevelKey
        {
            get; set;
        }

        [RALNOFEN.Parameters.OutputField("HighestNLevel")]
        public int HighestNLevel { get; set; }

        [RALNOFEN.Parameters.DisplayOutputFieldKey("HighestNLevel")]
        public string HighestNLevelKey
        {
            get; set;
        }

        [RALNOFEN.Parameters.OutputField("Trials")]
        public int Trials { get; set; }

        [RALNOFEN.Parameters.DisplayOutputFieldKey("Trials")]
        public string TrialsKey
        {
            get; set;
        }

        [RALNOFEN.Parameters.OutputField("NBackHits")]
        public int NBackHits { get; set; }

        [RALNOFEN.Parameters.DisplayOutputFieldKey("NBackHits")]
        public string NBackHitsKey
        {
            get; set;
        }

        [RALNOFEN.Parameters.OutputField("NBackMisses")]
        public int NBackMisses { get; set; }

        [RALNOFEN.Parameters.DisplayOutputFieldKey("NBackMisses")]
        public string NBackMissesKey
        {
            get; set;
        }

        [RALNOFEN.Parameters.OutputField("NBackFalseAlarms")]
        public int NBackFalseAlarms { get; set; }

        [RALNOFEN.Parameters.DisplayOutputFieldKey("NBackFalseAlarms")]
        public string NBackFalseAlarmsKey
        {
            get; set;
        }
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

        // Adds no checks of its own, so the result is whatever the base class decides. MinNLevel,
        // MaxNLevel and the cutoffs are not compared with each other here.
        public override bool CurrentValuesValid()
        {
            return base.CurrentValuesValid();
        }

        // Leaves the rectifier untouched, so this stage adds no keys to its variable lists.
        public override void UpdateStateVarRectifier(RALNOFEN.Parameters.InputRectificationContainer rectifier)
        {

        }
        public override string DisplayStageTypeText => "nBack Task";

        /// <summary>
        /// Gotta have this for the Enum Dropdown
        /// </summary>
        /// <returns></returns>
        public static List<ValueNamePair> GetStimSet()
        {
            // Builds five choices, each pairing the enum's int value with a readable label.
            // Animals comes first and matches the default in the class attribute.
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)NearTransferSet.Animals, "Animals"),
                new ValueNamePair((int)NearTransferSet.FruitsAndVeggies, "Fruits and Veggies"),
                new ValueNamePair((int)NearTransferSet.Vehicles,   "Vehicles"),
                new ValueNamePair((int) NearTransferSet.AudioTones, "Audio Tones"),
                new ValueNamePair((int) NearTransferSet.AudioLetters, "Audio Letters")
            };
        }

        // Adds a single module type, LetterNumber, to the caller's collection without clearing
        // what is already there.
        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            moduleTypes.Add(ModuleType.LetterNumber);
        }

        // Copies seven counters into the output properties; only the integers change, and the
        // paired key strings are left alone. For example, NotifyStats(2, 4, 5, 30, 12, 3, 1) sets
        // BlockNumber 2, EndingLevel 4, HighestNLevel 5, Trials 30, NBackHits 12, NBackMisses 3
        // and NBackFalseAlarms 1.
        public void NotifyStats(int blockNumber, int endingLevel, int highestLevel, int trials, int hits, int misses, int falseAlarms)
        {
            BlockNumber = blockNumber;
            EndingLevel = endingLevel;
            HighestNLevel = highestLevel;
            Trials = trials;
            NBackHits = hits;
            NBackMisses = misses;
            NBackFalseAlarms = falseAlarms;
        }
    }
}
