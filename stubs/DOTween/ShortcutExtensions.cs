// Stand-in for DG.Tweening.ShortcutExtensions (DOTween): the DO* shortcuts that tween a Transform or a Camera.
// Snapping rounds each tweened value to a whole number.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new ValueTweener<Vector3>(target, () => target.position, v => target.position = v, endValue, duration,
                snapping ? (Func<Vector3, Vector3, float, Vector3>)LerpSnapped : Lerp);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new ValueTweener<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue,
                duration, snapping ? (Func<Vector3, Vector3, float, Vector3>)LerpSnapped : Lerp);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new ValueTweener<float>(target, () => target.localPosition.x,
                x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z),
                endValue, duration, snapping ? (Func<float, float, float, float>)LerpSnapped : Lerp);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new ValueTweener<float>(target, () => target.localPosition.y,
                y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z),
                endValue, duration, snapping ? (Func<float, float, float, float>)LerpSnapped : Lerp);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, endValue,
                duration, Lerp);
        }

        // Tweens the local Euler angles; RotateMode.Fast turns each axis by at most 180 degrees.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration,
            RotateMode mode = RotateMode.Fast)
        {
            return new ValueTweener<Vector3>(target, () => target.localEulerAngles, v => target.localEulerAngles = v,
                endValue, duration, mode == RotateMode.Fast ? (Func<Vector3, Vector3, float, Vector3>)LerpAngles : Lerp);
        }

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.fieldOfView, v => target.fieldOfView = v, endValue,
                duration, Lerp);
        }

        private static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        private static float LerpSnapped(float a, float b, float t)
        {
            return (float)Math.Round(Lerp(a, b, t));
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
        }

        private static Vector3 LerpSnapped(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(LerpSnapped(a.x, b.x, t), LerpSnapped(a.y, b.y, t), LerpSnapped(a.z, b.z, t));
        }

        private static Vector3 LerpAngles(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + ShortTurn(a.x, b.x) * t, a.y + ShortTurn(a.y, b.y) * t, a.z + ShortTurn(a.z, b.z) * t);
        }

        // The signed turn from one angle to another, in (-180, 180].
        private static float ShortTurn(float from, float to)
        {
            float turn = (to - from) % 360f;
            if (turn > 180f)
            {
                turn -= 360f;
            }
            else if (turn <= -180f)
            {
                turn += 360f;
            }
            return turn;
        }
    }
}
