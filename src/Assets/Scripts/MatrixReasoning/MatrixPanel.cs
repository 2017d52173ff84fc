using System.Collections.Generic;
using UnityEngine;

namespace Cognitive.MatrixReasoning
{
    // A grid of cells made of MatrixRows laid side by side: the 3 x 3 problem, or the 4 x 2 answer choices.
    public class MatrixPanel : MonoBehaviour
    {
        private readonly List<MatrixRow> rows = new List<MatrixRow>();

        // The largest square cell that fits rowCount rows across and slotCount cells down the panel.
        public float GetRequestedSize(int rowCount, int slotCount)
        {
            Rect rect = GetComponent<RectTransform>().rect;
            return Mathf.Min(rect.width / rowCount, rect.height / slotCount);
        }

        public void PreparePanel(int rowCount, int slotCount, float size, bool buttonSlots, GameObject matrixButtonPrefab)
        {
            while (rows.Count < rowCount)
            {
                GameObject rowObject = new GameObject("Row" + rows.Count);
                rowObject.AddComponent<RectTransform>();
                rowObject.transform.SetParent(transform, false);
                rows.Add(rowObject.AddComponent<MatrixRow>());
            }
            for (int i = 0; i < rowCount; i++)
            {
                rows[i].PrepareSlots(i, slotCount, buttonSlots, matrixButtonPrefab);
                foreach (Transform slot in rows[i].transform)
                {
                    slot.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
                }
            }
        }

        public void SetImage(int row, int slot, Sprite image)
        {
            rows[row].SetImage(slot, image);
        }

        // Numbers the buttons row by row: row r, slot s of a panel with n slots a row is r * n + s.
        public void SetUpButtons(MatrixReasoningEngine engine)
        {
            int index = 0;
            foreach (MatrixRow row in rows)
            {
                index = row.SetUpButtons(engine, index);
            }
        }

        public void UpdateSelection(int selectionIndex)
        {
            foreach (MatrixRow row in rows)
            {
                row.UpdateSelection(selectionIndex);
            }
        }

        public void PracticeHighlight(int correctIndex, int wrongIndex)
        {
            foreach (MatrixRow row in rows)
            {
                row.PracticeHighlight(correctIndex, wrongIndex);
            }
        }
    }
}
