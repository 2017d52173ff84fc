// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine): the state an Animator is playing; normalizedTime counts plays of the state (1 = played once).
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly float stateTime;

        internal AnimatorStateInfo(float normalizedTime)
        {
            stateTime = normalizedTime;
        }

        public float normalizedTime => stateTime;
    }
}
