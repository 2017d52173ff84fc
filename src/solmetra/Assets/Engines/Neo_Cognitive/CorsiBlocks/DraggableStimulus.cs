/*
 * Moves a UI stimulus by the pointer's delta while it is dragged, and snaps it back to where the
 * drag began on release, whether or not a drop target took it. CancelDrag does the same snap-back
 * from outside and does nothing when no drag is under way.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Cognitive.CorsiBlocks
{
    // The distractor's dog or monkey, dragged to its bone or banana; it goes back where it started when let go.
    public class DraggableStimulus : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private Image stimulusImage;

        private Vector3 homePosition;
        private bool dragging;

        public bool IsDog { get; set; }

        public void SetStimulusSprite(Sprite sprite)
        {
            stimulusImage.sprite = sprite;
        }

        public void CancelDrag()
        {
            if (dragging)
            {
                dragging = false;
                transform.localPosition = homePosition;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // The home point is saved at each drag start, so it follows wherever the object rests
            // at that moment.
            homePosition = transform.localPosition;
            dragging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                transform.localPosition += (Vector3)eventData.delta;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            CancelDrag();
        }
    }
}
