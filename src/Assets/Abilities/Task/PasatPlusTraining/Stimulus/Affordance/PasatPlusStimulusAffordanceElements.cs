/*
 * Scene references for the stimulus: equation number and operator slots, drop and slide elements,
 * the meteorite, and the sequence component the stimulus drives for animated steps.
 */
using GeneralTask;
using UnityEngine;
using TMPro;
using ZENTANOR;
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;

namespace PasatPlusTraining
{
	public class PasatPlusStimulusAffordanceElements : MonoBehaviour, IGeneralAffordanceElements
	{
		public NumberStimElement numberLeft;
		public NumberStimElement operatorPlus;
        public NumberStimElement numberRight;
		public NumberStimElement operatorEquals;
        public NumberStimElement numberAnswer;

		public NumberStimElement numberDrop;
        public NumberStimElement numberSlide;

        public Transform meteorite;

        public PasatPlusEquationSequence equationSequence;
	}
}
