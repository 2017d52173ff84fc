/*
 * Holds one timed run for a lerp channel. The constructor records the start time and initializes
 * both actions. The channel's Update then calls Step each frame until it returns false, and drops
 * the run. Interrupt is called instead when the channel replaces or resets a run it still holds.
 * Either action and either callback may be null, and each null one is skipped.
 */
using System;
using UnityEngine;

namespace RALNOFEN.MonoUtility.Interpolation
{
    /// <summary>
    /// One timed run of a lerp action and a continuous action on a target, shared by the lerp channels.
    /// </summary>
    internal sealed class LerpRun<T>
    {
        private readonly T target;
        private readonly float duration;
        private readonly float startTime;
        private readonly ILerpAction<T> lerpAction;
        private readonly IContinuousAction<T> continuousAction;
        private readonly Action<T> finishedCallback;
        private readonly Action<T> interruptedCallback;

        public LerpRun(T target, float duration, ILerpAction<T> lerpAction, IContinuousAction<T> continuousAction,
            Action<T> finishedCallback, Action<T> interruptedCallback)
        {
            this.target = target;
            this.duration = duration;
            this.lerpAction = lerpAction;
            this.continuousAction = continuousAction;
            this.finishedCallback = finishedCallback;
            this.interruptedCallback = interruptedCallback;

            // Time.time is read once, and every later fraction is measured from this moment.
            startTime = Time.time;
            lerpAction?.Initialize(target);
            continuousAction?.Initialize(target, startTime);
        }

        /// <summary>Advances the run to the current time; returns false once it has finished.</summary>
        public bool Step()
        {
            float now = Time.time;
            // A zero or negative duration gives t = 1, so the run finishes on its first Step
            // without dividing by zero. With duration 2 and 0.5 s elapsed, t = 0.25.
            float t = duration > 0f ? (now - startTime) / duration : 1f;
            if (t >= 1f)
            {
                // An overshooting frame (say t = 1.07) still passes exactly 1, so the lerp ends on
                // its end value.
                lerpAction?.CallAction(1f);
                continuousAction?.CallAction(now);
                // Only a run that reaches its end gets this call; the channels drop it right
                // after, so a later Interrupt never reaches it.
                finishedCallback?.Invoke(target);
                return false;
            }

            lerpAction?.CallAction(t);
            continuousAction?.CallAction(now);
            return true;
        }

        public void Interrupt()
        {
            interruptedCallback?.Invoke(target);
        }
    }
}
