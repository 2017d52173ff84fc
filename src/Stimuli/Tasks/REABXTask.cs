/*
 * Holds the settings of the REABX swipe task and passes them to the engine. ITaskConfiguration
 * reports the task type and the chosen binary-outcome algorithm. IREABXTask receives the timing
 * values in seconds along with that same algorithm object. The text, number and flag fields carry
 * the same defaults in their class attributes and their initializers, so the editor and a freshly
 * built instance start from matching values. The two static list builders feed the enum dropdowns
 * named in those attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.Progressive;
using RALNOFEN.Parameters.Algorithms.Scripted;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.StagedStaircase;

namespace Stimuli.REABXTask
{
    /// <summary>
    /// The REABX swipe task: blocks of cards, each swiped toward the target or the standard side; a block counts
    /// as correct when enough of its trials are. The cues (a target and a standard card) precede the blocks as
    /// <see cref="PrecursorDisplay"/> says.
    /// </summary>
    [PropertyChoiceTitle("REABX", "REABX")]
    [StringFieldDisplay(nameof(TargetLabel), "Target Label", "Target")]
    [StringFieldDisplay(nameof(StandardLabel), "Standard Label", "Standard")]
    [StringFieldDisplay(nameof(StimulusLabel), "Stimulus Label", "Which one?")]
    [StringFieldDisplay(nameof(TargetBody), "Target Body", "")]
    [StringFieldDisplay(nameof(StandardBody), "Standard Body", "")]
    [StringFieldDisplay(nameof(StimulusBody), "Stimulus Body", "")]
    [DoubleFieldDisplay(nameof(InterStimulusInterval), "InterStimulus Interval", 500.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay(nameof(MinimumStimulusInterval), "Minimum Stimulus Interval", 500.0, 0.0, 10000.0, "ms")]
    [IntFieldDisplay(nameof(TrialsPerBlock), "Trials Per Block", 4, 1, 1000, "trials")]
    [IntFieldDisplay(nameof(TargetsPerBlock), "Targets Per Block", 2, 0, 1000, "trials")]
    [IntFieldDisplay(nameof(CorrectTrialThreshold), "Correct Trial Threshold", 3, 0, 1000, "trials")]
    [EnumDropdownDisplay(nameof(SwipeTargetDirection), "Target Swipe Direction", 0, nameof(GetSwipeDirections))]
    [EnumDropdownDisplay(nameof(ShowTargetCue), "Show Target Cue", 1, nameof(GetPrecursorDisplays))]
    [EnumDropdownDisplay(nameof(ShowStandardCue), "Show Standard Cue", 1, nameof(GetPrecursorDisplays))]
    [BoolDisplay(nameof(AllowTargetCueReplay), "Allow Target Cue Replay", true)]
    [BoolDisplay(nameof(AllowStandardCueReplay), "Allow Standard Cue Replay", true)]
    [BoolDisplay(nameof(AllowStimReplay), "Allow Stimulus Replay", false)]
    public class REABXTask : StimulusPropertyGroup, ITaskConfiguration, IREABXTask
    {
        // Label texts for the target, standard and stimulus, each paired with a Body string
        // further down that starts empty.
        [DisplayInputField(nameof(TargetLabel))]
        public string TargetLabel { get; set; } = "Target";

        [DisplayInputField(nameof(StandardLabel))]
        public string StandardLabel { get; set; } = "Standard";

        [DisplayInputField(nameof(StimulusLabel))]
        public string StimulusLabel { get; set; } = "Which one?";

        [DisplayInputField(nameof(TargetBody))]
        public string TargetBody { get; set; } = "";

        [DisplayInputField(nameof(StandardBody))]
        public string StandardBody { get; set; } = "";

        [DisplayInputField(nameof(StimulusBody))]
        public string StimulusBody { get; set; } = "";

        // Held in milliseconds for editing; the IREABXTask accessors at the end multiply by 0.001,
        // so the default 500 ms reaches the engine as 0.5 s.
        [DisplayInputField(nameof(InterStimulusInterval))]
        public double InterStimulusInterval { get; set; } = 500.0;

        [DisplayInputField(nameof(MinimumStimulusInterval))]
        public double MinimumStimulusInterval { get; set; } = 500.0;

        // Block shape: with the defaults, each block has 4 trials, 2 of them targets, and the
        // block counts as correct once 3 trials are.
        [DisplayInputField(nameof(TrialsPerBlock))]
        public int TrialsPerBlock { get; set; } = 4;

        [DisplayInputField(nameof(TargetsPerBlock))]
        public int TargetsPerBlock { get; set; } = 2;

        [DisplayInputField(nameof(CorrectTrialThreshold))]
        public int CorrectTrialThreshold { get; set; } = 3;

        // Which way a swipe means target; the dropdown draws its choices from GetSwipeDirections.
        [DisplayInputField(nameof(SwipeTargetDirection))]
        public SwipeTargetDirection SwipeTargetDirection { get; set; } = SwipeTargetDirection.Right;

        // Each cue is shown on every block, on the first block only, or never, per the three
        // choices of GetPrecursorDisplays.
        [DisplayInputField(nameof(ShowTargetCue))]
        public PrecursorDisplay ShowTargetCue { get; set; } = PrecursorDisplay.FirstBlock;

        [DisplayInputField(nameof(ShowStandardCue))]
        public PrecursorDisplay ShowStandardCue { get; set; } = PrecursorDisplay.FirstBlock;

        // Replay flags: by default the cues may be replayed and the stimulus may not.
        [DisplayInputField(nameof(AllowTargetCueReplay))]
        public bool AllowTargetCueReplay { get; set; } = true;

        [DisplayInputField(nameof(AllowStandardCueReplay))]
        public bool AllowStandardCueReplay { get; set; } = true;

        [DisplayInputField(nameof(AllowStimReplay))]
        public bool AllowStimReplay { get; set; } = false;

        // One object serves both GetAlgorithm methods below; it is null until one of the listed
        // algorithm types is selected.
        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; } = default;

        public static List<ValueNamePair> GetSwipeDirections()
        {
            // Every SwipeTargetDirection except MAX, labelled with its enum name.
            return Enum.GetValues(typeof(SwipeTargetDirection)).Cast<SwipeTargetDirection>()
                .Where(x => x != SwipeTargetDirection.MAX).Select(x => new ValueNamePair((int)x, x.ToString())).ToList();
        }

        public static List<ValueNamePair> GetPrecursorDisplays()
        {
            // Unlike GetSwipeDirections, this list is written out by hand so each choice gets a
            // readable label, and it gives the three values in the order Always, FirstBlock,
            // Never.
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)PrecursorDisplay.Always, "Every Block"),
                new ValueNamePair((int)PrecursorDisplay.FirstBlock, "First Block"),
                new ValueNamePair((int)PrecursorDisplay.Never, "Never")
            };
        }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.REABX;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        // The engine counts in seconds; the configuration holds milliseconds.
        double IREABXTask.InterStimulusInterval => 0.001 * InterStimulusInterval;
        double IREABXTask.MinimumStimulusInterval => 0.001 * MinimumStimulusInterval;
        IBinaryOutcomeAlgorithm IREABXTask.GetAlgorithm()
        {
            return Algorithm;
        }
    }
}
