/*
 * Plain data holder pairing tween duration and delay with a DOTween ease.
 */
namespace PasatPlusTraining {
    public class TweenParams {
        public float duration;
        public float delay;
        public DG.Tweening.Ease ease;
    }    
}
