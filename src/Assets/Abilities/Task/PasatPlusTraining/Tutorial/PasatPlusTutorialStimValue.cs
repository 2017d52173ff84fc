/*
 * One tutorial step's number pair; the tutorial passes both to the view as that step's values.
 */
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusTutorialStimValue
	{
		public int previousNumber;
        public int currentNumber;

		public PasatPlusTutorialStimValue(int previousNumber, int currentNumber)
        {
            this.previousNumber = previousNumber;
            this.currentNumber = currentNumber;
        }
	}
}
