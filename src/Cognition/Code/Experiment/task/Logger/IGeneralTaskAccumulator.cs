using KBGeneralTask.Trial;

namespace KBGeneralTask.Logger {

/// <summary>
/// Interface for task specific output accumulators
/// </summary>
public interface IGeneralTaskAccumulator {
    /// <summary>
    /// Accumulates trial output
    /// </summary>
    void AddTrialOutput(IGeneralTrialOutput trialOutput);

    /// <summary>
    /// Accumulated task output
    /// </summary>
    IGeneralTaskAccumulatorOutput Output();
}
}
