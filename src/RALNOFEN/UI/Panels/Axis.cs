using UnityEngine;

namespace RALNOFEN.UI.Panels
{
    /// <summary>
    /// The line along which panels swipe. A panel at rest sits at the origin of its parent; the axis's superior
    /// end lies one full extent of the axis's own rect away from it (its height on a vertical axis, its width on
    /// a horizontal one), the inferior end as far away on the other side.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Axis : MonoBehaviour
    {
        [SerializeField]
        private RectTransform.Axis direction = RectTransform.Axis.Vertical;

        /// <summary>Where a panel stands, relative to its rest position, at the given end of the axis.</summary>
        public Vector3 EndOffset(Orientation orientation)
        {
            Rect rect = ((RectTransform)transform).rect;
            Vector3 superior = direction == RectTransform.Axis.Vertical
                ? new Vector3(0f, rect.height, 0f)
                : new Vector3(rect.width, 0f, 0f);
            return orientation == Orientation.Superior ? superior : -superior;
        }
    }
}
