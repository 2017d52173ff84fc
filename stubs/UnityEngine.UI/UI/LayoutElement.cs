// Stand-in for UnityEngine.UI.LayoutElement (uGUI package): size hints for a parent layout group (-1 = not set).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public virtual float minHeight { get; set; } = -1f;

        public virtual float preferredHeight { get; set; } = -1f;
    }
}
