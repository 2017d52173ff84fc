// Stand-in for UnityEngine.UI.VerticalLayoutGroup (uGUI package): lays children out in a column (settings only here).
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
