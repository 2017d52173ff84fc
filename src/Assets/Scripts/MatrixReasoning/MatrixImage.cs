using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    // One cell of a matrix or answer panel: its frame (coloured to show selection) and the picture in it.
    public class MatrixImage : MonoBehaviour
    {
        public Image background;
        public Image image;
    }
}
