// Stand-in for UnityEngine.EventSystems.RaycastResult (uGUI package): one object hit by a raycaster.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
