using UnityEngine;

namespace ZENTANOR
{
    /// <summary>
    /// The interface sets no precedence between ease and curve; each implementation chooses.
    /// </summary>
    public interface ITransitionParams
    {
        /// <summary>
        /// The duration of the transition.
        /// </summary>
        float duration { get; set; }

        /// <summary>
        /// The delay before the transition starts.
        /// </summary>
        float delay { get; set; }

        /// <summary>
        /// The ease curve of the transition.
        /// </summary>
        TransitionEasing.Ease ease { get; set; }

        /// <summary>
        /// A custom ease curve of the transition.
        /// </summary>
        AnimationCurve curve { get; set; }
    }
}
