/*
 * Adds answer slots to a container and scrolls the row horizontally toward a target, given as a
 * normalized position from 0 (first slot) to 1 (last); Update eases toward it each frame, but only
 * while inputActive is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxtaVo
{
    /// <summary>
    /// The row of answer slots: makes one slot a target and, while input is active, scrolls toward the slot being filled.
    /// </summary>
    public class RunningSpanScrollView : MonoBehaviour
    {
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private GameObject inputSlot;
        [SerializeField] private float scrollSpeed = 5f;

        public bool inputActive;

        private float targetPosition;

        public void LoadInputObjects(GameObject container, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Instantiate(inputSlot, container.transform);
            }
            SlerpToBeginning();
        }

        public void SlerpToBeginning()
        {
            targetPosition = 0f;
        }

        public void SlerpToNextInput(int index, int count)
        {
            // Slot index over the last index: with 5 slots, slot 2 gives 2 / 4 = 0.5; a single
            // slot stays at 0.
            targetPosition = count > 1 ? Mathf.Clamp01(index / (float)(count - 1)) : 0f;
        }

        private void Update()
        {
            if (!inputActive)
            {
                return;
            }
            Vector2 position = scrollRect.normalizedPosition;
            // Moves scrollSpeed times deltaTime of the remaining distance, capped at all of it so
            // a long frame lands on the target rather than overshooting.
            position.x += (targetPosition - position.x) * Mathf.Clamp01(scrollSpeed * Time.deltaTime);
            scrollRect.normalizedPosition = position;
        }
    }
}
