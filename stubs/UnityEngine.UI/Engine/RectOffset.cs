// Stand-in for UnityEngine.RectOffset (Unity engine): padding on the four sides of a rect.
namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public int left { get; set; }

        public int right { get; set; }
    }
}
