// Stand-in for UnityEngine.Texture (Unity engine): base of the image assets, with their size in pixels.
namespace UnityEngine
{
    public abstract class Texture : Object
    {
        protected Texture()
        {
        }

        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
}
