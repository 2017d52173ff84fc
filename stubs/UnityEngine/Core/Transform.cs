// Stand-in for UnityEngine.Transform (Unity engine): position, rotation and scale in the parent-child hierarchy; enumerating a
// Transform gives its children. The values live on the GameObject, so a Transform replaced by a RectTransform keeps working.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        protected Transform()
        {
        }

        private Transform Live => gameObject.transform;

        public Transform parent => gameObject.parentObject?.transform;

        public int childCount => gameObject.children.Count;

        public Vector3 localPosition
        {
            get => Live.GetLocalPosition();
            set => Live.SetLocalPosition(value);
        }

        public Quaternion localRotation
        {
            get => gameObject.localRotationValue;
            set => gameObject.localRotationValue = value;
        }

        public Vector3 localScale
        {
            get => gameObject.localScaleValue;
            set => gameObject.localScaleValue = value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        /// <summary>
        /// Multiplies the scales axis by axis up the parents and ignores their rotations; Unity's
        /// lossyScale also folds in parent rotations, so the two differ under a rotated parent with
        /// non-uniform scale, and SetParent below keeps world scale by this product.
        /// </summary>
        internal Vector3 LossyScale => parent == null ? localScale : Multiply(parent.LossyScale, localScale);

        internal virtual Vector3 GetLocalPosition()
        {
            return gameObject.localPositionValue;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            gameObject.localPositionValue = value;
        }

        // Local point of this transform to world space (no shear: scale, then rotate, then move, up the parents).
        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Multiply(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parent == null ? point : parent.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotation) * (inParent - localPosition), localScale);
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            GameObject go = gameObject;
            GameObject newParent = parent?.gameObject;
            if (newParent == go.parentObject)
            {
                return;
            }
            for (GameObject g = newParent; g != null; g = g.parentObject)
            {
                if (g == go)
                {
                    Debug.LogError("SetParent: '" + go.name + "' cannot be parented to itself or to one of its children");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = LossyScale;
            bool wasActive = go.activeInHierarchy;
            if (go.parentObject != null)
            {
                go.parentObject.children.Remove(go);
            }
            else
            {
                Engine.RemoveRoot(go);
            }
            go.parentObject = newParent;
            if (newParent != null)
            {
                newParent.children.Add(go);
            }
            else
            {
                Engine.AddRoot(go);
            }
            if (worldPositionStays)
            {
                rotation = worldRotation;
                localScale = newParent == null ? worldScale : Divide(worldScale, newParent.transform.LossyScale);
                position = worldPosition;
            }
            if (wasActive != go.activeInHierarchy)
            {
                Engine.OnActiveInHierarchyChanged(go, !wasActive);
            }
        }

        public Transform GetChild(int index)
        {
            return gameObject.children[index].transform;
        }

        // A path of child names separated by '/', inactive children included.
        public Transform Find(string n)
        {
            GameObject current = gameObject;
            foreach (string part in n.Split('/'))
            {
                GameObject next = null;
                foreach (GameObject child in current.children)
                {
                    if (!child.destroyed && child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current.transform;
        }

        public int GetSiblingIndex()
        {
            List<GameObject> siblings = Siblings();
            return siblings.IndexOf(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            List<GameObject> siblings = Siblings();
            siblings.Remove(gameObject);
            if (index < 0)
            {
                index = 0;
            }
            siblings.Insert(index > siblings.Count ? siblings.Count : index, gameObject);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion turn = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * turn;
            }
            else
            {
                rotation = turn * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        }

        // Enumerates a snapshot of the children, so a loop may reparent or destroy them.
        public IEnumerator GetEnumerator()
        {
            List<Transform> snapshot = new List<Transform>();
            foreach (GameObject child in gameObject.children)
            {
                snapshot.Add(child.transform);
            }
            return snapshot.GetEnumerator();
        }

        private List<GameObject> Siblings()
        {
            return gameObject.parentObject != null ? gameObject.parentObject.children : Engine.RootList;
        }

        internal static Vector3 Multiply(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        internal static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(SafeDivide(a.x, b.x), SafeDivide(a.y, b.y), SafeDivide(a.z, b.z));
        }

        private static float SafeDivide(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }
}
