/*
 * Accumulator that ignores each trial output and reports null, leaving real accumulation to other
 * implementations of the interface.
 */
using UnityEngine;

namespace KBGeneralTask.Logger
{
    public class GeneralTaskAccumulator : IGeneralTaskAccumulator
    {
        public void AddTrialOutput(Trial.IGeneralTrialOutput trialOutput)
        {

        }

        public IGeneralTaskAccumulatorOutput Output()
        {
            return null;
        }
    }

    public class GeneralTaskAccumulatorOutput : IGeneralTaskAccumulatorOutput
    {

    }
}
