// Stand-in for UnityEngine.UI.MaskableGraphic (uGUI package): a Graphic that masks may clip; no masks are used here.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
