/*
 * Drives a task as a chain of callbacks. Begin calls Next. Next stops through End once the
 * algorithm is done, otherwise it prepares Trial from the algorithm's current value, runs a
 * pretrial hook, and runs the trial. The trial's output goes through optional feedback, then to
 * the accumulator, the trial logger and the algorithm, and Next runs again. End finalizes the
 * loggers and reports to the taskDone callback. Algorithm and Trial must be set through the
 * chainable setters before Begin, while loggers and accumulator are optional.
 */
using System;
using UnityEngine;
using GeneralTask.Logger;
using GeneralTask.Trial;
using GeneralTask.Algorithm;
using GeneralTask.Response;
using GenericTask.Selector;

namespace GeneralTask.Task
{
    public class GeneralTaskController : IGeneralTaskController
    {
        public IGeneralTaskConfig Config { get; set; }
        public IGeneralTrialLogger TrialLogger { get; set; }
        public IGeneralSummaryLogger SummaryLogger { get; set; }
        public IGeneralTaskAccumulator TaskAccumulator { get; set; }
        public IGeneralAlgorithm Algorithm { get; set; }
        public IGeneralTrial Trial { get; set; }
        public IGeneralSelector StimulusAffordanceSelector { get; set; }

        /// <summary>
        /// Holds the trial output while feedback plays, because the feedback callback passes back
        /// only the feedback object.
        /// </summary>
        protected IGeneralTrialOutput _currentTrialOutput = null;

        private Action<IGeneralTaskController> _taskDone;

        public virtual IGeneralTaskController Configure(IGeneralTaskConfig config)
        {
            return this;
        }

        /// <summary>
        /// Algorithm has no null check in Next, so it must be set before Begin.
        /// </summary>
        public void Begin(Action<IGeneralTaskController> taskDone)
        {
            _taskDone = taskDone;
            Next();
        }

        public void End()
        {
            FinalizeLoggers();
            if (_taskDone != null) { _taskDone(this); }
        }

        /// <summary>
        /// The loop continues only through callbacks. A trial that completes synchronously
        /// re-enters Next before the previous call returns.
        /// </summary>
        private void Next()
        {
            if (Algorithm.IsDone())
            {
                End();
                return;
            }
            // The value is read before the trial's result is set. For example, with a
            // SimpleSequenceAlgorithm of length 2, the trials get the values 0 and 1, then End
            // runs.
            IGeneralTrial trial = UpdateTrialConfig(Algorithm.GetValue());
            DoPretrial(trial);
        }

        /// <summary>
        /// An override can do work before the trial, but it must eventually call PretrialDone, or
        /// the task never continues.
        /// </summary>
        protected virtual void DoPretrial(IGeneralTrial trial)
        {
            PretrialDone(trial);
        }

        protected void PretrialDone(IGeneralTrial trial)
        {
            RunTrial(trial);
        }

        private void RunTrial(IGeneralTrial trial)
        {
            trial.Run(HandleTrialOutput);
        }

        private void HandleTrialOutput(IGeneralTrialOutput trialOutput)
        {
            // The check is made on the Trial property, not on the trial that ran. If that object
            // also implements ITrialFeedback, feedback is shown before the output is recorded.
            ITrialFeedback trialFeedback = Trial as ITrialFeedback;
            if (trialFeedback != null)
            {
                _currentTrialOutput = trialOutput;
                ITrialFeedbackProperties trialFeedbackProperties = CreateTrialFeedbackProperties(trialOutput);
                PresentTrialFeedback(trialFeedback, trialFeedbackProperties);
                
            }
            else
            {
                TrialDone(trialOutput);
            }
        }

        /// <summary>
        /// The base returns null, so feedback receives null properties unless a subclass overrides
        /// this method.
        /// </summary>
        protected virtual ITrialFeedbackProperties CreateTrialFeedbackProperties(IGeneralTrialOutput trialOutput)
        {
            return null;
        }

        protected virtual void PresentTrialFeedback(ITrialFeedback trialFeedback, ITrialFeedbackProperties trialFeedbackProperties)
        {
            trialFeedback.PresentTrialFeedback(trialFeedbackProperties, TrialFeedbackDone);
        }

