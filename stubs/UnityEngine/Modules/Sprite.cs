// Stand-in for UnityEngine.Sprite (Unity engine): a rectangle of a texture, as shown by Image.sprite.
namespace UnityEngine
{
    public class Sprite : Object
    {
        // Blank sprite over a blank 1x1 texture, for placeholder assets.
        internal Sprite()
            : this(new Texture2D(), new Rect(0f, 0f, 1f, 1f))
        {
        }

        private Sprite(Texture2D texture, Rect rect)
        {
            this.texture = texture;
            this.rect = rect;
        }

        public Texture2D texture { get; }
        public Rect rect { get; }

        // The pivot and pixels-per-unit only matter for drawing, which does not happen here.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite(texture, rect) { name = texture != null ? texture.name : "" };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot);
        }
    }
}
