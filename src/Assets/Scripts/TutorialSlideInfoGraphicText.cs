/*
 * Sets the five labels of an info-graphic tutorial panel: instructions, top and left n-level
 * tooltips, a status line and the current n-back text. One rule applies to each label
 * independently. Callers pass only the texts a step needs, and every other label is hidden, so a
 * reused panel never keeps text from an earlier step.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Initialize text panel related to info graphic for tutorial steps
/// </summary>
namespace Jalvemex
{
    public class TutorialSlideInfoGraphicText : MonoBehaviour
    {
        #region Variables

        [Header("Base UI References")]

        [SerializeField]
        private TextMeshProUGUI instructionsText;
        /// <summary>
        /// The top and left tooltips are separate labels. Which one appears depends only on which
        /// text the caller passes, and both can show at once.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI nLevelTooltipTextTop;
        [SerializeField]
        private TextMeshProUGUI statusText;
        [SerializeField]
        private TextMeshProUGUI nLevelTooltipTextLeft;
        [SerializeField]
        private TextMeshProUGUI currentNBackText;

        #endregion

        #region Initialization

        /// <summary>
        /// With named arguments a caller can fill any subset. For example, passing only
        /// statusLocalizedText shows the status label and hides the other four. The check compares
        /// against the empty string alone, so text made only of whitespace still shows its label.
        /// </summary>
        public void InitializeLocalizedText(string instructionsLocalizedText = "", string nLevelTooltipLocalizedTextTop = "", string statusLocalizedText = "",
            string nLevelTooltipLocalizedTextLeft = "", string currentNBackLocalizedText = "")
        {
            if (instructionsLocalizedText != "")
            {
                instructionsText.gameObject.SetActive(true);
                instructionsText.SetText(instructionsLocalizedText);
            }
            else
            {
                instructionsText.gameObject.SetActive(false);
            }

            if (nLevelTooltipLocalizedTextTop != "")
            {
                nLevelTooltipTextTop.gameObject.SetActive(true);
                nLevelTooltipTextTop.SetText(nLevelTooltipLocalizedTextTop);
            }
            else
            {
                nLevelTooltipTextTop.gameObject.SetActive(false);
            }

            // Status is hidden unless given text, like the other labels.
            if(statusLocalizedText != "")
            {
                statusText.gameObject.SetActive(true);
                statusText.SetText(statusLocalizedText);
            }
            else
            {
                statusText.gameObject.SetActive(false);
            }

            if (nLevelTooltipLocalizedTextLeft != "")
            {
                nLevelTooltipTextLeft.gameObject.SetActive(true);
                nLevelTooltipTextLeft.SetText(nLevelTooltipLocalizedTextLeft);
            }
            else
            {
                nLevelTooltipTextLeft.gameObject.SetActive(false);
            }

            // The n-back text is the last label, checked the same way as the other four.
            if (currentNBackLocalizedText != "")
            {
                currentNBackText.gameObject.SetActive(true);
                currentNBackText.SetText(currentNBackLocalizedText);
            }
            else
            {
                currentNBackText.gameObject.SetActive(false);
            }
        }

        #endregion
    }
}
