using System;
using UnityEngine;

namespace RALNOFEN.MonoUtility.Interpolation
{
    /// <summary>
    /// Runs timed actions on its own GameObject, one run at a time: each frame the lerp action gets
    /// the fraction of the duration done and the continuous action the current time.
    /// </summary>
    public class LerpGameObjectChannel : MonoBehaviour
    {
        private LerpRun<GameObject> run;

        /// <summary>Starts a run of <paramref name="duration"/> seconds; a run still going is interrupted first.</summary>
        public void Activate(float duration, ILerpAction<GameObject> lerpAction, IContinuousAction<GameObject> continuousAction = null,
            Action<GameObject> finishedCallback = null, Action<GameObject> interruptedCallback = null)
        {
            LerpRun<GameObject> stopped = run;
            run = null;
            stopped?.Interrupt();

            run = new LerpRun<GameObject>(gameObject, duration, lerpAction, continuousAction, finishedCallback, interruptedCallback);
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
