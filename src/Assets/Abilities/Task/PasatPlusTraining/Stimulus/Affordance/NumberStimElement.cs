using TMPro;
using UnityEngine;

namespace ZENTANOR
{
    /// <summary>
    /// A number or operator shown in the equation: its label is the text on screen.
    /// </summary>
    public class NumberStimElement : MonoBehaviour
    {
        /// <summary>
        /// Set in the Inspector. The equation sequence reads and writes its text directly.
        /// </summary>
        public TMP_Text label;
    }
}
