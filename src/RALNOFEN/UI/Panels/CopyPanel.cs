using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.UI.Panels
{
    /// <summary>
    /// Stands in for the outgoing screen during a panel swap: it shows a snapshot of the screen taken just before
    /// the swap and is swiped away while the new panel swipes in.
    /// </summary>
    public class CopyPanel : ModePanel
    {
        [SerializeField]
        private RawImage snapshotImage = null;

        private Texture2D snapshot;

        private void Awake()
        {
            gameObject.SetActive(false);
        }

        /// <summary>Copies the whole screen into the panel's image.</summary>
        public void TakeSnapshot()
        {
            if (snapshot == null || snapshot.width != Screen.width || snapshot.height != Screen.height)
            {
                if (snapshot != null)
                {
                    Destroy(snapshot);
                }

                snapshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            }

            snapshot.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
            snapshot.Apply();
            snapshotImage.texture = snapshot;
        }

        /// <summary>Shows the snapshot over the other panels.</summary>
        public override void FocusAcquired()
        {
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
        }

        /// <summary>Hides the snapshot once the swap is over.</summary>
        public override void FocusLost()
        {
            gameObject.SetActive(false);
        }
    }
}
