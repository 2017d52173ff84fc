/*
 * Scene references the intro view uses: the task container it hides, the start button and the
 * canvas.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PasatPlusTraining
{
	public class PasatPlusTrainingIntroElements : MonoBehaviour {

        public GameObject taskContainer;
        public Button bntStart;
        public GameObject canvas;
	}
}
