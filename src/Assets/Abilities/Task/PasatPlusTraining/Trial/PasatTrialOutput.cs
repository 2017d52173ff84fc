/*
 * Adds an int field, selectedNumer, to the general trial output.
 */
using GeneralTask.Trial;
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatTrialOutput : GeneralTrialOutput
	{
		public int selectedNumer;
	}
}
