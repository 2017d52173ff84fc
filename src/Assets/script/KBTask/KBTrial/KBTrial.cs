/*
 * Adds feedback presentation to the general trial. It passes the properties and the completion
 * callback to a KBTrialFeedback, which is created on first use and reused for later trials.
 */
using System;
using UnityEngine;

namespace KnowledgeBuilder.Trial
{
    using KBGeneralTask.Trial;

    public class KBTrial : GeneralTrial, ITrialFeedback
    {
        
        private Action<ITrialFeedback> _trialFeedbackDone;
        private KBTrialFeedback _trialFeedback;

        public void PresentTrialFeedback(ITrialFeedbackProperties properties, Action<ITrialFeedback> done)
        {
            _trialFeedbackDone = done;
            if(_trialFeedback == null)
            {
                _trialFeedback = new KBTrialFeedback();
            }
            _trialFeedback.PresentTrialFeedback(properties, done);
        }

    }

}
