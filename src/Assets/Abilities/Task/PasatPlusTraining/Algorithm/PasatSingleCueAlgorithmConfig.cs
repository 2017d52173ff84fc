/*
 * Holds the scored block's length. SetResult ends the task once SequenceIndex + 1 reaches it, so a
 * MaxTrials of 20 gives 20 scored trials.
 */
using GeneralTask.Algorithm;

namespace PasatPlusTraining
{
    public class PasatSingleCueAlgorithmConfig : IGeneralAlgorithmConfig
    {
        /// <summary>Trials of the scored (non-practice) block.</summary>
        public int MaxTrials { get; private set; }

        public PasatSingleCueAlgorithmConfig(int maxTrials)
        {
            MaxTrials = maxTrials;
        }
    }
}
