/*
 * Extends the general task config with the tutorial feedback shown before trials.
 */
using GeneralTask.Task;
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusTrainingConfig : GeneralTaskConfig
	{
		public TutorialFeedback tutorialFeedback;
	}
}
