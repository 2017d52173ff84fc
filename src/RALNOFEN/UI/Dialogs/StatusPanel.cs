using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.UI.Dialogs
{
    /// <summary>A panel that tells the user what a long operation (a download, a start-up check) is doing.</summary>
    public class StatusPanel : MonoBehaviour
    {
        [SerializeField]
        private Text titleText = null;

        [SerializeField]
        private Text statusText = null;

        public string Title
        {
            get => titleText.text;
            set => titleText.text = value;
        }

        public string Status
        {
            get => statusText.text;
            set => statusText.text = value;
        }
    }
}
