namespace RALNOFEN.Parameters.Algorithms
{
    /// <summary>
    /// An algorithm that collects one numeric response (a step or a choice) a trial and gives back
    /// the value they settle on.
    /// </summary>
    [PropertyGroupTitle("Algorithm", "Algorithm")]
    [PropertyGroupInfo("The algorithm that collects the responses and ends the task.")]
    public interface IResponseCollectionAlgorithm : IAlgorithm
    {
        void Initialize();

        void SubmitTrialResult(int response);

        /// <summary>The value the responses collected settle on.</summary>
        double GetOutputStepValue();
    }
}
