/*
 * Carries the chosen and correct numbers that the response feedback compares.
 */
using GeneralTask.Trial;
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusTrialFeedbackProperties : ITrialFeedbackProperties
	{
		public int selectedNumber;
		public int correctNumber;
	}
}
