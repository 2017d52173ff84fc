// Stand-in for UnityEngine.SpriteRenderer (Unity engine): a renderer that shows a sprite.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
