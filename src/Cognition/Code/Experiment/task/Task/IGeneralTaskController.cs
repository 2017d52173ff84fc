using KBGeneralTask.Algorithm;
using KBGeneralTask.Logger;
using KBGeneralTask.Trial;
using System;
using GenericTask.Selector;

namespace KBGeneralTask.Task {

/// <summary>
/// Interface to the controller that runs a general knowledge builder task.
/// </summary>
public interface IGeneralTaskController {

    /// <summary>
    /// Currently active algorithm
    /// </summary>
    IGeneralAlgorithm Algorithm {
        // Settable directly or through SetAlgorithm. Every Set method returns the controller, so
        // the whole configuration chains after Configure.
        get;set;
    }

    /// <summary>
    /// Currently active trial
    /// </summary>
    IGeneralTrial Trial {
        // The trial the algorithm runs, as set by SetTrial.
        get;set;
    }

    /// <summary>
    /// Currently active selector
    /// </summary>
    IGeneralSelector StimulusAffordanceSelector {
        // Picks a stimulus affordance per trial. Its type comes from GenericTask.Selector, not
        // from the KBGeneralTask namespaces.
        get;set;
    }

    /// <summary>
    /// Currently active trial logger
    /// </summary>
    IGeneralTrialLogger TrialLogger {
        // Shared by the trials of this task. Its records are transferred to the summary logger.
        get;set;
    }

    /// <summary>
    /// Currently active summary logger
    /// </summary>
    IGeneralSummaryLogger SummaryLogger {
        // Spans all log iterations of the task, unlike the per-trial logger above.
        get;set;
    }

    /// <summary>
    ///  Currently active task accumulator
    /// </summary>
    IGeneralTaskAccumulator TaskAccumulator {
        // Collects trial outputs through AddTrialOutput and yields the task output through Output.
        // Begin's callback receives this controller.
        get;set;
    }

    /// <summary>
    /// Configures the controller. Returns self
    /// </summary>
    IGeneralTaskController Configure(IGeneralTaskConfig config);

    /// <summary>
    /// Set the algorithm
    /// </summary>
    IGeneralTaskController SetAlgorithm(IGeneralAlgorithm algorithm);

    /// <summary>
    /// Set the trial to be run by the algorithm
    /// </summary>
    IGeneralTaskController SetTrial(IGeneralTrial trial);

    /// <summary>
    /// Set the trial logger to be used by the trials of this task
    /// </summary>
    IGeneralTaskController SetTrialLogger(IGeneralTrialLogger trialLogger);

    /// <summary>
    /// Set the summary logger to be used by all log iterations of this task
    /// </summary>
    IGeneralTaskController SetSummaryLogger(IGeneralSummaryLogger summaryLogger);

    /// <summary>
    /// Set the task accumulator to compute task specific output
    /// </summary>
    IGeneralTaskController SetTaskAccumulator(IGeneralTaskAccumulator taskAccumulator);

    /// <summary>
    /// Sets a task specific selector that selects a stimulus affordance for a trial.
    /// </summary>
    IGeneralTaskController SetStimulusAffordanceSelector(IGeneralSelector stimulusAffordanceSelector);

    /// <summary>
    /// Start the algorithm. Calls back when task is done
    /// </summary>
    void Begin(Action<IGeneralTaskController> taskDone);
}
}
