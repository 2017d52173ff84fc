// Stand-in for UnityEngine.CanvasGroup (Unity engine): fades a UI subtree and decides whether it takes pointer input.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }
}
