/*
 * Declares an empty MonoBehaviour for instructions view elements.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZENTANOR;

namespace PasatPlusTraining
{
	public class PasatTutorialInstructionsViewElements : MonoBehaviour
	{
	}
}
