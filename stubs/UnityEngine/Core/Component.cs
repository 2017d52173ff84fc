// Stand-in for UnityEngine.Component (Unity engine): something attached to a GameObject; the lookups go to its GameObject.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject owner;

        // Lifecycle state kept by the frame loop (UnityEngine.StandIn.Engine).
        internal bool awoken;
        internal bool live;
        internal bool started;
        internal bool startQueued;

        public Component()
        {
            owner = Engine.TakePendingOwner();
        }

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        internal void SetOwner(GameObject go)
        {
            owner = go;
        }

        // Takes the component's present look as the one its scene or prefab gives it (see Graphic.restingColor).
        internal virtual void KeepRestingLook()
        {
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }
    }
}
