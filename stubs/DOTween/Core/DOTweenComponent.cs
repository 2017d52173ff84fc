// Stand-in for DG.Tweening.Core.DOTweenComponent (DOTween): the component on DOTween's hidden object whose
// Update advances every live tween by Time.deltaTime (simulated time).
using UnityEngine;

namespace DG.Tweening.Core
{
    public class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime);
        }
    }
}
