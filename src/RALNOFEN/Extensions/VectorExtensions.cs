using System;
using UnityEngine;

namespace RALNOFEN.Extensions
{
    public static class VectorExtensions
    {
        /// <summary>
        /// The vector rotated counterclockwise by the given angle in degrees.
        /// </summary>
        public static Vector2 Rotate(this Vector2 vector, float degrees)
        {
            double radians = degrees * Math.PI / 180.0;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            return new Vector2(
                (float)(vector.x * cos - vector.y * sin),
                (float)(vector.x * sin + vector.y * cos));
        }
    }
}
