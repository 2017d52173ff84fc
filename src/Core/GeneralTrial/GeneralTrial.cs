/*
 * Runs one trial as a chain of callbacks. Run stores the completion callback and presents the
 * stimulus, the stimulus-done callback starts the response, and the response output is wrapped
 * into a trial output and passed to the stored callback. Stimulus and Response must be set before
 * Run, since neither call is null-guarded. Each Run replaces the stored callback, so the same
 * object can be run again.
 */
using System;
using UnityEngine;

namespace KBGeneralTask.Trial
{

    public class GeneralTrial : IGeneralTrial
    {
        protected Action<IGeneralTrialOutput> _trialDone;
        protected IGeneralTrialOutput _trialOutput;
        public Presenter.IGeneralStimulus Stimulus { get; set; }
        public Response.IGeneralResponse Response { get; set; }

        public virtual IGeneralTrial Configure(ITrialConfig config)
        {
            return this;
        }

        public void Run(Action<IGeneralTrialOutput> trialDone)
        {
            _trialDone = trialDone;
            Debug.Log(String.Format("[GeneralTrial] Run: Stimulus: {0}\n",Stimulus));
            Stimulus.Present(PresentStimulusDone);
        }

        /// <summary>
        /// An override must call the base method: BeginResponse is private, so without the base
        /// call the response never starts and the trial never finishes.
        /// </summary>
        protected virtual void PresentStimulusDone(Presenter.IGeneralStimulus stimulus)
        {
            Debug.Log("[GeneralTrial] PresentStimulusDone\n");
            BeginResponse();
        }
        private void BeginResponse()
        {
            Response.Begin(HandleResponse);
        }
        private void HandleResponse(Response.IResponseOutput responseOutput)
        {
            _trialOutput = ConstructTrialOutput(responseOutput);
            RunFinished(_trialOutput);
        }

        protected virtual IGeneralTrialOutput 
            ConstructTrialOutput(Response.IResponseOutput responseOutput)
        {
            return new GeneralTrialOutput(){
                responseOutput = responseOutput
            };
        }

        private void RunFinished(IGeneralTrialOutput trialOutput)
        {
            _trialDone?.Invoke(trialOutput);
        }

        /// <summary>
        /// Does nothing when no stimulus or presenter is set.
        /// </summary>
        public IGeneralTrial SetStimulusAffordance(IGeneralAffordance stimulusAffordance)
        {
            Stimulus?.Presenter?.SetAffordance(stimulusAffordance);
            return this;
        }

        public IGeneralTrial SetStimulus(Presenter.IGeneralStimulus stimulus)
        {
            Stimulus = stimulus;
            return this;
        }

        public IGeneralTrial SetResponse(Response.IGeneralResponse response)
        {
            Response = response;
            return this;
        }
    }

}
