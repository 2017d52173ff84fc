// Stand-in for UnityEngine.Rect (Unity engine): an axis-aligned 2D rectangle given by its minimum corner and its size.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        private float xMinimum;
        private float yMinimum;
        private float rectWidth;
        private float rectHeight;

        public Rect(float x, float y, float width, float height)
        {
            xMinimum = x;
            yMinimum = y;
            rectWidth = width;
            rectHeight = height;
        }

        public float x
        {
            get => xMinimum;
            set => xMinimum = value;
        }

        public float y
        {
            get => yMinimum;
            set => yMinimum = value;
        }

        public float width
        {
            get => rectWidth;
            set => rectWidth = value;
        }

        public float height
        {
            get => rectHeight;
            set => rectHeight = value;
        }

        /// <summary>
        /// With negative width or height these return the smaller and larger edge, unlike Unity,
        /// where xMin is x and xMax is x + width (likewise for y), so min differs too.
        /// </summary>
        public float xMin => Math.Min(xMinimum, xMinimum + rectWidth);
        public float yMin => Math.Min(yMinimum, yMinimum + rectHeight);
        public float xMax => Math.Max(xMinimum, xMinimum + rectWidth);
        public float yMax => Math.Max(yMinimum, yMinimum + rectHeight);

        public Vector2 size => new Vector2(rectWidth, rectHeight);
        public Vector2 min => new Vector2(xMin, yMin);

        public static bool operator ==(Rect lhs, Rect rhs) => lhs.Equals(rhs);
        public static bool operator !=(Rect lhs, Rect rhs) => !lhs.Equals(rhs);

        public bool Equals(Rect other) => xMinimum.Equals(other.xMinimum) && yMinimum.Equals(other.yMinimum) && rectWidth.Equals(other.rectWidth) && rectHeight.Equals(other.rectHeight);
        public override bool Equals(object obj) => obj is Rect other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(xMinimum, yMinimum, rectWidth, rectHeight);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", xMinimum, yMinimum, rectWidth, rectHeight);
    }
}
