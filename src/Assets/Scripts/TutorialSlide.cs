/*
 * Drives a single tutorial slide. It hides itself on Awake and stays off until something activates
 * it. A caller then fills up to three text fields, and only those given non-empty text are shown.
 * It can also parent extra objects into the slide at a chosen sibling position.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Initialize a single tutorial slide with all possible elements
/// </summary>
namespace Jalvemex
{
    public class TutorialSlide : MonoBehaviour
    {
        #region Variables

        [Header("Base UI References")]

        [SerializeField]
        private TextMeshProUGUI titleText;
        [SerializeField]
        private TextMeshProUGUI infoAText;
        [SerializeField]
        private TextMeshProUGUI infoBText;

        #endregion

        #region Initialization

        /// <summary>
        /// Each argument is handled on its own. An empty string, the default, hides that field's
        /// object, and any other text shows and sets it. For example, InitializeText("Welcome")
        /// shows only the title and hides both info fields.
        /// </summary>
        public void InitializeText(string title = "", string infoA = "", string infoB = "")
        {
            if (title != "")
            {
                titleText.gameObject.SetActive(true);
                titleText.SetText(title);
            }
            else
            {
                titleText.gameObject.SetActive(false);
            }

            if (infoA != "")
            {
                infoAText.gameObject.SetActive(true);
                infoAText.SetText(infoA);
            }
            else
            {
                infoAText.gameObject.SetActive(false);
            }

            if (infoB != "")
            {
                infoBText.gameObject.SetActive(true);
                infoBText.SetText(infoB);
            }
            else
            {
                infoBText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Reparents the object under this slide first, then sets its sibling index. Index 0 makes
        /// it the first child, so in a UI layout it draws behind later siblings.
        /// </summary>
        public void AddComponent(GameObject component, int hierarchyIndex = 0)
        {
            component.transform.SetParent(transform);
            component.transform.SetSiblingIndex(hierarchyIndex);
        }

        #endregion

        #region Regular Methods

        /// <summary>
        /// Hides the slide as soon as it is created.
        /// </summary>
        private void Awake()
        {
            gameObject.SetActive(false);
        }

        #endregion
    }
}
