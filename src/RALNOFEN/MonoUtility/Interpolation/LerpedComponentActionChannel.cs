using System;
using UnityEngine;

namespace RALNOFEN.MonoUtility.Interpolation
{
    /// <summary>
    /// Runs timed actions on a component of its GameObject, one run at a time: each frame the lerp
    /// action gets the fraction of the duration done and the continuous action the current time.
    /// </summary>
    public class LerpedComponentActionChannel<T> : MonoBehaviour
        where T : Component
    {
        private LerpRun<T> run;

        /// <summary>
        /// Starts a run of <paramref name="duration"/> seconds on the GameObject's <typeparamref name="T"/>;
        /// a run still going is interrupted first.
        /// </summary>
        public void Activate(float duration, ILerpAction<T> lerpAction, IContinuousAction<T> continuousAction = null,
            Action<T> finishedCallback = null, Action<T> interruptedCallback = null)
        {
            Reset();
            T target = GetComponent<T>();
            if (target == null)
            {
                throw new InvalidOperationException($"{name} has no {typeof(T).Name} to act on.");
            }

            run = new LerpRun<T>(target, duration, lerpAction, continuousAction, finishedCallback, interruptedCallback);
        }

        /// <summary>Stops the run in progress, if any, calling its interrupted callback.</summary>
        public void Reset()
        {
            LerpRun<T> stopped = run;
            run = null;
            stopped?.Interrupt();
        }

        private void Update()
        {
            if (run != null && !run.Step())
            {
                run = null;
            }
        }
    }
}
