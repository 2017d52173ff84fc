// Stand-in for UnityEngine.UI.LayoutGroup (uGUI package): the alignment and padding of a layout group. The stand-in's
// RectTransform computes rects on read and does not move children: layout groups only keep their settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        private RectOffset m_Padding = new RectOffset();

        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value ?? new RectOffset(); }
        }
    }
}
