/*
 * Shows a modal message panel. Present hides the stimulus and responder containers, fills the
 * labels, wires the button and adds a raycaster so the canvas takes clicks. A tap calls done, then
 * Dismiss removes the listener and raycaster, shows the containers again and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace PasatPlusTraining {
    public class TutorialFeedbackView  {

        TutorialFeedbackViewElements _viewElements;
        Action _done;

        public TutorialFeedbackView(TutorialFeedbackViewElements viewElements) {
            _viewElements = viewElements;
        }

        public void Present(string explanationText, string buttonLabel, Action done) {
            _done = done;
            _viewElements.gameObject.SetActive(true);

            _viewElements.stimulusContainer?.SetActive(false);
            _viewElements.responderContainer?.SetActive(false);

            _viewElements.lblExplanation.text = explanationText;
            _viewElements.buttonLabel.text = buttonLabel;

            AddListeners();

            _viewElements.AddCanvasRaycaster();
        }

        public void Dismiss() {
            RemoveListeners();
            _viewElements.RemoveCanvasRaycaster();
            _done = null;

            _viewElements.stimulusContainer?.SetActive(true);
            _viewElements.responderContainer?.SetActive(true);

            _viewElements.gameObject.SetActive(false);
        }

        private void AddListeners(){
            // Clearing first keeps repeated Present calls from stacking TappedButton listeners;
            // RemoveAllListeners removes listeners added from script, not ones set in the
            // inspector.
            RemoveListeners();
            _viewElements.button.onClick.AddListener(TappedButton); 
        }
        private void RemoveListeners() {
            _viewElements.button.onClick.RemoveAllListeners();
        }

        private void TappedButton(){
            // done runs before Dismiss, while the panel is still active.
            _done?.Invoke();
            Dismiss();
        }   


    }
}
