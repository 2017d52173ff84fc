using UnityEngine;
using UnityEngine.EventSystems;

namespace RALNOFEN.MonoUtility.Interaction
{
    /// <summary>
    /// Passes pointer clicks on its GameObject to <see cref="OnClickPreCallback"/>, where subclasses act on them.
    /// </summary>
    public class ClickComponentChannel<T> : MonoBehaviour, IPointerClickHandler
        where T : Component
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            OnClickPreCallback(eventData);
        }

        /// <summary>Runs on each click; does nothing unless overridden.</summary>
        protected virtual void OnClickPreCallback(PointerEventData eventData)
        {
        }
    }
}
