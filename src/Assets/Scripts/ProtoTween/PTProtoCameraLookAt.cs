using UnityEngine;

namespace ZENTANOR
{
    /// <summary>
    /// The point that <see cref="PTProtoCamera"/> moves the camera's look-at target to.
    /// </summary>
    public class PTProtoCameraLookAt : MonoBehaviour
    {
    }
}
