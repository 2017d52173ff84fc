/*
 * Manages one row of image slots as child GameObjects, kept in imageSlots in child order.
 * PrepareSlots grows or shrinks the row to a requested count, creating either instantiated button
 * prefabs or plain image slots. SetImage assigns sprites by index, and the button methods pass
 * indices, selection and practice highlights to each slot's MatrixReasoningButton.
 */
using RALNOFEN.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    public class MatrixRow : MonoBehaviour
    {
        private List<GameObject> imageSlots = new List<GameObject>();

        private readonly Color bgColor = new Color(0.5f, 0.5f, 0.5f, 1f);

        /// <summary>
        /// Both kinds end with a MatrixImage on a grey background. The plain kind builds its own
        /// background Image on the slot, plus a child image stretched to the slot's full size by
        /// anchors 0 to 1 and zero offsets.
        /// </summary>
        GameObject BuildNewItem(bool buttonSlots, GameObject matrixButtonPrefab)
        {
            GameObject newSlot;

            if (buttonSlots)
            {
                newSlot = Instantiate(matrixButtonPrefab);
                newSlot.transform.SetParent(this.transform);
                newSlot.transform.localScale = new Vector3(1f, 1f, 1f);
                newSlot.GetComponent<MatrixImage>().background.color = bgColor;
            }
            else
            {
                newSlot = new GameObject("item");
                var rect = newSlot.AddComponent<RectTransform>();
                newSlot.transform.SetParent(this.transform);
                newSlot.transform.localScale = new Vector3(1f, 1f, 1f);

                var matImg = newSlot.AddComponent<MatrixImage>();

                matImg.background = newSlot.AddComponent<Image>();

                var selImg = new GameObject("Matrix Image Container");
                matImg.image = selImg.AddComponent<Image>();

                var matImgPanelRT = selImg.GetComponent<RectTransform>();
                matImgPanelRT.anchorMin = new Vector2(0, 0);
                matImgPanelRT.anchorMax = new Vector2(1, 1);

                matImgPanelRT.SetParent(newSlot.transform, false);
                newSlot.transform.localScale = new Vector3(1f, 1f, 1f);

                matImgPanelRT.offsetMin = new Vector2(0f, 0f);
                matImgPanelRT.offsetMax = new Vector2(0f, 0f);

                matImg.background.color = bgColor;
            }
            return newSlot;
        }

        /// <summary>
        /// Only the count is compared, so existing slots are kept as they are. New slots are named
        /// from id and index, e.g. id 2 and slot 3 give Image23.
        /// </summary>
        public void PrepareSlots(int id, int slotCount, bool buttonSlots, GameObject matrixButtonPrefab)
        {
            int change = slotCount - imageSlots.Count;
            if (change == 0)
            {
                // No change in the item count.
                return;
            }
            if (change > 0)
            {
                // We need to add slots.
                for (int i = imageSlots.Count; i < slotCount; i++)
                {
                    var newItem = BuildNewItem(buttonSlots, matrixButtonPrefab);
                    newItem.name = $"Image{id}{i}";
                    imageSlots.Add(newItem);
                }
            }
            else
            {
                // We need to remove slots.
                int itemCount = 0;
                // Walks children in order and destroys those past slotCount, which assumes child
                // order matches imageSlots order. Destroy takes effect at the end of the frame, so
                // the children stay in the transform during this loop.
                foreach (Transform child in this.gameObject.transform)
                {
                    ++itemCount;
                    if (itemCount > slotCount)
                    {
                        imageSlots.Remove(child.gameObject);
                        Destroy(child.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// An out-of-range slot only logs an error. Each sprite is drawn as a simple image
        /// stretched to the slot, without preserving aspect.
        /// </summary>
        public void SetImage(int slot, Sprite image)
        {
            if (slot < imageSlots.Count)
            {
                imageSlots[slot].GetComponent<MatrixImage>().image.sprite = image;
                imageSlots[slot].GetComponent<MatrixImage>().image.type = Image.Type.Simple;
                imageSlots[slot].GetComponent<MatrixImage>().image.preserveAspect = false;
            }
            else
                Debug.LogError($"Requested slot out of bounds. Slot: {slot} / {imageSlots.Count - 1}");

        }
        /// <summary>
        /// Numbers this row's buttons consecutively from startingIndex and returns the next free
        /// index for the following row: 4 slots starting at 4 take 4 to 7 and return 8. A slot
        /// without a button stops numbering and returns that slot's index.
        /// </summary>
        public int SetUpButtons(MatrixReasoningEngine engine, int startingIndex)
        {
            for (int i = 0; i < imageSlots.Count; ++i)
            {
                var button = imageSlots[i].GetComponent<MatrixReasoningButton>();
                if (button == null)
                {
                    Debug.LogError("Button not found!");
                    return startingIndex + i;
                }
                button.SetupButtons(engine, startingIndex + i);

            }

            return startingIndex + imageSlots.Count;
        }

        /// <summary>
        /// Stops at the first slot without a button, leaving later slots unchanged;
        /// PracticeHighlight below does the same.
        /// </summary>
        public void UpdateSelection(int selectionIndex)
        {
            foreach (var image in imageSlots)
            {
                var button = image.GetComponent<MatrixReasoningButton>();
                if (button == null)
                {
                    Debug.LogError("Button not found!");
                    return;
                }
                button.UpdateSelection(selectionIndex);
            }
        }

        public void PracticeHighlight(int correctIndex, int wrongIndex)
        {
            foreach (var image in imageSlots)
            {
                var button = image.GetComponent<MatrixReasoningButton>();
                if (button == null)
                {
                    Debug.LogError("Button not found!");
                    return;
                }
                button.PracticeHighlight(correctIndex, wrongIndex);
            }
        }
    }
}
