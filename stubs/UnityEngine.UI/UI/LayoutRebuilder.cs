// Stand-in for UnityEngine.UI.LayoutRebuilder (uGUI package).
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        // The stand-in's RectTransform computes every rect when it is read, so there is no pending layout to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
