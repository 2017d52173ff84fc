// Stand-in for DG.Tweening.RotateMode (DOTween): Fast turns each axis the short way round; FastBeyond360 goes
// the full way to the end angles. DOTween's axis-add modes are left out.
namespace DG.Tweening
{
    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }
}
