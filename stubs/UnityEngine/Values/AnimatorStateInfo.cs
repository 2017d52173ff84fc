// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine): the state an Animator is playing; normalizedTime counts plays of the state (1 = played once).
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly int stateHash;
        private readonly float stateTime;

        internal AnimatorStateInfo(int shortNameHash, float normalizedTime)
        {
            stateHash = shortNameHash;
            stateTime = normalizedTime;
        }

        public int shortNameHash => stateHash;
        public float normalizedTime => stateTime;
    }
}
