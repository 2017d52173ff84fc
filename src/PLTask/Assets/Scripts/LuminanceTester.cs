using UnityEngine;
using UnityEngine.UI;

namespace PL
{
    /// <summary>
    /// A uniform grey patch shown at a given luminance (0 black to 1 white), for calibrating the display by eye.
    /// </summary>
    public class LuminanceTester : MonoBehaviour
    {
        [SerializeField] private Image patch;

        private float luminance;

        public float Luminance
        {
            get => luminance;
            set
            {
                // Values outside 0–1 are clamped, so the getter returns the clamped value, not the
                // one set.
                luminance = Mathf.Clamp01(value);
                patch.color = new Color(luminance, luminance, luminance, 1f);
            }
        }
    }
}
