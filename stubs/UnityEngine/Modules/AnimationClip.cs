// Stand-in for UnityEngine.AnimationClip (Unity engine): an animation asset; scripts wait for its length. Clips are not
// authored here, so every clip lasts one second, the same time an Animator state takes to play once.
namespace UnityEngine
{
    public class AnimationClip : Motion
    {
        public AnimationClip()
        {
        }

        public float length => 1f;
    }
}
