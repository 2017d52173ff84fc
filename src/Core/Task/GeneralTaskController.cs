/*
 * Runs a task as a loop of trials driven by callbacks. Begin calls Next, which ends the task when
 * the algorithm is done; otherwise the subclass configures the trial from the algorithm value, a
 * pre-trial step runs, and the trial runs. Each trial output passes through optional feedback,
 * then to the accumulator, the trial logger and the algorithm, in that order, before Next runs
 * again. End finalizes the loggers and calls the task-done callback. Algorithm and the trial
 * returned by UpdateTrialConfig must be set, since neither is null-checked.
 */
using System;
using GenericTask.Selector;
using KBGeneralTask.Logger;
using UnityEngine;

namespace KBGeneralTask.Task
{

    using KBGeneralTask.Algorithm;
    using KBGeneralTask.Trial;
    using KBGeneralTask.Presenter;


    public class GeneralTaskController : IGeneralTaskController
    {
        public IGeneralTaskConfig Config { get; set; }

        public IGeneralTrialLogger TrialLogger { get; set; }
        public IGeneralSummaryLogger SummaryLogger { get; set; }
        public IGeneralTaskAccumulator TaskAccumulator { get; set; }
        public IGeneralAlgorithm Algorithm { get; set; }
        public IGeneralTrial Trial { get; set; }
        public IGeneralSelector StimulusAffordanceSelector { get; set; }

        private Action<IGeneralTaskController> _taskDone;
        /// <summary>
        /// Holds the output while feedback is on screen, because the feedback callback receives
        /// only the feedback object. It is cleared once the output is passed on.
        /// </summary>
        protected IGeneralTrialOutput _currentTrialOutput;


        public virtual IGeneralTaskController Configure(IGeneralTaskConfig config)
        {
            return this;
        }

        /// <summary>
        /// If every step completes synchronously, Next recurses through the trial callbacks instead
        /// of looping.
        /// </summary>
        public void Begin(Action<IGeneralTaskController> taskDone)
        {
            Debug.Log("[GeneralTaskController] Begin\n");
            _taskDone = taskDone;
            Next();            
        }
        public void End()
        {
            Debug.Log("the task is done");
            FinalizeLoggers();
            _taskDone?.Invoke(this);
        }
        private void Next()
        {
           Debug.Log("[GeneralTaskController] Next\n");

            // Checked before each trial, so an algorithm that is already done at Begin ends the
            // task without running any trial.
            if(Algorithm.IsDone())
            {
                End();
                return;
            }
           
            // This value describes the upcoming trial; the algorithm advances only after the trial
            // ends.
            IGeneralTrial nextTrial = UpdateTrialConfig(Algorithm.GetValue());
            DoPreTrial(nextTrial);
            
        }

        /// <summary>
        /// A subclass that delays the trial must later call DoPreTrialDone with that trial, or the
        /// task stops here.
        /// </summary>
        protected virtual void DoPreTrial(IGeneralTrial trial)
        {
            DoPreTrialDone(trial);
        }

        protected void DoPreTrialDone(IGeneralTrial trial)
        {
            RunTrial(trial);
        }

        private void RunTrial(IGeneralTrial trial)
        {
            Debug.Log(String.Format("[GeneralTaskController] RunTrial: trial: {0}\n",trial));
            trial.Run(HandleTrialOutput);
        }

        private void HandleTrialOutput(Trial.IGeneralTrialOutput trialOutput)
        {
            Debug.Log("[GeneralTaskController] TrialDone\n");

            // Feedback depends on the Trial property, not on the trial just run. The two are the
            // same object when UpdateTrialConfig returns Trial, as both the base and KBTask do.
            ITrialFeedback trialFeedback = (Trial  as ITrialFeedback);
            if(trialFeedback != null)
            {
                _currentTrialOutput = trialOutput;
                // Feedback properties are built before logging and the algorithm update, so they
                // see the algorithm state of the trial just run.
                PresentTrialFeedback(trialFeedback, CreateTrialFeedbackProperties(trialOutput));
            }
            else
            {
                TrialDone(trialOutput);
            }
        }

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
            IGeneralTrialOutput trialOutput = this._currentTrialOutput;
            _currentTrialOutput = null;
            TrialDone(trialOutput);
        }

