using GeneralTask.Assets;
using ZENTANOR;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Utils.Language;
using Utils.Unity;
using DG.Tweening;

namespace PasatPlusTraining
{
	public class PasatTutorialInstructionsView
	{
	}
}
