/*
 * Shows a question prompt: its text, topic, optional picture, and a background tinted by topic.
 * Configure stores the config through the base and adopts the config's elements when it supplies
 * them. Present activates the container, fills the text and topic, sets the background colour,
 * shows the sprite or hides the image when there is none, and signals completion immediately.
 */
using RALNOFEN.Localization;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KnowledgeBuilder
{
	public class KBPromptElements : MonoBehaviour, KBGeneralTask.IGeneralAffordanceElements
	{
		public RectTransform container;

		public RectTransform promptImageContainer;

		public Image image;

		public RectTransform promptContainer;

		public TMP_Text promptText;

		public RectTransform promptTopicContainer;

		public TMP_Text promptTopicText;

		public Image taskBackground;
	}

	public class KBPromptConfig : KBGeneralTask.IGeneralAffordanceConfig
	{
		public KBPromptElements elements;

		public string promptText;

		public string promptTopicText;

		public Sprite promptSprite;

		public Image promptImage;

		public int promptTopicID;
	}

	public class KBPrompt : KBGeneralTask.GeneralAffordance
	{
		KBPromptElements _elements
		{
			get
			{
				return Elements as KBPromptElements;
			}
		}

		KBPromptConfig _config
		{
			get
			{
				return Config as KBPromptConfig;
			}
		}

		public override KBGeneralTask.IGeneralAffordance Configure(KBGeneralTask.IGeneralAffordanceConfig config)
		{
			base.Configure(config);

			if (_config.elements != null)
			{
				SetElements(_config.elements);
			}

            return this;
		}

		public override void Present(Action<KBGeneralTask.IGeneralAffordance> presentDone = null)
		{
			Debug.Log("[KBPrompt] Present - container: " + _elements.container.gameObject.name + "\n");

			_presentDone = presentDone;
			_elements.container.gameObject.SetActive(true);
			ShowPromptText();
			ShowPromptImage();
			PresentDone();
		}

		void ShowPromptText()
		{
			ChangePromptText();
			ChangeBackgroundColor();
		}

		void ShowPromptImage()
		{
			// The image is reactivated before the null check, so a presentation without a sprite
			// hides it while one with a sprite reshows it after an earlier hide.
			_elements.image.gameObject.SetActive(true);

			if (_config.promptSprite == null)
			{
				_elements.image.gameObject.SetActive(false);
				return;
			}

			_elements.image.sprite = _config.promptSprite;
		}

		void ChangePromptText ()
		{
			_elements.promptContainer.gameObject.SetActive(true);
			_elements.promptText.text = _config.promptText;

			_elements.promptTopicContainer.gameObject.SetActive(true);
			_elements.promptTopicText.text = _config.promptTopicText;

		}

		void ChangeBackgroundColor ()
		{
			KBStimulusColors colors = new KBStimulusColors();

			// A topic ID is an index into the palette; an ID at or beyond the palette size, for
			// example 6 with six colours, falls back to the fixed grey.
			if(_config.promptTopicID < colors.Colors.Count)
			{
				_elements.taskBackground.color = colors.Colors[_config.promptTopicID];
			}
			else
			{
				_elements.taskBackground.color = new Color32(115, 112, 115, 255);
			}
		}
	}
}
