// Stand-in for DG.Tweening.Core.Easing.EaseManager (DOTween): the eased position (0 at the start, 1 at the end)
// for a linear position t in [0, 1], after Robert Penner's easing equations. Back uses overshoot 1.70158;
// Elastic uses amplitude 1 and period 0.3 (0.45 for InOut).
using System;

namespace DG.Tweening.Core
{
    internal static class EaseManager
    {
        private const double Overshoot = 1.70158;
        private const double HalfPi = Math.PI / 2;

        /// <summary>
        /// Unlike DOTween's EaseManager.Evaluate, which takes the elapsed time, the duration, a
        /// custom ease function and a per-tween overshoot or amplitude and period, this stub takes
        /// only the ease and an already normalized position. Custom ease functions and per-tween
        /// ease settings therefore have no effect here.
        /// </summary>
        internal static float Evaluate(Ease ease, float position)
        {
            double t = position;
            switch (ease)
            {
                case Ease.Linear:
                    return position;
                case Ease.InSine:
                    return (float)(1 - Math.Cos(t * HalfPi));
                case Ease.OutSine:
                    return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine:
                    return (float)(-0.5 * (Math.Cos(Math.PI * t) - 1));
                case Ease.InQuad:
                    return (float)In(t, 2);
                case Ease.InOutQuad:
                    return (float)InOut(t, 2);
                case Ease.InCubic:
                    return (float)In(t, 3);
                case Ease.OutCubic:
                    return (float)Out(t, 3);
                case Ease.InOutCubic:
                    return (float)InOut(t, 3);
                case Ease.InQuart:
                    return (float)In(t, 4);
                case Ease.OutQuart:
                    return (float)Out(t, 4);
                case Ease.InOutQuart:
                    return (float)InOut(t, 4);
                case Ease.InQuint:
                    return (float)In(t, 5);
                case Ease.OutQuint:
                    return (float)Out(t, 5);
                case Ease.InOutQuint:
                    return (float)InOut(t, 5);
                case Ease.InExpo:
                    return t <= 0 ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo:
                    return t >= 1 ? 1f : (float)(1 - Math.Pow(2, -10 * t));
                case Ease.InOutExpo:
                    if (t <= 0 || t >= 1)
                    {
                        return t <= 0 ? 0f : 1f;
                    }
                    return t < 0.5
                        ? (float)(0.5 * Math.Pow(2, 20 * t - 10))
                        : (float)(1 - 0.5 * Math.Pow(2, -20 * t + 10));
                case Ease.InCirc:
                    return (float)(1 - Math.Sqrt(1 - t * t));
                case Ease.OutCirc:
                    return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5
                        ? (float)((1 - Math.Sqrt(1 - 4 * t * t)) / 2)
                        : (float)((Math.Sqrt(1 - (2 * t - 2) * (2 * t - 2)) + 1) / 2);
                case Ease.InElastic:
                    return (float)InElastic(t, 0.3);
                case Ease.OutElastic:
                    return (float)(1 - InElastic(1 - t, 0.3));
                case Ease.InOutElastic:
                    return t < 0.5
                        ? (float)(InElastic(2 * t, 0.45) / 2)
                        : (float)(1 - InElastic(2 - 2 * t, 0.45) / 2);
                case Ease.InBack:
                    return (float)InBack(t, Overshoot);
                case Ease.OutBack:
                    return (float)(1 - InBack(1 - t, Overshoot));
                case Ease.InOutBack:
                    return t < 0.5
                        ? (float)(InBack(2 * t, Overshoot * 1.525) / 2)
                        : (float)(1 - InBack(2 - 2 * t, Overshoot * 1.525) / 2);
                case Ease.InBounce:
                    return (float)(1 - OutBounce(1 - t));
                case Ease.OutBounce:
                    return (float)OutBounce(t);
                case Ease.InOutBounce:
                    return t < 0.5
                        ? (float)((1 - OutBounce(1 - 2 * t)) / 2)
                        : (float)(OutBounce(2 * t - 1) / 2 + 0.5);
                default:
                    // OutQuad, and Unset (DOTween's default ease).
                    return (float)Out(t, 2);
            }
        }

        private static double In(double t, int power)
        {
            return Math.Pow(t, power);
        }

        private static double Out(double t, int power)
        {
            return 1 - Math.Pow(1 - t, power);
        }

        private static double InOut(double t, int power)
        {
            return t < 0.5 ? In(2 * t, power) / 2 : 1 - In(2 - 2 * t, power) / 2;
        }

        private static double InBack(double t, double overshoot)
        {
            return t * t * ((overshoot + 1) * t - overshoot);
        }

        private static double InElastic(double t, double period)
        {
            if (t <= 0 || t >= 1)
            {
                return t <= 0 ? 0 : 1;
            }
            double shift = period / 4;
            return -Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1 - shift) * 2 * Math.PI / period);
        }

        private static double OutBounce(double t)
        {
            if (t < 1 / 2.75)
            {
                return 7.5625 * t * t;
            }
            if (t < 2 / 2.75)
            {
                t -= 1.5 / 2.75;
                return 7.5625 * t * t + 0.75;
            }
            if (t < 2.5 / 2.75)
            {
                t -= 2.25 / 2.75;
                return 7.5625 * t * t + 0.9375;
            }
            t -= 2.625 / 2.75;
            return 7.5625 * t * t + 0.984375;
        }
    }
}
