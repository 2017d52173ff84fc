/*
 * Response that shows per-trial feedback on the number buttons and builds the response output. A
 * wrong answer gets its chosen button coloured incorrect. In every case the correct button is
 * coloured, and after half a second all buttons reset to white before completion is reported. The
 * output carries the affordance's selected number.
 */
using System;
using GeneralTask.Trial;
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusResponse : GeneralTask.Response.GeneralResponse, ITrialFeedback
	{
		private Action<ITrialFeedback> _feedbackDone;

		public void PresentTrialFeedback(ITrialFeedbackProperties properties, Action<ITrialFeedback> done)
        {
	        _feedbackDone = done;
	        var feedbackProperties = properties as PasatPlusTrialFeedbackProperties;
	        var affordance = Responder.Affordance as PasatPlusResponseAffordance;
	        var isCorrect = feedbackProperties.selectedNumber == feedbackProperties.correctNumber;
	        // A correct pick is coloured by ShowCorrect alone, since both numbers name the same
	        // button.
	        if(!isCorrect)
	        {
		        affordance.ShowSelected(feedbackProperties.selectedNumber, isCorrect);
	        }
	        affordance.ShowCorrect(feedbackProperties.correctNumber, 0.5f, PresentTrialFeedbackDone);
        }

        private void ClearFeedback()
        {
	        var affordance = Responder.Affordance as PasatPlusResponseAffordance;
	        affordance.ClearFeedback();

        }

		private void PresentTrialFeedbackDone()
        {
	        ClearFeedback();
	        _feedbackDone?.Invoke(this);
        }

		protected override GeneralTask.Response.IResponseOutput ConstructResponseOutput(GeneralTask.Response.IResponderOutput responderOutput)
        {
			var affordance = Responder.Affordance as PasatPlusResponseAffordance;
            return new PasatPlusResponseOutput
            {
                responderOutput = responderOutput,
                selectedNumber = affordance.SelectedValue(),
            };
        }
	}
}
