// Stand-in for UnityEngine.UI.AspectRatioFitter (uGUI package): sizes its rect to an aspect ratio. As in Unity, the
// rect is updated when it is enabled and whenever the ratio or mode is set.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        private AspectMode m_AspectMode = AspectMode.None;
        private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set { m_AspectMode = value; UpdateRect(); }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; UpdateRect(); }
        }

        protected virtual void OnEnable()
        {
            UpdateRect();
        }

        /// <summary>
        /// Only enabling and the two setters call this. Unity's fitter also re-fits when the rect's
        /// dimensions or its parent change, so here a later resize of the rect or its parent keeps
        /// the old size.
        /// </summary>
        private void UpdateRect()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || !IsActive() || m_AspectRatio <= 0f)
            {
                return;
            }
            Rect r = rt.rect;
            switch (m_AspectMode)
            {
                case AspectMode.HeightControlsWidth:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, r.height * m_AspectRatio);
                    break;
                case AspectMode.WidthControlsHeight:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, r.width / m_AspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    RectTransform parent = rt.parent as RectTransform;
                    if (parent == null)
                    {
                        return;
                    }
                    Vector2 size = parent.rect.size;
                    bool byWidth = (size.y * m_AspectRatio < size.x) ^ (m_AspectMode == AspectMode.FitInParent);
                    Vector2 target = byWidth ? new Vector2(size.x, size.x / m_AspectRatio) : new Vector2(size.y * m_AspectRatio, size.y);
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = target - size;
                    break;
            }
        }
    }
}
