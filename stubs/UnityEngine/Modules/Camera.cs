// Stand-in for UnityEngine.Camera (Unity engine): nothing is rendered; a camera keeps its settings and reports the screen's
// size (or its target texture's). Camera.main is made on first read when the scene has none.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static Camera mainCamera;

        public static Camera main
        {
            get
            {
                if (mainCamera == null)
                {
                    mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
                }
                return mainCamera;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }
        public bool forceIntoRenderTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
    }
}
