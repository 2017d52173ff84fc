using LightJson;

namespace RALNOFEN.Parameters.Algorithms.FixedPresentation
{
    /// <summary>
    /// Presents the controlled parameters at their base values (step 0) for a set number of trials.
    /// </summary>
    [PropertyChoiceTitle("Fixed Presentation", "FixedPresentation")]
    [PropertyChoiceInfo("Presents the parameters at their base values for a set number of trials.")]
    [IntFieldDisplay("TrialCount", "Trials", 20, 1, 10000, "trials")]
    public class FixedPresentationAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("TrialCount")]
        public int TrialCount { get; set; }

        public override bool IsDone()
        {
            return TrialsCompleted >= TrialCount;
        }

        protected override void OnInitialize()
        {
            MoveTo(0);
        }

        protected override void OnTrialResult(bool correct)
        {
            // Every trial stays at step 0; only the counts move.
        }

        protected override double GetThresholdStep()
        {
            return 0.0;
        }

        protected override void AddTrialMetaData(JsonObject metaData)
        {
            metaData.Add("TrialsLeft", System.Math.Max(0, TrialCount - TrialsCompleted));
        }
    }
}
