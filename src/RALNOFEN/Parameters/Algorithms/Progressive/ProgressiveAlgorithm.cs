using System.Linq;
using LightJson;

namespace RALNOFEN.Parameters.Algorithms.Progressive
{
    /// <summary>
    /// A progressive track: the step rises (harder) by a set amount after every set number of trials,
    /// whatever the answers, to the end of the track (or until the parameters can go no further).
    /// The threshold is the Spearman-Kärber estimate from the chance-corrected accuracy at each step.
    /// </summary>
    [PropertyChoiceTitle("Progressive", "Progressive")]
    [PropertyChoiceInfo("Steps up after a set number of trials whatever the answers, through the whole track.")]
    [IntFieldDisplay("StepCount", "Steps In Track", 20, 1, 1000, "steps")]
    [IntFieldDisplay("TrialsPerStep", "Trials Per Step", 1, 1, 1000, "trials")]
    [IntFieldDisplay("StepSize", "Step Size", 1, 1, 1000, "steps")]
    public class ProgressiveAlgorithm : BinaryOutcomeAlgorithm
    {
        private int[] correctAtStep = new int[0];
        private int[] trialsAtStep = new int[0];
        private bool trackBlocked;

        [DisplayInputField("StepCount")]
        public int StepCount { get; set; }

        [DisplayInputField("TrialsPerStep")]
        public int TrialsPerStep { get; set; }

        [DisplayInputField("StepSize")]
        public int StepSize { get; set; }

        private int TrackIndex => TrialsCompleted / System.Math.Max(1, TrialsPerStep);

        public override bool IsDone()
        {
            return trackBlocked || TrackIndex >= StepCount;
        }

        protected override void OnInitialize()
        {
            correctAtStep = new int[StepCount];
            trialsAtStep = new int[StepCount];
            trackBlocked = false;
            MoveTo(0);
        }

        protected override void OnTrialResult(bool correct)
        {
            int presentedIndex = (TrialsCompleted - 1) / System.Math.Max(1, TrialsPerStep);
            trialsAtStep[presentedIndex]++;
            if (correct)
            {
                correctAtStep[presentedIndex]++;
            }

            if (TrackIndex < StepCount && TrackIndex != presentedIndex)
            {
                int target = TrackIndex * StepSize;
                trackBlocked = MoveTo(target) != target;
            }
        }

        protected override double GetThresholdStep()
        {
            // Steps never reached count as all wrong.
            return SpearmanKarberStep(
                Enumerable.Range(0, StepCount).Select(i => trialsAtStep[i] > 0 ? (double)correctAtStep[i] / trialsAtStep[i] : GuessRate),
                GuessRate,
                StepSize);
        }

        protected override void AddTrialMetaData(JsonObject metaData)
        {
            metaData.Add("TrackStep", TrackIndex);
        }
    }
}
