/*
 * Shows the intro screen. Present hides the task container and wires the start button. A tap runs
 * the stored callback and then Dismiss, which unhooks the button, removes the canvas's
 * GraphicRaycaster, restores the task container and deactivates this object.
 */
using System;
using ZENTANOR;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusTrainingIntroView : MonoBehaviour {

        public PasatPlusTrainingIntroElements elements;

        private Action _presentDone;

        public void Present(Action presentDone)
        {
            _presentDone = presentDone;
            elements.taskContainer.SetActive(false);
            AddListeners();
        }

        public void Dismiss()
        {
            _presentDone = null;
            RemoveListeners();
            GraphicRaycaster gr = elements.canvas.GetComponent<GraphicRaycaster>();
            if (gr != null)
            {
                Destroy(elements.canvas.GetComponent(gr.GetType()));
            }
            elements.taskContainer.SetActive(true);
            gameObject.SetActive(false);
        }

        private void AddListeners()
        {
            // Clearing first keeps repeated Present calls from stacking duplicate tap handlers.
            RemoveListeners();
            elements.bntStart.onClick.AddListener(TappedStart);
        }

        private void RemoveListeners()
        {
            elements.bntStart.onClick.RemoveAllListeners();
        }

        private void TappedStart()
        {
            // The callback must run before Dismiss, because Dismiss nulls it.
            _presentDone?.Invoke();
            Dismiss();
        }
	}
}
