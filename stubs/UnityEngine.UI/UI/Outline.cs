// Stand-in for UnityEngine.UI.Outline (uGUI package): a Shadow drawn on four sides; callers only find it and
// switch it on and off.
namespace UnityEngine.UI
{
    public class Outline : Shadow
    {
    }
}
