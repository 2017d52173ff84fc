// Stand-in for UnityEngine.UI.ScrollRect (uGUI package): a content rect scrolled inside a viewport. Without a scene it
// builds Unity's default "Scroll View" children (Viewport > Content, content anchored to the top and stretched across);
// setting a normalized position moves the content as Unity does (0 = bottom/left end, 1 = top/right end).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        private RectTransform m_Content;
        private RectTransform m_Viewport;

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        protected virtual void Awake()
        {
            if (m_Viewport == null)
            {
                // Unity's ScrollRect builds no children and scrolls nothing until a content is
                // assigned; here the viewport and content are created at Awake.
                m_Viewport = NewChild("Viewport", transform, Vector2.zero, Vector2.one, new Vector2(0f, 1f));
            }
            if (m_Content == null)
            {
                m_Content = NewChild("Content", m_Viewport, new Vector2(0f, 1f), Vector2.one, new Vector2(0f, 1f));
            }
        }

        private static RectTransform NewChild(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            return rt;
        }

        private RectTransform ViewRect
        {
            get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; }
        }

        // Bounds along an axis in world units, from the rects' world corners.
        private static void Bounds(RectTransform rt, int axis, out float min, out float max)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            min = axis == 0 ? corners[0].x : corners[0].y;
            max = axis == 0 ? corners[2].x : corners[2].y;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (m_Content == null)
            {
                return 0f;
            }
            Bounds(m_Content, axis, out float contentMin, out float contentMax);
            Bounds(ViewRect, axis, out float viewMin, out float viewMax);
            float hidden = (contentMax - contentMin) - (viewMax - viewMin);
            // Unity returns 0 or 1 for any content no longer than the view; here only within
            // 0.001, so shorter content gives other values.
            if (Mathf.Abs(hidden) < 0.001f)
            {
                return viewMin > contentMin ? 1f : 0f;
            }
            return (viewMin - contentMin) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }
            Bounds(m_Content, axis, out float contentMin, out float contentMax);
            Bounds(ViewRect, axis, out float viewMin, out float viewMax);
            float hidden = (contentMax - contentMin) - (viewMax - viewMin);
            float shift = viewMin - value * hidden - contentMin;
            if (Mathf.Abs(shift) < 0.01f)
            {
                return;
            }
            // A shift in world units is added to a local anchored position; Unity works in local
            // space, so the two agree only without scaling.
            Vector2 p = m_Content.anchoredPosition;
            if (axis == 0)
            {
                p.x += shift;
            }
            else
            {
                p.y += shift;
            }
            m_Content.anchoredPosition = p;
        }
    }
}
