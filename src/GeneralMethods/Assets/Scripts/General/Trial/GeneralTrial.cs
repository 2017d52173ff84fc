/*
 * One trial presents its stimulus, then starts the response once presentation is done. The
 * response output is wrapped in a GeneralTrialOutput and passed to the callback given to Run.
 * Stimulus and Response must both be set before Run, because neither is checked for null.
 */
using System;
using UnityEngine;
using GeneralTask.Response;
using GeneralTask.Presenter;

namespace GeneralTask.Trial
{
    public class GeneralTrial : IGeneralTrial
    {
        protected Action<IGeneralTrialOutput> _trialDone = null;
        protected IGeneralTrialOutput _trialOutput = null;
        public IGeneralStimulus Stimulus { get; set; }
        public IGeneralResponse Response { get; set; }

        public virtual IGeneralTrial Configure(ITrialConfig config)
        {
            return this;
        }

        public void Run(Action<IGeneralTrialOutput> trialDone)
        {
            _trialDone = trialDone;
            // The completion callback is stored first because presentation may finish and call
            // back before Present returns.
            Stimulus.Present(PresentStimulusDone);
        }

        protected virtual void PresentStimulusDone(IGeneralStimulus stimulus)
        {
            BeginResponse();
        }

        private void BeginResponse()
        {
            Response.Begin(HandleResponse);
        }

        private void HandleResponse(IResponseOutput responseOutput)
        {
            // Kept in _trialOutput as well as passed on, so subclasses can still read the last
            // output.
            _trialOutput = ConstructTrialOutput(responseOutput);
            RunFinished(_trialOutput);
        }

        protected virtual IGeneralTrialOutput ConstructTrialOutput(IResponseOutput responseOutput)
        {
            GeneralTrialOutput output = new GeneralTrialOutput();
            output.responseOutput = responseOutput;
            return output;
        }

        private void RunFinished(IGeneralTrialOutput trialOutput)
        {
            if (_trialDone != null) { _trialDone(trialOutput); }
        }

        /// <summary>
        /// The affordance is applied only when both the stimulus and its presenter exist. Otherwise
        /// the call changes nothing and still returns the trial.
        /// </summary>
        public IGeneralTrial SetStimulusAffordance(IGeneralAffordance stimulusAffordance)
        {
            if (Stimulus != null &&
                Stimulus.Presenter != null)
            {
                Stimulus.Presenter.SetAffordance(stimulusAffordance);
            }
            return this;
        }

        public IGeneralTrial SetStimulus(IGeneralStimulus stimulus)
        {
            Stimulus = stimulus;
            return this;
        }

        public IGeneralTrial SetResponse(IGeneralResponse response)
        {
            Response = response;
            return this;
        }
    }

    public class GeneralTrialOutput : IGeneralTrialOutput
    {
        public IResponseOutput responseOutput;
    }
}
