// Stand-in for UnityEngine.Canvas (Unity engine): the root of a UI tree, drawn at a scale of 1 (canvas units are screen pixels).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }

        // The outermost canvas among this one and its ancestors.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas[] canvases = t.gameObject.GetComponents<Canvas>();
                    if (canvases.Length > 0)
                    {
                        root = canvases[0];
                    }
                }
                return root;
            }
        }

        // Rect transforms compute their rects when read, so there is no pending layout to bring up to date.
        public static void ForceUpdateCanvases()
        {
        }
    }
}
