// Stand-in for UnityEngine.Touch (Unity engine): one finger on the screen, as listed by Input.touches.
namespace UnityEngine
{
    public struct Touch
    {
        public float pressure { get; set; }
    }
}
