using System.Linq;

namespace RALNOFEN.Parameters.Algorithms
{
    /// <summary>
    /// Collects responses until the last few agree: done once the last MinimumResponses responses lie within
    /// the tolerance of each other (their mean is the output), or at MaximumResponses (the mean of all is the output).
    /// </summary>
    [PropertyChoiceTitle("Expanding Collection", "ExpandingCollection")]
    [PropertyChoiceInfo("Collects responses until the last few agree within a tolerance, up to a maximum.")]
    [IntFieldDisplay("MinimumResponses", "Responses That Must Agree", 3, 1, 1000, "responses")]
    [IntFieldDisplay("MaximumResponses", "Maximum Responses", 9, 1, 1000, "responses")]
    [IntFieldDisplay("Tolerance", "Largest Spread Of Agreeing Responses", 2, 0, 100000, "steps")]
    public class ExpandingCollectionAlgorithm : ResponseCollectionAlgorithm
    {
        [DisplayInputField("MinimumResponses")]
        public int MinimumResponses { get; set; }

        [DisplayInputField("MaximumResponses")]
        public int MaximumResponses { get; set; }

        [DisplayInputField("Tolerance")]
        public int Tolerance { get; set; }

        private bool Agreed
        {
            get
            {
                if (Responses.Count < MinimumResponses)
                {
                    return false;
                }

                int[] window = Responses.Skip(Responses.Count - MinimumResponses).ToArray();
                return window.Max() - window.Min() <= Tolerance;
            }
        }

        public override bool IsDone()
        {
            return Agreed || Responses.Count >= MaximumResponses;
        }

        public override double GetOutputStepValue()
        {
            if (Responses.Count == 0)
            {
                return 0.0;
            }

            if (Agreed)
            {
                return Responses.Skip(Responses.Count - MinimumResponses).Average();
            }

            return Responses.Average();
        }
    }
}
