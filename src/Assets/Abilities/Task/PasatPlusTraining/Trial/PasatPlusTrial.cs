/*
 * Trial that forwards feedback to its response when the response supports it, and completes at
 * once otherwise. Either way, the stored callback receives this trial.
 */
using System;
using GeneralTask.Response;
using GeneralTask.Trial;
using UnityEngine;

namespace PasatPlusTraining
{
    public class PasatPlusTrial : GeneralTrial, ITrialFeedback
    {
		private Action<ITrialFeedback> _trialFeedbackDone;

		public void PresentTrialFeedback(ITrialFeedbackProperties properties, Action<ITrialFeedback> done)
        {
            _trialFeedbackDone = done;
            var trialFeedback = Response as ITrialFeedback;
            if(trialFeedback != null)
            {
                trialFeedback.PresentTrialFeedback(properties, PresentTrialFeedbackDone);
            }
            else
            {
                PresentTrialFeedbackDone(null);
            }
        }
        
        /// <summary>
        /// The argument is ignored, so the outer caller always gets the trial rather than the
        /// response.
        /// </summary>
        private void PresentTrialFeedbackDone(ITrialFeedback trialFeedback)
        {
            _trialFeedbackDone?.Invoke(this);
        }
    }
}
