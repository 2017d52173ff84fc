/*
 * Declares an empty timing class with no members.
 */
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusTrialTiming
	{
	}
}
