/*
 * Scene references for the feedback panel, plus helpers that add or remove the GraphicRaycaster
 * that lets the canvas receive pointer input.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PasatPlusTraining {

    using TMPro;

    public class TutorialFeedbackViewElements : MonoBehaviour{

        public Button button;
        public TMP_Text buttonLabel;
        public TMP_Text lblExplanation;

        public GameObject stimulusContainer;
        public GameObject responderContainer;

        public Canvas canvas;

        public void AddCanvasRaycaster(){
            // Adds a new raycaster on every call, while RemoveCanvasRaycaster destroys only the
            // one GetComponent finds.
            canvas.gameObject.AddComponent<GraphicRaycaster>();            
        }
        public void RemoveCanvasRaycaster() {
            Destroy( canvas.gameObject.GetComponent<GraphicRaycaster>() );
        }

    }
}
