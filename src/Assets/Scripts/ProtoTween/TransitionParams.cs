using UnityEngine;

namespace ZENTANOR
{
    /// <summary>
    /// Transition parameters held as a plain object.
    /// </summary>
    public class TransitionParams : ITransitionParams
    {
        public float duration { get; set; }

        public float delay { get; set; }

        public TransitionEasing.Ease ease { get; set; }

        public AnimationCurve curve { get; set; }
    }
}
