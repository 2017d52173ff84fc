// Part of the DOTween stand-in (DG.Tweening.Core): keeps the live tweens and advances them once a frame from
// DOTweenComponent, which it creates on a hidden "[DOTween]" object with the first tween (and again after a reset
// of the simulated world has destroyed that object).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenManager
    {
        private static readonly List<Tween> ActiveTweens = new List<Tween>();
        private static DOTweenComponent runner;

        internal static void Add(Tween tween)
        {
            if (runner == null)
            {
                // Nothing but a reset of the whole world destroys the runner; the tweens it ran went with that world.
                ActiveTweens.Clear();
                runner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            }
            ActiveTweens.Add(tween);
        }

        // Tweens created by a completion callback start on the next update.
        internal static void Update(float deltaTime)
        {
            Tween[] tweens = ActiveTweens.ToArray();
            foreach (Tween tween in tweens)
            {
                if (!tween.Advance(deltaTime))
                {
                    ActiveTweens.Remove(tween);
                }
            }
        }
    }
}
