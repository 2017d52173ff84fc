using System;
using GeneralTask.Algorithm;
using GeneralTask.Logger;
using GeneralTask.Trial;
using GenericTask.Selector;

namespace GeneralTask.Task
{
    /// <summary>
    /// Specifies parameters for the task.
    /// </summary>
    public interface IGeneralTaskConfig { }

    /// <summary>
    /// Each Set method returns the controller for chaining and has a matching get/set property, so
    /// a part can be assigned either way. Begin hands back only the controller itself, so results
    /// are read through TrialLogger, SummaryLogger or TaskAccumulator. The selector type comes from
    /// GenericTask.Selector, while the algorithm, logger and trial types come from GeneralTask
    /// namespaces.
    /// </summary>
    public interface IGeneralTaskController
    {
        /// <summary>
        /// The current trial loggger associated with this controller.
        /// </summary>
        IGeneralTrialLogger TrialLogger { get; set; }

        /// <summary>
        /// The current summary logger associated with this controller.
        /// </summary>
        IGeneralSummaryLogger SummaryLogger { get; set; }

        /// <summary>
        /// The current task accumulator associated with this controller.
        /// </summary>
        IGeneralTaskAccumulator TaskAccumulator { get; set; }

        /// <summary>
        /// The current algorithm associated with this controller.
        /// </summary>
        IGeneralAlgorithm Algorithm { get; set; }

        /// <summary>
        /// The current trial associated with this controller.
        /// </summary>
        IGeneralTrial Trial { get; set; }

        /// <summary>
        /// The stimulus and responder affordance selector for the task controller.
        /// </summary>
        IGeneralSelector StimulusAffordanceSelector{ get; set; }

        /// <summary>
        /// Configures the controller with an <see cref="IGeneralTaskConfig"/>.
        /// </summary>
        /// <param name="config">Configuration params of the task.</param>
        IGeneralTaskController Configure(IGeneralTaskConfig config);

        /// <summary>
        /// Sets the algorithm for the controller to proceed in presenting stimuli and responders.
        /// </summary>
        /// <param name="algorithm">The algorithm that determines the process.</param>
        /// <returns>self</returns>
        IGeneralTaskController SetAlgorithm(IGeneralAlgorithm algorithm);

        /// <summary>
        /// Sets the trial for the controller to proceed in presenting stimuli and responders.
        /// </summary>
        /// <param name="trial">The trial that determines the process.</param>
        /// <returns>self</returns>
        IGeneralTaskController SetTrial(IGeneralTrial trial);

        /// <summary>
        /// Sets the trial logger for the controller to log results.
        /// </summary>
        /// <param name="trialLogger">The trial logger for the task.</param>
        /// <returns>self</returns>
        IGeneralTaskController SetTrialLogger(IGeneralTrialLogger trialLogger);

        /// <summary>
        /// Sets the summary logger for the controller to log results.
        /// </summary>
        /// <param name="summaryLogger">The summary logger for the task.</param>
        /// <returns>self</returns>
        IGeneralTaskController SetSummaryLogger(IGeneralSummaryLogger summaryLogger);

        /// <summary>
        /// Sets the tesk accumulator for the controller to accumlate results.
        /// </summary>
        /// <param name="taskAccumulator">The task accumulator for the task.</param>
        /// <returns>self</returns>
        IGeneralTaskController SetTaskAccumulator(IGeneralTaskAccumulator taskAccumulator);

        /// <summary>
        /// Sets how the controller selects stimuli with affordances.
        /// </summary>
        /// <param name="stimulusAffordanceSelector">The selection mechanism for the task.</param>
        /// <returns>self</returns>
        IGeneralTaskController SetStimulusAffordanceSelector(IGeneralSelector stimulusAffordanceSelector);

        /// <summary>
        /// Starts the task based on the attribute parameters.
        /// </summary>
        /// <param name="taskDone">What to execute when the task is done.</param>
        void Begin(Action<IGeneralTaskController> taskDone);
    }
}
