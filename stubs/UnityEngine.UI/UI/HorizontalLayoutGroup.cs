// Stand-in for UnityEngine.UI.HorizontalLayoutGroup (uGUI package): lays children out in a row (settings only here).
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
