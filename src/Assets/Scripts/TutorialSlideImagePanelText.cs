/*
 * Fills the captions of an image panel in a tutorial step. Given an array of texts, it shows and
 * sets one caption per entry, plus the click-here label. Given null, it hides every caption and
 * the label.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Initialize text panel related to images for tutorial steps
/// </summary>
namespace Jalvemex
{
    public class TutorialSlideImagePanelText : MonoBehaviour
    {
        #region Variables

        [Header("Base UI References")]

        [SerializeField]
        private TextMeshProUGUI[] pictureTexts;
        [SerializeField]
        private TextMeshProUGUI clickHereText;

        #endregion

        #region Initialization

        /// <summary>
        /// Texts map to pictureTexts by index, so the array must be no longer than pictureTexts.
        /// Captions past its length keep whatever active state they already had instead of being
        /// hidden.
        /// </summary>
        public void InitializeLocalizedText(string[] pictureLocalizedTexts = null, string clickHereLocalizedText = "")
        {
            if (pictureLocalizedTexts != null)
            {
                for (int i = 0; i < pictureLocalizedTexts.Length; i++)
                {
                    pictureTexts[i].gameObject.SetActive(true);
                    pictureTexts[i].SetText(pictureLocalizedTexts[i]);
                }

                // The label is shown whenever the array is non-null, even if
                // clickHereLocalizedText is empty.
                clickHereText.gameObject.SetActive(true);
                clickHereText.SetText(clickHereLocalizedText);
            }
            else
            {
                for (int i = 0; i < pictureTexts.Length; i++)
                {
                    pictureTexts[i].gameObject.SetActive(false);
                }

                clickHereText.gameObject.SetActive(false);
            }
        }

        #endregion
    }
}
