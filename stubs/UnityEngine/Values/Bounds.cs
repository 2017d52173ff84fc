// Stand-in for UnityEngine.Bounds (Unity engine): an axis-aligned box given by its centre and size.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 boxCenter;
        private Vector3 boxExtents;

        public Bounds(Vector3 center, Vector3 size)
        {
            boxCenter = center;
            boxExtents = size * 0.5f;
        }

        public Vector3 size => boxExtents * 2f;

        public Vector3 min => boxCenter - boxExtents;
        public Vector3 max => boxCenter + boxExtents;

        // True when the point lies inside or on the box (all three axes).
        public bool Contains(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            return point.x >= lo.x && point.x <= hi.x
                && point.y >= lo.y && point.y <= hi.y
                && point.z >= lo.z && point.z <= hi.z;
        }

        public bool Equals(Bounds other) => boxCenter.Equals(other.boxCenter) && boxExtents.Equals(other.boxExtents);
        public override bool Equals(object obj) => obj is Bounds other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(boxCenter, boxExtents);
        public override string ToString() => $"Center: {boxCenter}, Extents: {boxExtents}";
    }
}