        /// <summary>
        /// Order matters here. Accumulation and logging see the algorithm state of the finished
        /// trial, and the algorithm advances just before Next reads its next value.
        /// </summary>
        private void TrialDone(IGeneralTrialOutput trialOutput)
        {
            AddTrialOutputToAccumulator(trialOutput);
            LogTrialOutput(trialOutput);
            UpdateAlgorithm(trialOutput);
            Next();
        }

        /// <summary>
        /// The base path builds a selector key, chooses an affordance and installs it on Trial.
        /// Because the base key and selection both return null, this replaces the stimulus
        /// presenter's set affordance with null.
        /// </summary>
        protected virtual IGeneralTrial UpdateTrialConfig(IGeneralAlgorithmValue algorithmValue)
        {
            Debug.Log("[GeneralTaskController] UpdateTrialConfig\n");

            IGeneralSelectorKey stimulusAffordanceSelectorKey = 
                StimulusAffordanceSelectorKeyFromAlgorithmValue(algorithmValue);

            IGeneralAffordance stimulusAffordance = SelectStimulusAffordance(stimulusAffordanceSelectorKey);

            SetTrialStimulusAffordance(Trial, stimulusAffordance);

            return Trial;
        }

        protected virtual IGeneralSelectorKey 
            StimulusAffordanceSelectorKeyFromAlgorithmValue(IGeneralAlgorithmValue algorithmValue)
        {
            return null;
        }

        protected virtual IGeneralAffordance SelectStimulusAffordance(IGeneralSelectorKey selectorKey)
        {
            return null;
        }

        protected virtual void 
            SetTrialStimulusAffordance(IGeneralTrial trial, IGeneralAffordance stimulusAffordance)
        {
            if(trial != null)
            {
                trial.SetStimulusAffordance(stimulusAffordance);
            }
        }

        /// <summary>
        /// The base AlgorithmResultFromTrialOutput returns null; SimpleSequenceAlgorithm ignores
        /// the result and only counts.
        /// </summary>
        private void UpdateAlgorithm(IGeneralTrialOutput trialOutput)
        {
            Debug.Log("[GeneralTaskController] UpdateAlgorithm\n");
            IGeneralAlgorithmResult algorithmResult = AlgorithmResultFromTrialOutput(trialOutput);
            Algorithm.SetResult(algorithmResult);
        }

        protected virtual IGeneralAlgorithmResult AlgorithmResultFromTrialOutput(IGeneralTrialOutput trialOutput)
        {
            return null;
        }

        protected virtual void LogTrialOutput(IGeneralTrialOutput trialOutput)
        {
            TrialLogger?.AddRecord(new GeneralTrialLoggerRecord(){
                trialOutput = trialOutput
            });
        }


        protected virtual void AddTrialOutputToAccumulator(IGeneralTrialOutput trialOutput)
        {
            TaskAccumulator?.AddTrialOutput(trialOutput);
        }

        /// <summary>
        /// The trial logger is finalized before the summary logger. The summary record takes the
        /// accumulator's output at that moment, and carries null when no accumulator is set.
        /// </summary>
        protected virtual void FinalizeLoggers()
        {
            TrialLogger?.Finalize();
            SummaryLogger?.Finalize(new GeneralSummaryLoggerRecord(){
                accumulatorOutput = TaskAccumulator?.Output()
            });
        }

        /// <summary>
        /// Each setter returns this, so a controller can be assembled in one chained expression.
        /// </summary>
        public IGeneralTaskController SetAlgorithm(IGeneralAlgorithm algorithm)
        {
            this.Algorithm = algorithm;
            return this;
        }

        public IGeneralTaskController SetTrial(IGeneralTrial trial)
        {
            this.Trial = trial;
            return this;
        }

        public IGeneralTaskController SetTrialLogger(IGeneralTrialLogger trialLogger)
        {
            this.TrialLogger = trialLogger;
            return this;
        }

        public IGeneralTaskController SetSummaryLogger(IGeneralSummaryLogger summaryLogger)
        {
            this.SummaryLogger = summaryLogger;
            return this;
        }

        public IGeneralTaskController 
            SetTaskAccumulator(IGeneralTaskAccumulator taskAccumulator)
        {
            this.TaskAccumulator = taskAccumulator;
            return this;
        }

        public IGeneralTaskController SetStimulusAffordanceSelector(IGeneralSelector stimulusAffordanceSelector)
        {
            this.StimulusAffordanceSelector = stimulusAffordanceSelector;
            return this;
        }
    }

}
