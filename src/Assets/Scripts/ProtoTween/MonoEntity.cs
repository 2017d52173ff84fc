using UnityEngine;

namespace ZENTANOR
{
    /// <summary>
    /// Base of the ZENTANOR scene components.
    /// </summary>
    public class MonoEntity : MonoBehaviour
    {
        /// <summary>
        /// Whether the component takes part: a disabled element finishes at once when applied
        /// and is left out of the lists that groups and sequences collect.
        /// </summary>
        public bool isEnabled
        {
            get { return enabled; }
        }
    }
}
