/*
 * Shows the screen between rounds in two flows. Show is for a round with no prior result: it hides
 * quit, shows "Round X of Y" with the level, and a done tap dismisses. Show1 follows a scored
 * round: it first shows the percent correct and whether the level goes up, stays or goes down. Its
 * first done tap swaps to the round text, hides both buttons, and after half a second brings done
 * back wired to dismiss. Dismissing invokes the round callback passed to Show or Show1.
 */
using System;
using System.Collections;
using KnowledgeBuilder;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;

namespace KnowledgeBuilder
{
	public class KBPreTrialFeedbackViewElements : MonoBehaviour
	{
		public Transform container;

		public Transform feedbackContainer;

		public Transform currentRoundContainer;

		public TMP_Text difficultyFeedbackText;

		public TMP_Text currentRoundText;

		public TMP_Text roundDifficultyText;

		public Button btnDone;

		public Button quitButton;

		/// <summary>
		/// Runs as a coroutine on this MonoBehaviour; if its GameObject is deactivated before the
		/// delay ends, Unity stops the coroutine and done is never called.
		/// </summary>
		public void TransitionToNextStim(float delayTime, Action done)
		{
			StartCoroutine(WaitForDuration(delayTime, done));
		}

		IEnumerator WaitForDuration(float duration, Action done)
		{
			yield return new WaitForSeconds(duration);

			done?.Invoke();
		}

	}

	public class KBPreTrialFeedbackView
	{
		public IKBPreTrialFeedbackViewDelegate viewDelegate;

		/// <summary>
		/// Overwritten by every Show and Present call; all other methods act on the latest
		/// elements.
		/// </summary>
		KBPreTrialFeedbackViewElements _elements;

		/// <summary>
		/// Set by Show and Show1; invoked by Dismiss and PresentViewDone.
		/// </summary>
		Action _roundDone;

		public void Present(KBPreTrialFeedbackViewElements properties)
		{
			_elements = properties;
			_elements.container.gameObject.SetActive(true);
			AddListeners();
		}

		public void Present1(KBPreTrialFeedbackViewElements properties)
		{
			_elements = properties;
			_elements.container.gameObject.SetActive(true);
			AddListeners1();
		}

		void AddListeners()
		{
			RemoveListeners ();
			_elements.btnDone.onClick.AddListener (TappedDone);
		}

		void AddListeners1()
		{
			RemoveListeners ();
			_elements.btnDone.onClick.AddListener (TappedDone1);
			_elements.quitButton.onClick.AddListener (TappedQuit);
		}

		/// <summary>
		/// Both buttons are cleared here, and every wiring path starts here, so handlers never
		/// stack.
		/// </summary>
		void RemoveListeners()
		{
			_elements.btnDone.onClick.RemoveAllListeners ();
			_elements.quitButton.onClick.RemoveAllListeners ();
		}

		public void Dismiss()
		{
			RemoveListeners ();
			_elements.gameObject.SetActive (false);
			// The callback runs after the listeners are gone and the panel is hidden.
			_roundDone?.Invoke ();
		}

		public void TappedDone()
		{
			Dismiss ();
		}

		public void TappedQuit()
		{
			// Get confirmation first
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo1,
				"Confirm Quit",
				"Are you sure you want to quit?",
				response =>
				{
					// Only Yes aborts the battery; No leaves the panel as it was, with its
					// handlers still attached.
					switch (response)
					{
						case ModalDialog.Response.No:
							break;

						case ModalDialog.Response.Yes:
							BatteryManager.AbortBattery ();
							break;

						default:
							Debug.LogError($"Unexpected ModalDialog.Response: {response}");
							break;
					}
				});
		}

		/// <summary>
		/// After this, the done button has no handler until ShowButton adds TappedDone, so the
		/// second tap dismisses instead of repeating this step.
		/// </summary>
		public void TappedDone1()
		{
			ShowRoundText();
			RemoveListeners ();
			_elements.quitButton.gameObject.SetActive(false);
			_elements.btnDone.gameObject.SetActive(false);
			_elements.btnDone.interactable = false;
			_elements.TransitionToNextStim(0.5f, ShowButton);
		}

		void ShowButton()
		{
			_elements.btnDone.onClick.AddListener(TappedDone);
			_elements.btnDone.gameObject.SetActive(true);
			_elements.btnDone.interactable = true;
		}

		public void ChangeDifficultyText(int currDiff, int newDiff, int percentCorrect)
		{
			_elements.currentRoundContainer.gameObject.SetActive(false);
			_elements.feedbackContainer.gameObject.SetActive(true);

			// The three comparisons are mutually exclusive. For example, currDiff 2, newDiff 3 and
			// 80 give "80% Correct" and the go-up message.
			if (newDiff > currDiff)
            {
				_elements.difficultyFeedbackText.text =
					string.Format("<color=yellow>{0}% Correct</color> \nYou will go up a difficulty level.",
					percentCorrect);
			}
			if (newDiff == currDiff)
            {
				_elements.difficultyFeedbackText.text =
					string.Format("<color=yellow>{0}% Correct</color> \nYou will remain on the same difficulty level.",
					percentCorrect);
			}
			if (newDiff < currDiff)
            {
				_elements.difficultyFeedbackText.text =
					string.Format("<color=yellow>{0}% Correct</color> \nYou will go down a difficulty level.",
					percentCorrect);
			}
		}

		/// <summary>
		/// Values are shown as given: trial 3, maxTrial 10 and difficulty 2 read "Round 3 of 10"
		/// and "level 2".
		/// </summary>
		public void ChangeRoundText(int trial, int maxTrial, int difficulty)
		{
			ShowRoundText();
			_elements.currentRoundText.text = string.Format("Round {0} of {1}", trial, maxTrial);
			_elements.roundDifficultyText.text = string.Format("Be prepared to answer level {0} questions!", difficulty);
		}

		public void Show(KBPreTrialFeedbackViewElements properties, int diff, int trial, int maxTrial, Action done)
		{
			_elements = properties;
			_elements.quitButton.gameObject.SetActive(false);
			_roundDone = done;
			ChangeRoundText(trial, maxTrial, diff);
			Present(properties);
		}

		public void Show1(KBPreTrialFeedbackViewElements properties, int currDiff, int newDiff, int percentCorrect, int trial, int maxTrial, Action done)
		{
			_elements = properties;

			// Quit is offered only when the player data is not locked.
			if (PlayerData.GlobalData.IsLocked)
            {
				_elements.quitButton.gameObject.SetActive(false);
            }
			else
            {
				_elements.quitButton.gameObject.SetActive(true);
			}


			_roundDone = done;
			// The round text uses newDiff, the level of the coming round. ChangeDifficultyText
			// runs after it and hides the round container again, so the feedback shows first.
			ChangeRoundText(trial, maxTrial, newDiff);
			ChangeDifficultyText(currDiff, newDiff, percentCorrect);
			Present1(properties);
		}

		void ShowRoundText()
		{
			_elements.feedbackContainer.gameObject.SetActive(false);
			_elements.currentRoundContainer.gameObject.SetActive(true);
		}

		/// <summary>
		/// This calls the round callback without hiding the panel or removing listeners.
		/// </summary>
		public void PresentViewDone()
		{
			_roundDone?.Invoke();
		}
	}
}
