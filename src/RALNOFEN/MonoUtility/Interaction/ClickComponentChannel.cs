using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RALNOFEN.MonoUtility.Interaction
{
    /// <summary>
    /// Passes pointer clicks on its GameObject to <see cref="ClickCallback"/> together with the
    /// GameObject's <typeparamref name="T"/>. Subclasses can act on a click first in
    /// <see cref="OnClickPreCallback"/>.
    /// </summary>
    public class ClickComponentChannel<T> : MonoBehaviour, IPointerClickHandler
        where T : Component
    {
        public Action<T> ClickCallback { get; set; }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClickPreCallback(eventData);
            ClickCallback?.Invoke(GetComponent<T>());
        }

        /// <summary>Runs on each click before the callback; does nothing unless overridden.</summary>
        protected virtual void OnClickPreCallback(PointerEventData eventData)
        {
        }
    }
}
