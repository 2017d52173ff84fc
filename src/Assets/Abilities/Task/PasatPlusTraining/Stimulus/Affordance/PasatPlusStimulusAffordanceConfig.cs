/*
 * Per-trial stimulus settings: optional replacement elements, the sequence index, both operands
 * and their answer.
 */
using GeneralTask;
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusStimulusAffordanceConfig : IGeneralAffordanceConfig
	{
		public PasatPlusStimulusAffordanceElements elements;
		public int sequenceIndex;
		public int firstValue;
		public int secondValue;
		public int answer;
	}
}
