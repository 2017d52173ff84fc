// Stand-in for UnityEngine.EventSystems.PointerEventData (uGUI package): what a pointer handler receives.
// pointerId is touch-style (0, 1, ...): callers index arrays with it.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public GameObject pointerDrag { get; set; }
    }
}
