/*
 * Runs one fixed-step up/down staircase on binary answers. Each result goes to a StaircaseTrack,
 * which counts runs of answers and records reversal steps, and any direction it returns moves the
 * step by StepSize. The run stops at a reversal limit or a trial limit, and the threshold is
 * averaged from the recorded reversal steps.
 */
using LightJson;

namespace RALNOFEN.Parameters.Algorithms.SimpleStaircase
{
    /// <summary>
    /// An up/down staircase: a step up (harder) after a run of correct answers, a step down after a run
    /// of wrong ones; ends after its reversals or its trials; the threshold is the mean step of the last reversals.
    /// </summary>
    [PropertyChoiceTitle("Simple Staircase", "SimpleStaircase")]
    [PropertyChoiceInfo("Steps up after a run of correct answers and down after a run of wrong ones, until enough reversals.")]
    [IntFieldDisplay("CorrectToStepUp", "Correct Answers To Step Up", 2, 1, 100, "trials")]
    [IntFieldDisplay("WrongToStepDown", "Wrong Answers To Step Down", 1, 1, 100, "trials")]
    [IntFieldDisplay("StepSize", "Step Size", 1, 1, 1000, "steps")]
    [IntFieldDisplay("ReversalLimit", "Reversals To End", 10, 1, 1000, "reversals")]
    [IntFieldDisplay("TrialLimit", "Maximum Trials", 100, 1, 10000, "trials")]
    [IntFieldDisplay("ThresholdReversals", "Reversals Averaged For Threshold", 6, 1, 1000, "reversals")]
    public class SimpleStaircaseAlgorithm : BinaryOutcomeAlgorithm
    {
        private readonly StaircaseTrack track = new StaircaseTrack();

        [DisplayInputField("CorrectToStepUp")]
        public int CorrectToStepUp { get; set; }

        [DisplayInputField("WrongToStepDown")]
        public int WrongToStepDown { get; set; }

        [DisplayInputField("StepSize")]
        public int StepSize { get; set; }

        [DisplayInputField("ReversalLimit")]
        public int ReversalLimit { get; set; }

        [DisplayInputField("TrialLimit")]
        public int TrialLimit { get; set; }

        [DisplayInputField("ThresholdReversals")]
        public int ThresholdReversals { get; set; }

        public override bool IsDone()
        {
            // Either limit ends the run, so a trial limit reached first leaves fewer reversals to
            // average for the threshold.
            return track.Reversals >= ReversalLimit || TrialsCompleted >= TrialLimit;
        }

        protected override void OnInitialize()
        {
            track.Reset();
        }

        protected override void OnTrialResult(bool correct)
        {
            // With CorrectToStepUp 2 and WrongToStepDown 1, the answers correct, correct, wrong
            // return 0, +1, -1.
            int direction = track.Decide(correct, CorrectToStepUp, WrongToStepDown);
            if (direction != 0)
            {
                // Turn runs before the move so the reversal is recorded at the step the track
                // turned from: rising to step 5 and then falling records 5.
                track.Turn(direction, CurrentStep);
                MoveTo(CurrentStep + direction * StepSize);
            }
        }

        protected override double GetThresholdStep()
        {
            // Averages the last ThresholdReversals reversal steps, e.g. reversals at 4, 2, 5, 3
            // with 2 averaged give 4; with no reversals it falls back to the current step.
            return track.MeanReversalStep(0, ThresholdReversals, CurrentStep);
        }

        protected override void AddTrialMetaData(JsonObject metaData)
        {
            metaData.Add("Reversals", track.Reversals);
        }
    }
}
