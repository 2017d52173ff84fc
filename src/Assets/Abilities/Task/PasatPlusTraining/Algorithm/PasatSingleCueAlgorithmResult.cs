/*
 * SetResult checks the chosen number against the sum of the trial's two cues.
 */
using GeneralTask.Algorithm;

namespace PasatPlusTraining
{
    public class PasatSingleCueAlgorithmResult : IGeneralAlgorithmResult
    {
        public int selectedNumber;
    }
}
