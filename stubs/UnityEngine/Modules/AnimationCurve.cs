// Stand-in for UnityEngine.AnimationCurve (Unity engine): only held by a property of the app's transition parameters.
namespace UnityEngine
{
    public class AnimationCurve
    {
    }
}
