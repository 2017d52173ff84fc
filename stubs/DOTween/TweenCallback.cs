// Stand-in for DG.Tweening.TweenCallback (DOTween): the callback a tween calls, e.g. on completion.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}
