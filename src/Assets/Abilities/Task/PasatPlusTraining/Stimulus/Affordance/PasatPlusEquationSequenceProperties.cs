/*
 * Plain data: a meteorite flag, two operands and their answer.
 */
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusEquationSequenceProperties
    {
        public bool isShowMeteorite;
        public int num1;
        public int num2;
        public int numAnswer;
    }
}
