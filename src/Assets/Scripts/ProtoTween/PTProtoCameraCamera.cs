using UnityEngine;

namespace ZENTANOR
{
    /// <summary>
    /// A camera pose for <see cref="PTProtoCamera"/>: its position and field of view.
    /// </summary>
    public class PTProtoCameraCamera : MonoBehaviour
    {
        public float fov = 60f;
    }
}
