/*
 * Holds the settings of a Dogs and Monkeys battery stage. The class attributes declare each editor
 * field with its label and default, and each property below is tied to one of them by the same
 * string key. It overrides only the three display texts, so validation, rectifier updates and the
 * should-run decision all come from GeneralBatteryStageInfo and go through its StagePrecursor.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>
    /// Round counts are split by phase (practice, training, mixed practice and mixed). The two
    /// mixed phases are further split by side and by target versus non-target, giving four counts
    /// each. With the defaults the four mixed counts are 12 each, 48 in all, and the four mixed
    /// practice counts are 1 each.
    /// </summary>
    [PropertyChoiceTitle("Cognitive: Dogs & Monkeys", "DogsAndMonkeys")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Dogs and Monkeys")]
    [BoolDisplay("ShowScore", "Show Ending Score", false)]
    [IntFieldDisplay("NumPracticeRoundsEachSide", "Practice Rounds Each Side", 2, 0)]
    [IntFieldDisplay("NumPracticeMinCorrect", "Min Correct Practice Rounds", 3, 0)]
    [IntFieldDisplay("NumTrainingRoundsEachSide", "Training Rounds Each Side", 6, 0)]
    [IntFieldDisplay("NumMixedPracticeLeftTargetRounds", "Mixed Practice Left Target Rounds", 1, 0)]
    [IntFieldDisplay("NumMixedPracticeRightTargetRounds", "Mixed Practice Right Target Rounds", 1, 0)]
    [IntFieldDisplay("NumMixedPracticeLeftNonTargetRounds", "Mixed Practice Left Non-Target Rounds", 1, 0)]
    [IntFieldDisplay("NumMixedPracticeRightNonTargetRounds", "Mixed Practice Right Non-Target Rounds", 1, 0)]
    [IntFieldDisplay("NumMixedPracticeMinCorrect", "Min Correct Mixed Practice Rounds", 3, 0)]
    [IntFieldDisplay("NumMixedLeftTargetRounds", "Mixed Left Target Rounds", 12, 0)]
    [IntFieldDisplay("NumMixedRightTargetRounds", "Mixed Right Target Rounds", 12, 0)]
    [IntFieldDisplay("NumMixedLeftNonTargetRounds", "Mixed Left Non-Target Rounds", 12, 0)]
    [IntFieldDisplay("NumMixedRightNonTargetRounds", "Mixed Right Non-Target Rounds", 12, 0)]
    public class DogsAndMonkeysStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// Unlike the round counts, ShowScore also has a key property, marked DisplayInputFieldKey
        /// under the same "ShowScore" key. This pairs the flag with a key string the same way the
        /// stage precursors pair RunStage with RunStageKey.
        /// </summary>
        [DisplayInputField("ShowScore")]
        public bool ShowEndingScore { get; set; }

        [DisplayInputFieldKey("ShowScore")]
        public string ShowEndingScoreKey { get; set; }

        [DisplayInputField("NumPracticeRoundsEachSide")]
        public int NumPracticeRoundsEachSide { get; set; }

        /// <summary>
        /// Defaults to 3, while practice defaults to 2 rounds each side; this class does not
        /// compare the two values.
        /// </summary>
        [DisplayInputField("NumPracticeMinCorrect")]
        public int NumPracticeMinCorrect { get; set; }

        [DisplayInputField("NumTrainingRoundsEachSide")]
        public int NumTrainingRoundsEachSide { get; set; }

        [DisplayInputField("NumMixedPracticeLeftTargetRounds")]
        public int NumMixedPracticeLeftTargetRounds { get; set; }

        [DisplayInputField("NumMixedPracticeRightTargetRounds")]
        public int NumMixedPracticeRightTargetRounds { get; set; }

        [DisplayInputField("NumMixedPracticeLeftNonTargetRounds")]
        public int NumMixedPracticeLeftNonTargetRounds { get; set; }

        [DisplayInputField("NumMixedPracticeRightNonTargetRounds")]
        public int NumMixedPracticeRightNonTargetRounds { get; set; }

        [DisplayInputField("NumMixedPracticeMinCorrect")]
        public int NumMixedPracticeMinCorrect { get; set; }

        [DisplayInputField("NumMixedLeftTargetRounds")]
        public int NumMixedLeftTargetRounds { get; set; }

        [DisplayInputField("NumMixedRightTargetRounds")]
        public int NumMixedRightTargetRounds { get; set; }

        [DisplayInputField("NumMixedLeftNonTargetRounds")]
        public int NumMixedLeftNonTargetRounds { get; set; }

        [DisplayInputField("NumMixedRightNonTargetRounds")]
        public int NumMixedRightNonTargetRounds { get; set; }

        public override string DisplayStageTypeText => "Dogs and Monkeys";
        /// <summary>
        /// DisplayText and DisplayName both return the editable StageLabel, which defaults to "Dogs
        /// and Monkeys", while DisplayStageTypeText stays fixed whatever the label is.
        /// </summary>
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;
    }
}
