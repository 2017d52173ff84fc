using UnityEngine;

namespace ZENTANOR
{
    /// <summary>
    /// Transition parameters attached to an element's object; they take precedence over
    /// the parameters passed when the element is applied.
    /// </summary>
    public class MonoTransitionParams : MonoBehaviour, ITransitionParams
    {
        [SerializeField]
        private float m_Duration = 0.33f;

        [SerializeField]
        private float m_Delay;

        [SerializeField]
        private TransitionEasing.Ease m_Ease = TransitionEasing.Ease.Linear;

        [SerializeField]
        private AnimationCurve m_Curve;

        public float duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }

        public float delay
        {
            get { return m_Delay; }
            set { m_Delay = value; }
        }

        public TransitionEasing.Ease ease
        {
            get { return m_Ease; }
            set { m_Ease = value; }
        }

        public AnimationCurve curve
        {
            get { return m_Curve; }
            set { m_Curve = value; }
        }
    }
}
