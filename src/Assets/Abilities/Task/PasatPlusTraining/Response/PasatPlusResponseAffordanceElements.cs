/*
 * Scene references for the response buttons and their feedback colours, plus a coroutine helper
 * that calls back after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PasatPlusTraining
{
	public class PasatPlusResponseAffordanceElements : MonoBehaviour, GeneralTask.IGeneralAffordanceElements
	{
		public List<Button> buttons;
		public GameObject buttonsContainer;
		public Color colorIncorrect;
		public Color colorCorrect;

		public void DoAfterDelay(float duration, Action done)
		{
			// The coroutine runs on this MonoBehaviour, so deactivating or destroying this object
			// stops it.
			StartCoroutine(WaitForDuration(duration, done));
		}
		private IEnumerator WaitForDuration(float duration, Action done)
		{
			yield return new WaitForSeconds(duration);
			done?.Invoke();
		}
	}
}
