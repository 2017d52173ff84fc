using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    // An answer choice: a tap reports its index to the engine; its frame shows whether it is selected, and in
    // practice whether it was the right or the wrong answer.
    public class MatrixReasoningButton : MonoBehaviour
    {
        private static readonly Color normalColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        private static readonly Color selectedColor = new Color(0.07f, 0.58f, 0.85f, 1f);
        private static readonly Color correctColor = new Color(0.2f, 0.8f, 0.2f, 1f);
        private static readonly Color wrongColor = new Color(0.9f, 0.2f, 0.2f, 1f);

        private int index;

        public void SetupButtons(MatrixReasoningEngine engine, int buttonIndex)
        {
            index = buttonIndex;
            Button button = GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => engine.MatrixButtonClicked(index));
        }

        public void UpdateSelection(int selectionIndex)
        {
            GetComponent<MatrixImage>().background.color = selectionIndex == index ? selectedColor : normalColor;
        }

        // wrongIndex is -1 when the answer given was right.
        public void PracticeHighlight(int correctIndex, int wrongIndex)
        {
            Color color = normalColor;
            if (index == correctIndex)
            {
                color = correctColor;
            }
            else if (index == wrongIndex)
            {
                color = wrongColor;
            }
            GetComponent<MatrixImage>().background.color = color;
        }
    }
}
