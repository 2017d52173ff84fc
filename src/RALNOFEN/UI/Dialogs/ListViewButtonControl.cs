using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.UI.Dialogs
{
    /// <summary>Shows whether a button of a list view is the selected one, by its background colour.</summary>
    [RequireComponent(typeof(Image))]
    public class ListViewButtonControl : MonoBehaviour
    {
        [SerializeField]
        private Color normalColor = Color.white;

        [SerializeField]
        private Color selectedColor = new Color(0.55f, 0.8f, 1f);

        /// <summary>Highlights the button (<paramref name="active"/>) or shows it plain.</summary>
        public void SetButtonState(bool active)
        {
            GetComponent<Image>().color = active ? selectedColor : normalColor;
        }
    }
}
