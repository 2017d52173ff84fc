namespace KBGeneralTask.Algorithm
{
    /// <summary>
    /// An interface for defining the IGeneralTaskController's algorithm
    /// configuration.
    /// </summary>
    public interface IGeneralAlgorithmConfig { }

    /// <summary>
    /// An interface for defining the IGeneralTaskController's algorithm
    /// trial result.
    /// </summary>
    public interface IGeneralAlgorithmResult { }

    /// <summary>
    /// An interface for defining the IGeneralTaskController's algorithm
    /// current value
    /// </summary>
    public interface IGeneralAlgorithmValue { }

    /// <summary>
    /// Same members as the GeneralTask version, but a separate type: implementing one does not
    /// satisfy the other.
    /// </summary>
    public interface IGeneralAlgorithm
    {
        /// <summary>
        /// Configures the algorithm with a <see cref="IGeneralAlgorithmConfig"/>.
        /// </summary>
        /// <param name="config">Configuration of the algorithm.</param>
        /// <returns>self</returns>
        IGeneralAlgorithm Initialize(IGeneralAlgorithmConfig config);

        /// <summary>
        /// Analyzes whether the algorithm has completed.
        /// </summary>
        /// <returns>Whether the algorithm has completed.</returns>
        bool IsDone();

        /// <summary>
        /// Passes the results of a trialController to the algorithm to
        /// generate the next granular value.
        /// </summary>
        /// <param name="result">Result of a <see cref="KBGeneralTask.Task.IGeneralTaskController"/>.</param>
        void SetResult(IGeneralAlgorithmResult result);

        /// <summary>
        /// Obtains the current value of the algorithm.
        /// </summary>
        /// <returns>Value of the algorithm.</returns>
        IGeneralAlgorithmValue GetValue();

        /// <summary>
        /// Obtains the current value of the algorithm as a
        /// <see cref="KBGeneralTask.Logger.IGeneralTrialLoggerRecord"/>.
        /// </summary>
        /// <returns>Value of the algorithm.</returns>
        IGeneralAlgorithmValue GetPropertiesAsValue();
    }
}
