/*
 * Contour segment that gives a Unity Vector2 position and tangent at parameter t.
 */
using UnityEngine;

namespace Vision
{
    public interface ISubContour
    {
        bool IsClosed { get; }

        Vector2 GetPosition(float t);

        Vector2 GetTangent(float t);
    }
}
