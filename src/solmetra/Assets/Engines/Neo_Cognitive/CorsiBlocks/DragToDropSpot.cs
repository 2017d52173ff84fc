using UnityEngine;
using UnityEngine.EventSystems;

namespace Cognitive.CorsiBlocks
{
    // A bone (for the dog) or banana (for the monkey) of the Corsi distractor: a drop here answers the distractor trial.
    public class DragToDropSpot : MonoBehaviour, IDropHandler
    {
        [SerializeField] private bool isDogSpot;

        public void OnDrop(PointerEventData eventData)
        {
            DraggableStimulus stimulus = eventData.pointerDrag != null ? eventData.pointerDrag.GetComponent<DraggableStimulus>() : null;
            NeoCorsiBlocksEngine engine = GetComponentInParent<NeoCorsiBlocksEngine>();
            if (stimulus == null || engine == null)
            {
                return;
            }
            engine.DistractorCorrectness(stimulus.IsDog == isDogSpot);
            engine.DistractorEnded();
        }
    }
}
