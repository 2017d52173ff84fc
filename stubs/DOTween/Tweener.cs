// Stand-in for DG.Tweening.Tweener (DOTween): a tween of one value. DOTween's TweenerCore<T1, T2, TPlugOptions>
// return types, which src never names, collapse into this class.
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal Tweener(Object target, float duration)
            : base(target, duration)
        {
        }
    }
}
