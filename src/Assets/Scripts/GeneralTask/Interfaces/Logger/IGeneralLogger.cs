using GeneralTask.Trial;

namespace GeneralTask.Logger
{
    /// <summary>
    /// Interface to accumulate task-level results into an output object
    /// over the lifetime of the task.
    /// </summary>
    public interface IGeneralTaskAccumulator
    {
        /// <summary>
        /// Takes each trial output in turn; Output returns the accumulated result.
        /// </summary>
        void AddTrialOutput(IGeneralTrialOutput trialOutput);
        IGeneralTaskAccumulatorOutput Output();
    }
}
