// Stand-in for DG.Tweening.Tween (DOTween): a running animation on the simulated clock. It starts on the next
// tween update (taking its start value then), eases from start to end over its duration, sets the exact end value
// and calls OnComplete. A tween whose target object has been destroyed is dropped without completing, and one
// whose setter or callback throws is dropped with a warning (DOTween's safe mode).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal Ease easeType = Ease.OutQuad;
        internal TweenCallback onComplete;

        private readonly Object target;
        private readonly float duration;
        private float elapsed;
        private bool started;

        internal Tween(Object target, float duration)
        {
            this.target = target;
            this.duration = duration;
            TweenManager.Add(this);
        }

        // Moves the tween on by deltaTime; false once it has finished or been dropped.
        internal bool Advance(float deltaTime)
        {
            if (!ReferenceEquals(target, null) && target == null)
            {
                return false;
            }
            try
            {
                if (!started)
                {
                    started = true;
                    Startup();
                }
                elapsed += deltaTime;
                if (elapsed < duration)
                {
                    Apply(EaseManager.Evaluate(easeType, elapsed / duration));
                    return true;
                }
                ApplyEnd();
                if (onComplete != null)
                {
                    onComplete();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("DOTween: a tween was stopped by an exception: " + e);
            }
            return false;
        }

        internal abstract void Startup();

        internal abstract void Apply(float easedPosition);

        internal abstract void ApplyEnd();
    }
}
