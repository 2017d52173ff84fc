/*
 * Collects responses through the base class, which stops adding them once IsDone holds, and gives
 * their mean: with ResponseCount 3 and responses 4, 6 and 8, the run ends after the third and
 * gives 6.0.
 */
using System.Linq;

namespace RALNOFEN.Parameters.Algorithms.FixedCollection
{
    /// <summary>
    /// Collects a set number of responses; the output is their mean.
    /// </summary>
    [PropertyChoiceTitle("Fixed Collection", "FixedCollection")]
    [PropertyChoiceInfo("Collects a set number of responses and gives their mean.")]
    [IntFieldDisplay("ResponseCount", "Responses", 5, 1, 1000, "responses")]
    public class FixedCollectionAlgorithm : ResponseCollectionAlgorithm
    {
        [DisplayInputField("ResponseCount")]
        public int ResponseCount { get; set; }

        public override bool IsDone()
        {
            return Responses.Count >= ResponseCount;
        }

        public override double GetOutputStepValue()
        {
            // With no responses this returns 0.0 instead of letting Average throw on an empty
            // sequence.
            return Responses.Count > 0 ? Responses.Average() : 0.0;
        }
    }
}
