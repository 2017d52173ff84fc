// Stand-in for UnityEngine.Renderer (Unity engine): a component that draws with a material; nothing is drawn here.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material ownMaterial;

        // Like Unity, reading the material of a renderer that has none gives it one of its own.
        public Material material
        {
            get
            {
                if (ownMaterial == null)
                {
                    ownMaterial = new Material { name = name + " (Instance)" };
                }
                return ownMaterial;
            }
            set => ownMaterial = value;
        }
    }
}
