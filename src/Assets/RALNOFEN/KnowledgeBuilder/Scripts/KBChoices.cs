/*
 * Shows a question's answer options on buttons that already exist in the scene, and reports which
 * button was tapped. Present activates the container and copies each configured choice's label and
 * text into the item element at the same position. It then wires every button's click to
 * TappedNumButton with that button's index. A tap removes all listeners, disables the buttons,
 * stores the index and hides the container before raising AffordanceEventHandler, so each
 * presentation accepts one answer. SelectedValue returns that stored index; for example, the third
 * button gives 2.
 */
using System;
using RALNOFEN.Localization;
using RALNOFEN.Audio;
using UnityEngine;
using UnityEngine.UI;
using KnowledgeBuilder;
using TMPro;
using System.Collections.Generic;

namespace KnowledgeBuilder
{
	public class KBChoiceItemElements : MonoBehaviour
	{
		public TMP_Text choiceNumber;
		public TMP_Text choiceText;
		public Button button;

	}

	public class KBChoicesElements : MonoBehaviour, KBGeneralTask.IGeneralAffordanceElements
	{
		public Transform container;

		public List<KBChoiceItemElements> itemElements;

	}

	public class KBChoices : KBGeneralTask.GeneralAffordance
	{
		public KBChoicesElements elements
		{
			get
			{
				return Elements as KBChoicesElements;
			}
		}

		KBChoicesConfig _config
		{
			get
			{
				return Config as KBChoicesConfig;
			}
		}

		int _buttonMinValue;

		/// <summary>
		/// Zero-based position in itemElements of the last tapped button; it keeps its value until
		/// the next tap.
		/// </summary>
		int _selectedValue;

		public override KBGeneralTask.IGeneralAffordance Configure(KBGeneralTask.IGeneralAffordanceConfig config)
		{
			return this;
		}

		public override void Present(Action<KBGeneralTask.IGeneralAffordance> presentDone = null)
		{
			_presentDone = presentDone;
			elements.container.gameObject.SetActive(true);
			UpdateChoices();
			AddListeners();
			PresentDone();
		}

		void UpdateChoices()
		{
			elements.container.gameObject.SetActive(true);

			for (int i = 0; i < _config.choices.Count; ++i)
			{
				KBChoiceRecord record = _config.choices[i];

				UpdateChoiceElement(record, i);
			}
		}

		void UpdateChoiceElement(KBChoiceRecord record, int elementIndex)
		{
			// A choice with no matching element is logged and skipped; for example, five choices
			// with four elements log index 4.
			if (elementIndex < 0 || elementIndex >= elements.itemElements.Count)
			{
				Debug.LogError("[KBChoices] UpdateChoiceElement - elementIndex (" + elementIndex + ") out of range\n");
				return;
			}

			KBChoiceItemElements choiceElements = elements.itemElements[elementIndex];

			choiceElements.choiceNumber.text = record.choiceIndexLabel;

			choiceElements.choiceText.text = record.choiceText;
		}

		void AddListeners()
		{
			// Clearing first keeps repeated Present calls from stacking a second handler on each
			// button.
			RemoveListeners ();
			// Every item element gets a handler, including any that no configured choice filled.
			for (int i = 0; i < elements.itemElements.Count; ++i)
			{
				KBChoiceItemElements choice = elements.itemElements[i];
				int index = i; // Protect against closure semantics in Mono
				choice.button.enabled = true;
				choice.button.onClick.AddListener (delegate { TappedNumButton (index); });
			}
		}

		void RemoveListeners()
		{
			foreach (KBChoiceItemElements e in elements.itemElements)
			{
				e.button.onClick.RemoveAllListeners ();
				e.button.enabled = false;
			}
		}

		public void TappedNumButton(int btnIndex)
		{
			// Listeners go before anything else, so a second tap arriving during the handler
			// cannot report again.
			RemoveListeners ();
			_selectedValue = btnIndex;
			elements.container.gameObject.SetActive(false);
			AffordanceEventHandler?.Invoke(this);
		}

		public int SelectedValue()
		{
			return _selectedValue;
		}
	}
}
