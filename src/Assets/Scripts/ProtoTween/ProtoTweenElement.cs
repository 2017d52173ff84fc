using System;
using UnityEngine;

namespace ZENTANOR
{
    /// <summary>
    /// An element that tweens its target when applied, and calls back once every tween it started has finished.
    /// </summary>
    public abstract class ProtoTweenElement : ProtoElement
    {
        public string id;

        public Transform target;

        private int _runningTweens;

        protected override void DoApply(ITransitionParams transitionParams, Action<ProtoElement> done = null)
        {
            StartTween(transitionParams, done);
        }

        /// <summary>
        /// Starts the tweens (or sets the end state at once when there is no duration) and calls ApplyDone when finished.
        /// </summary>
        protected abstract void StartTween(ITransitionParams transitionParams, Action<ProtoElement> done = null);

        /// <summary>
        /// Sets how many tweens must call <see cref="AllTweensDone"/> before the element is done.
        /// </summary>
        protected void TrackTweenCount(int count)
        {
            _runningTweens = count;
        }

        /// <summary>
        /// Called as each tracked tween completes; the last one finishes the element.
        /// </summary>
        protected void AllTweensDone(Action<ProtoElement> done = null)
        {
            _runningTweens--;
            if (_runningTweens > 0)
            {
                return;
            }
            _runningTweens = 0;
            ApplyDone(done);
        }

        protected DG.Tweening.Ease DGEase(TransitionEasing.Ease ease)
        {
            DG.Tweening.Ease dgEase;
            if (Enum.TryParse(ease.ToString(), out dgEase))
            {
                return dgEase;
            }
            return DG.Tweening.Ease.Linear;
        }
    }
}
