/*
 * Visual stimulus click channel whose pre-click hook is overridden with an empty body.
 */
using RALNOFEN.MonoUtility.Interaction;
using RALNOFEN.Study;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GaborFunctions
{
    public class LoggingStimulusClickEvent : VisualStimulusClickEvent
    {
        protected override void OnClickPreCallback(PointerEventData eventData)
        {
        }
    }
}
