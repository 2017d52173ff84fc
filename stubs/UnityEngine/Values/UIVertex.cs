// Stand-in for UnityEngine.UIVertex (Unity engine): one vertex of a UI mesh built in Graphic.OnPopulateMesh.
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;

        // A white vertex at the origin facing the camera, the usual starting point for a new vertex.
        public static UIVertex simpleVert => new UIVertex
        {
            position = Vector3.zero,
            color = new Color32(255, 255, 255, 255),
        };
    }
}
