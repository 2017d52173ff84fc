/*
 * Scene component exposing the tutorial's message text and done button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace KnowledgeBuilder
{
    public class KBTutorialViewElements : MonoBehaviour
    {
        public TMP_Text tutMsg;
        public Button btnDone;
    }

}
