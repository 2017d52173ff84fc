/*
 * Reference-type grid coordinate with value equality, arithmetic operators, per-axis clamping and
 * random sampling; it mirrors the struct nested in GaborGridTask.
 */
using RALNOFEN.Mathematics;
using UnityEngine;

namespace Vision
{
    /// <summary>
    /// Represents a location on a virtual square grid, which stimuli are positioned on.
    /// </summary>
    public class GridLocation
    {
        public readonly int x;
        public readonly int y;

        public GridLocation(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public override bool Equals(object obj)
        {
            if(obj is not GridLocation other)
                return false;

            return x == other.x && y == other.y;
        }

        /// <summary>
        /// Float scaling truncates toward zero: (3,5) * 0.5f gives (1,2).
        /// </summary>
        public static GridLocation operator *(in GridLocation value, float scalar) => new((int)(scalar * value.x), (int)(scalar * value.y));
        public static GridLocation operator *(float scalar, in GridLocation value) => new((int)(scalar * value.x), (int)(scalar * value.y));

        public static GridLocation operator *(in GridLocation value, int scalar) => new(scalar * value.x, scalar * value.y);
        public static GridLocation operator *(int scalar, in GridLocation value) => new(scalar * value.x, scalar * value.y);

        public static GridLocation operator +(in GridLocation lhs, in GridLocation rhs) => new(lhs.x + rhs.x, lhs.y + rhs.y);
        public static GridLocation operator -(in GridLocation lhs, in GridLocation rhs) => new(lhs.x - rhs.x, lhs.y - rhs.y);

        public static GridLocation operator -(in GridLocation value) => new(-value.x, -value.y);

        /// <summary>
        /// Two nulls compare equal, and null never equals a non-null location.
        /// </summary>
        public static bool operator ==(in GridLocation lhs, in GridLocation rhs) => ReferenceEquals(lhs, rhs) || (lhs is not null && rhs is not null && lhs.x == rhs.x && lhs.y == rhs.y);
        public static bool operator !=(in GridLocation lhs, in GridLocation rhs) => !(lhs == rhs);

        public static GridLocation Clamp(in GridLocation value, in GridLocation min, in GridLocation max)
        {
            return new GridLocation(GeneralMath.Clamp(value.x, min.x, max.x), GeneralMath.Clamp(value.y, min.y, max.y));
        }

        /// <summary>
        /// Treats the location as a size: (4,3) gives 12.
        /// </summary>
        public int Area() => x * y;

        /// <summary>
        /// Results lie in 0..x-1 and 0..y-1 because the integer Random.Range excludes its maximum.
        /// </summary>
        public GridLocation RandomWithin() => new(Random.Range(0, x), Random.Range(0, y));

        public override int GetHashCode()
        {
            // Swapping the halves of y's hash keeps (1,2) and (2,1) in different buckets.
            return x.GetHashCode() ^ Rotate(y.GetHashCode());
        }

        public static int Rotate(int value)
        {
            return (value << 16) | (value >> 16);
        }

        public override string ToString() => $"({x},{y})";
    }
}
