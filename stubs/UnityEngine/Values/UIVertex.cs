// Stand-in for UnityEngine.UIVertex (Unity engine): one vertex of a UI mesh built in Graphic.OnPopulateMesh.
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector4 uv0;

        // A white vertex at the origin facing the camera, the usual starting point for a new vertex.
        public static UIVertex simpleVert => new UIVertex
        {
            position = Vector3.zero,
            normal = Vector3.back,
            color = new Color32(255, 255, 255, 255),
            uv0 = new Vector4(0f, 0f, 0f, 0f),
        };
    }
}
