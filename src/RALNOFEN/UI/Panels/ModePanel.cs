using RALNOFEN.MonoUtility.Interpolation;
using UnityEngine;

namespace RALNOFEN.UI.Panels
{
    /// <summary>
    /// A screen of the app. The menu manager tells it when it comes into focus and when it leaves, and swipes it
    /// on and off the screen through its <see cref="LerpHandler"/>.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class ModePanel : MonoBehaviour
    {
        /// <summary>Runs the panel's timed movements (one at a time) on the panel itself.</summary>
        public LerpedComponentActionChannel<ModePanel> LerpHandler
        {
            get
            {
                LerpedComponentActionChannel<ModePanel> channel = GetComponent<LerpedComponentActionChannel<ModePanel>>();
                if (channel == null)
                {
                    channel = gameObject.AddComponent<LerpedComponentActionChannel<ModePanel>>();
                }

                return channel;
            }
        }

        public RectTransform RectTransform => (RectTransform)transform;

        /// <summary>The panel has become the screen the user sees.</summary>
        public abstract void FocusAcquired();

        /// <summary>The panel is no longer the screen the user sees.</summary>
        public abstract void FocusLost();
    }
}
