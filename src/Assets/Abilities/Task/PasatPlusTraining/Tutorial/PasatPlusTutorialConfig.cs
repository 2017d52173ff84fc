/*
 * Inputs for the tutorial: its view, the number pairs for each step and the feedback screen
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusTutorialConfig
	{
		public PasatPlusTutorialView view;
		public List<PasatPlusTutorialStimValue> stimValues;
		public TutorialFeedback tutorialFeedback;
	}
}
