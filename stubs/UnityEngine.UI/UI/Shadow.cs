// Stand-in for UnityEngine.UI.Shadow (uGUI package): a mesh effect that draws a shadow; nothing is drawn here,
// callers only find it and switch it on and off.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
    }
}
