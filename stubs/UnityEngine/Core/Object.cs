// Stand-in for UnityEngine.Object (Unity engine): base of every engine object. A destroyed object compares equal to null,
// Destroy is deferred to the end of the frame, Instantiate clones a hierarchy and points references inside it at the clones.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;

        private int instanceId = ++nextInstanceId;
        private string objectName = "";
        internal bool destroyed;
        internal bool destroyQueued;

        public string name
        {
            get
            {
                if (this is Component component)
                {
                    return component.gameObject != null ? component.gameObject.name : objectName;
                }
                return objectName;
            }
            set
            {
                if (this is Component component && component.gameObject != null)
                {
                    component.gameObject.name = value;
                    return;
                }
                objectName = value ?? "";
            }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        internal static bool IsNull(Object o)
        {
            return o is null || o.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Unity's Destroy also takes an optional delay in seconds. Here the object is always
        /// queued for the end of the current frame, and Engine.RunDestroys removes it then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            Engine.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, worldPositionStays);
        }

        // Active objects only, as Unity does.
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T self)
                {
                    return self;
                }
                foreach (Component c in go.components)
                {
                    if (c is T found && !c.destroyed)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        internal Object ShallowCopy()
        {
            return (Object)MemberwiseClone();
        }

        internal void ResetIdentityAfterCopy()
        {
            instanceId = ++nextInstanceId;
            destroyed = false;
            destroyQueued = false;
        }
    }
}
