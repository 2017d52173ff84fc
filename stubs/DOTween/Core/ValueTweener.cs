// Part of the DOTween stand-in (DG.Tweening.Core): a tweener that reads its start value through a getter, writes
// each eased value through a setter, and interpolates with the given function (unclamped, for Back and Elastic).
using System;

namespace DG.Tweening.Core
{
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly T endValue;
        private readonly Func<T, T, float, T> interpolate;
        private T startValue;

        internal ValueTweener(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> interpolate)
            : base(target, duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.interpolate = interpolate;
        }

        internal override void Startup()
        {
            startValue = getter();
        }

        internal override void Apply(float easedPosition)
        {
            setter(interpolate(startValue, endValue, easedPosition));
        }

        // The exact end value, passed through the interpolation so that snapping still applies.
        internal override void ApplyEnd()
        {
            setter(interpolate(endValue, endValue, 1f));
        }
    }
}
