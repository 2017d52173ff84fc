using LightJson;

namespace RALNOFEN.Parameters.Algorithms
{
    /// <summary>
    /// An algorithm fed with one correct/incorrect outcome a trial.
    /// </summary>
    [PropertyGroupTitle("Algorithm", "Algorithm")]
    [PropertyGroupInfo("The algorithm that sets the controlled parameters from the answers and ends the task.")]
    public interface IBinaryOutcomeAlgorithm : IAlgorithm
    {
        /// <summary>Starts a run. guessRate is the chance of a correct answer by guessing (0.5 for two choices).</summary>
        void Initialize(double guessRate);

        void SubmitTrialResult(bool correct);

        /// <summary>The algorithm's state for the coming trial, for the trial log.</summary>
        JsonObject GetTrialMetaData();
    }
}
