// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup (uGUI package): spacing and child sizing settings,
// with Unity's defaults (children controlled and expanded).
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public bool childControlWidth { get; set; } = true;

        public bool childControlHeight { get; set; } = true;

        public bool childForceExpandWidth { get; set; } = true;

        public bool childForceExpandHeight { get; set; } = true;
    }
}