        private void TrialFeedbackDone(ITrialFeedback trialFeedback)
        {
            IGeneralTrialOutput trialOutput = _currentTrialOutput;
            // Cleared before TrialDone so the next trial's feedback cannot see an old output.
            _currentTrialOutput = null;
            TrialDone(trialOutput);
        }

        private void TrialDone(IGeneralTrialOutput trialOutput)
        {
            // The algorithm is updated after accumulating and logging, and before Next, so that
            // IsDone in Next reflects the trial just finished.
            AddTrialOutputToAccumulator(trialOutput);
            LogTrialOutput(trialOutput);
            UpdateAlgorithm(trialOutput);
            Next();
        }

        protected virtual IGeneralTrial UpdateTrialConfig(IGeneralAlgorithmValue algorithmValue)
        {
            // In the base, both hooks return null, so the trial is given a null affordance unless
            // a subclass overrides them.
            IGeneralSelectorKey selectorKey = StimulusAffordanceSelectorKeyFromAlgorithmValue(algorithmValue);
            IGeneralAffordance stimulusAffordance = SelectStimulusAffordance(selectorKey);
            SetTrialStimulusAffordance(Trial, stimulusAffordance);
            return Trial;
        }

        protected virtual IGeneralSelectorKey StimulusAffordanceSelectorKeyFromAlgorithmValue(IGeneralAlgorithmValue algorithmValue)
        {
            return null;
        }

        protected virtual IGeneralAffordance SelectStimulusAffordance(IGeneralSelectorKey selectorKey)
        {
            return null;
        }

        protected virtual void SetTrialStimulusAffordance(IGeneralTrial trial, IGeneralAffordance stimulusAffordance)
        {
            if (trial != null)
            {
                trial.SetStimulusAffordance(stimulusAffordance);
            }
        }

        private void UpdateAlgorithm(IGeneralTrialOutput trialOutput)
        {
            IGeneralAlgorithmResult result = AlgorithmResultFromTrialOutput(trialOutput);
            Algorithm.SetResult(result);   
        }

        protected virtual IGeneralAlgorithmResult AlgorithmResultFromTrialOutput(IGeneralTrialOutput trialOutput)
        {
            // A null result is enough for SimpleSequenceAlgorithm, which ignores it and only
            // advances its index.
            return null;
        }

        protected virtual void LogTrialOutput(IGeneralTrialOutput trialOutput)
        {
            if (TrialLogger != null)
            {
                GeneralTrialLoggerRecord record = new GeneralTrialLoggerRecord();
                record.trialOutput = trialOutput;
                TrialLogger.AddRecord(record);
            }
        }

        protected virtual void AddTrialOutputToAccumulator(IGeneralTrialOutput trialOutput)
        {
            if (TaskAccumulator != null)
            {
                TaskAccumulator.AddTrialOutput(trialOutput);
            }
        }

        protected virtual void FinalizeLoggers()
        {
            // The trial logger is finalized before the summary logger. The summary record holds
            // accumulator output only when an accumulator is set.
            if (TrialLogger != null)
            {
                TrialLogger.Finalize();
            }
            if (SummaryLogger != null)
            {
                GeneralSummaryLoggerRecord record = new GeneralSummaryLoggerRecord { };
                if (TaskAccumulator != null) { record.accumulatorOutput = TaskAccumulator.Output(); }
                SummaryLogger.Finalize(record);
            }
        }

        public IGeneralTaskController SetAlgorithm(IGeneralAlgorithm algorithm)
        {
            Algorithm = algorithm;
            return this;
        }

        public IGeneralTaskController SetTrial(IGeneralTrial trial)
        {
            Trial = trial;
            return this;
        }

        public IGeneralTaskController SetTrialLogger(IGeneralTrialLogger trialLogger)
        {
            TrialLogger = trialLogger;
            return this;
        }

        public IGeneralTaskController SetSummaryLogger(IGeneralSummaryLogger summaryLogger)
        {
            SummaryLogger = summaryLogger;
            return this;
        }

        public IGeneralTaskController SetTaskAccumulator(IGeneralTaskAccumulator taskAccumulator)
        {
            TaskAccumulator = taskAccumulator;
            return this;
        }

        public IGeneralTaskController SetStimulusAffordanceSelector(IGeneralSelector stimulusAffordanceSelector)
        {
            StimulusAffordanceSelector = stimulusAffordanceSelector;
            return this;
        }
    }
}
