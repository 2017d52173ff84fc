/*
 * Discards each trial output and returns null from Output, so summary records carry no accumulator
 * data.
 */
using GeneralTask.Trial;

namespace GeneralTask.Logger
{
    public class GeneralTaskAccumulator : IGeneralTaskAccumulator
    {
        public void AddTrialOutput(IGeneralTrialOutput trialOutput)
        {
        }

        public IGeneralTaskAccumulatorOutput Output()
        {
            return null;
        }
    }
}
