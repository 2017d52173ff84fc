// Stand-in for UnityEngine.RectTransform (Unity engine): a UI rectangle placed by anchors, pivot, anchored position and size
// delta inside its parent's rect. The rect is computed on read; a RectTransform whose parent is not a RectTransform is a
// full-screen canvas (Screen.width x Screen.height) whose rect covers the screen in world space (world units are pixels).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchoredPositionValue = Vector2.zero;
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        private RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get => anchorMinValue;
            set => anchorMinValue = value;
        }

        public Vector2 anchorMax
        {
            get => anchorMaxValue;
            set => anchorMaxValue = value;
        }

        public Vector2 anchoredPosition
        {
            get => anchoredPositionValue;
            set => anchoredPositionValue = value;
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaValue;
            set => sizeDeltaValue = value;
        }

        public Vector2 pivot
        {
            get => pivotValue;
            set => pivotValue = value;
        }

        public Vector2 offsetMin
        {
            get => anchoredPositionValue - sizeDeltaValue * pivotValue;
            set
            {
                Vector2 change = value - offsetMin;
                sizeDeltaValue -= change;
                anchoredPositionValue += change * (Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPositionValue + sizeDeltaValue * (Vector2.one - pivotValue);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDeltaValue += change;
                anchoredPositionValue += change * pivotValue;
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentRect() is Rect r ? r.size : ScreenSize();
            if (axis == Axis.Horizontal)
            {
                sizeDeltaValue.x = size - parentSize.x * (anchorMaxValue.x - anchorMinValue.x);
            }
            else
            {
                sizeDeltaValue.y = size - parentSize.y * (anchorMaxValue.y - anchorMinValue.y);
            }
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        // The pivot sits at the anchor reference point (the anchors interpolated by the pivot) plus anchoredPosition. A canvas
        // (parent not a RectTransform) is pinned so that its rect covers the screen in world space: world units are screen
        // pixels, as for an overlay canvas; what is set meanwhile is kept in anchoredPosition.
        internal override Vector3 GetLocalPosition()
        {
            if (!(ParentRect() is Rect parentRect))
            {
                Vector2 screen = ScreenSize();
                Vector3 pinned = new Vector3(pivotValue.x * screen.x, pivotValue.y * screen.y, gameObject.localPositionValue.z);
                return parent == null ? pinned : parent.InverseTransformPoint(pinned);
            }
            Vector2 reference = AnchorReference(parentRect);
            return new Vector3(reference.x + anchoredPositionValue.x, reference.y + anchoredPositionValue.y, gameObject.localPositionValue.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 reference = ParentRect() is Rect parentRect ? AnchorReference(parentRect) : Vector2.zero;
            anchoredPositionValue = new Vector2(value.x - reference.x, value.y - reference.y);
            gameObject.localPositionValue = new Vector3(0f, 0f, value.z);
        }

        internal void CopyLayout(RectTransform other)
        {
            anchorMinValue = other.anchorMinValue;
            anchorMaxValue = other.anchorMaxValue;
            anchoredPositionValue = other.anchoredPositionValue;
            sizeDeltaValue = other.sizeDeltaValue;
            pivotValue = other.pivotValue;
        }

        // Fills the parent: what a placeholder stands for when the prefab's layout is unknown.
        internal void Stretch()
        {
            anchorMinValue = Vector2.zero;
            anchorMaxValue = Vector2.one;
            sizeDeltaValue = Vector2.zero;
        }

        private Vector2 Size()
        {
            if (!(ParentRect() is Rect parentRect))
            {
                return ScreenSize();
            }
            return new Vector2(
                parentRect.width * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x,
                parentRect.height * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y);
        }

        private Vector2 AnchorReference(Rect parentRect)
        {
            return new Vector2(
                parentRect.xMin + parentRect.width * (anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x),
                parentRect.yMin + parentRect.height * (anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y));
        }

        private Rect? ParentRect()
        {
            return gameObject.parentObject?.transform is RectTransform parentTransform ? parentTransform.rect : (Rect?)null;
        }

        private static Vector2 ScreenSize()
        {
            return new Vector2(Screen.width, Screen.height);
        }
    }
}
