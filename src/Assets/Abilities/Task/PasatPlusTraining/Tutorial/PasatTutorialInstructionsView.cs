/*
 * Declares an empty instructions view class with no members.
 */
using ZENTANOR;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using DG.Tweening;

namespace PasatPlusTraining
{
	public class PasatTutorialInstructionsView
	{
	}
}
