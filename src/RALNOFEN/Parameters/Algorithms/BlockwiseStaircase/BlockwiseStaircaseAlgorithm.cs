/*
 * Runs a staircase that decides at the end of each block of BlockSize trials. Outcomes are tallied
 * per block. When a block fills, its percent correct picks a direction: up, down, or stay. The
 * block counters are then cleared. A non-zero direction is passed to the track with the current
 * step before MoveTo shifts by StepSize. The run ends on ReversalLimit reversals or BlockLimit
 * blocks, whichever comes first.
 */
using LightJson;

namespace RALNOFEN.Parameters.Algorithms.BlockwiseStaircase
{
    /// <summary>
    /// A staircase that decides once a block: after each block of trials it steps up (harder) when the
    /// block's accuracy reached the step-up accuracy, down when it fell to the step-down accuracy; ends
    /// after its reversals or its blocks; the threshold is the mean step of the reversals.
    /// </summary>
    [PropertyChoiceTitle("Blockwise Staircase", "BlockwiseStaircase")]
    [PropertyChoiceInfo("Steps once a block of trials, by the block's accuracy, until enough reversals.")]
    [IntFieldDisplay("BlockSize", "Trials Per Block", 10, 1, 1000, "trials")]
    [DoubleFieldDisplay("StepUpAccuracy", "Accuracy To Step Up", 80.0, 0.0, 100.0, "%")]
    [DoubleFieldDisplay("StepDownAccuracy", "Accuracy To Step Down", 60.0, 0.0, 100.0, "%")]
    [IntFieldDisplay("StepSize", "Step Size", 1, 1, 1000, "steps")]
    [IntFieldDisplay("ReversalLimit", "Reversals To End", 4, 1, 1000, "reversals")]
    [IntFieldDisplay("BlockLimit", "Maximum Blocks", 20, 1, 1000, "blocks")]
    public class BlockwiseStaircaseAlgorithm : BinaryOutcomeAlgorithm
    {
        /// <summary>
        /// The track receives every non-zero block decision and supplies the reversal count and the
        /// threshold.
        /// </summary>
        private readonly StaircaseTrack track = new StaircaseTrack();
        private int blocksCompleted;
        private int blockTrials;
        private int blockCorrect;

        [DisplayInputField("BlockSize")]
        public int BlockSize { get; set; }

        [DisplayInputField("StepUpAccuracy")]
        public double StepUpAccuracy { get; set; }

        [DisplayInputField("StepDownAccuracy")]
        public double StepDownAccuracy { get; set; }

        [DisplayInputField("StepSize")]
        public int StepSize { get; set; }

        [DisplayInputField("ReversalLimit")]
        public int ReversalLimit { get; set; }

        [DisplayInputField("BlockLimit")]
        public int BlockLimit { get; set; }

        public override bool IsDone()
        {
            // BlockLimit bounds the run even when accuracy keeps landing between the two bounds
            // and the step never turns.
            return track.Reversals >= ReversalLimit || blocksCompleted >= BlockLimit;
        }

        protected override void OnInitialize()
        {
            track.Reset();
            blocksCompleted = 0;
            blockTrials = 0;
            blockCorrect = 0;
        }

        protected override void OnTrialResult(bool correct)
        {
            blockTrials++;
            if (correct)
            {
                blockCorrect++;
            }

            // Until the block is full, outcomes are only tallied.
            if (blockTrials < BlockSize)
            {
                return;
            }

            // With the defaults 80 and 60, a block of 10 with 8 correct gives 80 and steps up, 6
            // correct gives 60 and steps down, and 7 correct stays. Step-up is tested first, so
            // when the bounds overlap an overlapping accuracy goes up.
            double accuracy = 100.0 * blockCorrect / blockTrials;
            int direction = 0;
            if (accuracy >= StepUpAccuracy)
            {
                direction = 1;
            }
            else if (accuracy <= StepDownAccuracy)
            {
                direction = -1;
            }

            // Every full block counts toward BlockLimit whether or not the step changes. The
            // tallies are cleared so the next block starts from zero.
            blocksCompleted++;
            blockTrials = 0;
            blockCorrect = 0;
            if (direction != 0)
            {
                // The track is called before MoveTo, so it sees the step at which the block was
                // run.
                track.Turn(direction, CurrentStep);
                // MoveTo may stop short or stay put at the parameters' bound, and the next block
                // runs at whatever step was reached.
                MoveTo(CurrentStep + direction * StepSize);
            }
        }

        protected override double GetThresholdStep()
        {
            // All reversals, from index 0 to Reversals, are passed together with the current step.
            return track.MeanReversalStep(0, track.Reversals, CurrentStep);
        }

        protected override void AddTrialMetaData(JsonObject metaData)
        {
            // Block is the number of finished blocks. BlockTrial is the number of trials into the
            // block under way, which is 0 right after a block closes.
            metaData.Add("Block", blocksCompleted);
            metaData.Add("BlockTrial", blockTrials);
            metaData.Add("Reversals", track.Reversals);
        }
    }
}
