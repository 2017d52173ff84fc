// Stand-in for UnityEngine.Touch (Unity engine): one finger on the screen, as listed by Input.touches.
namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float pressure { get; set; }
    }
}
