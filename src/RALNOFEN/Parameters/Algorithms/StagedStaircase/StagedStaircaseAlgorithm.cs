/*
 * Runs an up/down staircase whose step size depends on how many reversals have occurred. A
 * StaircaseTrack turns answers into moves and records reversal steps, the reversal count picks the
 * stage, and the stage picks the step size. The run ends when all three stages' reversals are
 * reached or at the trial limit, and the threshold averages the reversal steps recorded in the
 * final stage.
 */
using LightJson;

namespace RALNOFEN.Parameters.Algorithms.StagedStaircase
{
    /// <summary>
    /// An up/down staircase in three stages whose step sizes shrink: each stage lasts its number of
    /// reversals; the run ends after the last stage's reversals (or its trials), and the threshold is the
    /// mean step of the last stage's reversals.
    /// </summary>
    [PropertyChoiceTitle("Staged Staircase", "StagedStaircase")]
    [PropertyChoiceInfo("An up/down staircase whose step size shrinks, stage by stage, after set numbers of reversals.")]
    [IntFieldDisplay("CorrectToStepUp", "Correct Answers To Step Up", 2, 1, 100, "trials")]
    [IntFieldDisplay("WrongToStepDown", "Wrong Answers To Step Down", 1, 1, 100, "trials")]
    [IntFieldDisplay("InitialStepSize", "Stage 1 Step Size", 4, 1, 1000, "steps")]
    [IntFieldDisplay("InitialReversals", "Stage 1 Reversals", 2, 0, 1000, "reversals")]
    [IntFieldDisplay("MiddleStepSize", "Stage 2 Step Size", 2, 1, 1000, "steps")]
    [IntFieldDisplay("MiddleReversals", "Stage 2 Reversals", 2, 0, 1000, "reversals")]
    [IntFieldDisplay("FinalStepSize", "Stage 3 Step Size", 1, 1, 1000, "steps")]
    [IntFieldDisplay("FinalReversals", "Stage 3 Reversals", 6, 1, 1000, "reversals")]
    [IntFieldDisplay("TrialLimit", "Maximum Trials", 100, 1, 10000, "trials")]
    public class StagedStaircaseAlgorithm : BinaryOutcomeAlgorithm
    {
        private readonly StaircaseTrack track = new StaircaseTrack();

        [DisplayInputField("CorrectToStepUp")]
        public int CorrectToStepUp { get; set; }

        [DisplayInputField("WrongToStepDown")]
        public int WrongToStepDown { get; set; }

        [DisplayInputField("InitialStepSize")]
        public int InitialStepSize { get; set; }

        [DisplayInputField("InitialReversals")]
        public int InitialReversals { get; set; }

        [DisplayInputField("MiddleStepSize")]
        public int MiddleStepSize { get; set; }

        [DisplayInputField("MiddleReversals")]
        public int MiddleReversals { get; set; }

        [DisplayInputField("FinalStepSize")]
        public int FinalStepSize { get; set; }

        [DisplayInputField("FinalReversals")]
        public int FinalReversals { get; set; }

        [DisplayInputField("TrialLimit")]
        public int TrialLimit { get; set; }

        /// <summary>
        /// Derived from the reversal count alone, so it needs no reset of its own. With 2, 2 and 6
        /// reversals per stage, counts 0 to 1 are stage 1, 2 to 3 are stage 2, and 4 on are stage
        /// 3. A stage given 0 reversals is skipped.
        /// </summary>
        private int Stage
        {
            get
            {
                if (track.Reversals < InitialReversals)
                {
                    return 1;
                }

                return track.Reversals < InitialReversals + MiddleReversals ? 2 : 3;
            }
        }

        private int StageStepSize
        {
            get
            {
                switch (Stage)
                {
                    case 1: return InitialStepSize;
                    case 2: return MiddleStepSize;
                    // Stage 3 uses the final step size.
                    default: return FinalStepSize;
                }
            }
        }

        public override bool IsDone()
        {
            // With the defaults the run ends at the tenth reversal.
            return track.Reversals >= InitialReversals + MiddleReversals + FinalReversals || TrialsCompleted >= TrialLimit;
        }

        protected override void OnInitialize()
        {
            track.Reset();
        }

        protected override void OnTrialResult(bool correct)
        {
            int direction = track.Decide(correct, CorrectToStepUp, WrongToStepDown);
            if (direction != 0)
            {
                // A reversal that completes a stage already moves by the next stage's step size.
                track.Turn(direction, CurrentStep);
                MoveTo(CurrentStep + direction * StageStepSize);
            }
        }

        protected override double GetThresholdStep()
        {
            // Fallback for when no reversal has reached the final stage: the mean of all reversal
            // steps, or the current step if there are none.
            double allReversals = track.MeanReversalStep(0, track.Reversals, CurrentStep);
            // Skips the first two stages' reversals and averages at most the last FinalReversals
            // of the rest. With 2 and 2 earlier reversals and steps 8, 4, 6, 3, 5, 2, the result
            // is (5 + 2) / 2 = 3.5; with only 8, 4, 6 it falls back to their mean, 6.
            return track.MeanReversalStep(InitialReversals + MiddleReversals, FinalReversals, allReversals);
        }

        protected override void AddTrialMetaData(JsonObject metaData)
        {
            metaData.Add("Stage", Stage);
            metaData.Add("Reversals", track.Reversals);
        }
    }
}
