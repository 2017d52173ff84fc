// Stand-in for UnityEngine.GameObject (Unity engine): a named object in the hierarchy holding components; active state,
// component lookups. The hierarchy and the local transform values are kept here; Transform is the view on them.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        internal GameObject parentObject;
        internal Vector3 localPositionValue = Vector3.zero;
        internal Quaternion localRotationValue = Quaternion.identity;
        internal Vector3 localScaleValue = Vector3.one;
        internal bool activeSelfValue = true;
        internal bool isPlaceholder;
        internal bool isPrefabAsset;
        internal int placeholderDepth;
        private Transform transformValue;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            activeSelfValue = active;
            transformValue = (Transform)Engine.CreateComponent(this, typeof(Transform));
            this.components.Add(transformValue);
            Engine.AddRoot(this);
        }

        public Transform transform => transformValue;

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted here; Unity rejects a tag that is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy => activeSelfValue && (parentObject == null || parentObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (wasActive != activeInHierarchy)
            {
                Engine.OnActiveInHierarchyChanged(this, !wasActive);
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)Engine.AddComponent(this, typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return Engine.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        /// <summary>
        /// Unity throws an ArgumentException for a type that is neither a Component nor an
        /// interface; here FindComponent simply matches nothing.
        /// </summary>
        public Component GetComponent(Type type)
        {
            Component found = FindComponent(type);
            // Unity returns null for a missing component; on a placeholder object the missing one
            // is added and returned instead.
            if (found == null && isPlaceholder)
            {
                found = Placeholders.AddMissing(this, type);
            }
            return found;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            CollectComponents(result);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            Component found = FindInChildren(typeof(T), includeInactive);
            // Unity returns null here too; a placeholder adds the missing component to itself
            // unless it is inactive and inactive objects are excluded.
            if (found == null && isPlaceholder && (includeInactive || activeInHierarchy))
            {
                found = Placeholders.AddMissing(this, typeof(T));
            }
            return (T)(object)found;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (GameObject go = this; go != null; go = go.parentObject)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                Component found = go.FindComponent(typeof(T));
                if (found != null)
                {
                    return (T)(object)found;
                }
            }
            return default;
        }

        internal void SetTransform(Transform value)
        {
            transformValue = value;
            components[0] = value;
        }

        internal Component FindComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        private void CollectComponents<T>(List<T> result)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t)
                {
                    result.Add(t);
                }
            }
        }

        private Component FindInChildren(Type type, bool includeInactive)
        {
            if (destroyed || (!includeInactive && !activeInHierarchy))
            {
                return null;
            }
            Component found = FindComponent(type);
            if (found != null)
            {
                return found;
            }
            foreach (GameObject child in children)
            {
                found = child.FindInChildren(type, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (destroyed || (!includeInactive && !activeInHierarchy))
            {
                return;
            }
            CollectComponents(result);
            foreach (GameObject child in children)
            {
                child.CollectInChildren(result, includeInactive);
            }
        }
    }
}
