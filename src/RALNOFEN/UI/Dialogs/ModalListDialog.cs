using UnityEngine;

namespace RALNOFEN.UI.Dialogs
{
    /// <summary>The app's modal list dialog, which starts hidden.</summary>
    public class ModalListDialog : MonoBehaviour
    {
        /// <summary>Hides the dialog until it is needed.</summary>
        public void Initialize()
        {
            gameObject.SetActive(false);
        }
    }
}
