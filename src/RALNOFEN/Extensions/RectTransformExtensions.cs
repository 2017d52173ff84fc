/*
 * Tests whether one RectTransform's world-space rectangle lies entirely within another's, by
 * checking every child corner against the container's bounds on x and y only.
 */
using UnityEngine;

namespace RALNOFEN.Extensions
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// Whether the child's rectangle lies entirely inside the container's rectangle, compared in world space.
        /// </summary>
        public static bool IsChildFullyVisible(this RectTransform container, RectTransform child)
        {
            var containerCorners = new Vector3[4];
            var childCorners = new Vector3[4];
            container.GetWorldCorners(containerCorners);
            child.GetWorldCorners(childCorners);

            // Corners 0 and 2 from GetWorldCorners are opposite (bottom-left and top-right), and
            // min/max keeps the bounds ordered even when the rectangle is flipped.
            float minX = Mathf.Min(containerCorners[0].x, containerCorners[2].x);
            float maxX = Mathf.Max(containerCorners[0].x, containerCorners[2].x);
            float minY = Mathf.Min(containerCorners[0].y, containerCorners[2].y);
            float maxY = Mathf.Max(containerCorners[0].y, containerCorners[2].y);

            foreach (Vector3 corner in childCorners)
            {
                // The comparisons are strict, so a child corner lying exactly on the container's
                // edge still counts as inside.
                if (corner.x < minX || corner.x > maxX || corner.y < minY || corner.y > maxY)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
