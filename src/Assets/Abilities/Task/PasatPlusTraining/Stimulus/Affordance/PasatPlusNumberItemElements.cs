/*
 * Scene references for a number item: its text label and platform image.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace PasatPlusTraining
{
	public class PasatPlusNumberItemElements : MonoBehaviour
	{
		public TMP_Text label;
        public Image platform;
	}
}
