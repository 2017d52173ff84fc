/*
 * Shows the tutorial's between-round messages. Each numbered Show method picks a fixed explanation
 * and button label and routes them through Present to a TutorialFeedbackView built from the given
 * scene elements. The caller's done is stored, and the view's button tap reaches it through
 * PresentViewDone, which calls it and then clears it.
 */
using System;

namespace PasatPlusTraining {

    public class TutorialFeedback {


        TutorialFeedbackView _view;
        Action _done;


        public TutorialFeedback(TutorialFeedbackViewElements viewElements) {
            _view = new TutorialFeedbackView(viewElements);
        }


        // ------------------
        // Tutorial 1
        // ------------------
        public void Show1(Action done)      {
            // Show1 and Show4 present the same text and button label.
            string explanationText = "It looks like you had a few wrong. Let's try another practice!";
            string buttonText = "Let's Practice!";
            Present( explanationText, buttonText, done );
        }


        // ------------------
        // Tutorial 2
        // ------------------
        public void Show2(Action done)      {
            string explanationText = "Let's start with some practice! When you see a number on the screen, add it to the number behind the meteor. Then, tap the button on the right with the correct answer.";
            string buttonText = "Let's Practice!";
            Present( explanationText, buttonText, done );
        }


        // ------------------
        // Tutorial 3
        // ------------------
        public void Show3(Action done)      {
            string explanationText = "Now you will play a few rounds for real!";
            string buttonText = "Let's Play!";
            Present( explanationText, buttonText, done );
        }


        // ------------------
        // Tutorial 4
        // ------------------
        public void Show4(Action done)      {
            string explanationText = "It looks like you had a few wrong. Let's try another practice!";
            string buttonText = "Let's Practice!";
            Present( explanationText, buttonText, done );
        }


        // ------------------
        // Tutorial 5
        // ------------------
        public void Show5(Action done)      {
            string explanationText = "Let's do another practice round. Remember, you won't answer when the very first number appears.";
            string buttonText = "Let's Practice!";
            Present( explanationText, buttonText, done );
        }


        // ------------------
        // Tutorial 6
        // ------------------
        public void Show6(Action done)      {
            string explanationText = "Now you will play a few rounds for real again!";
            string buttonText = "Let's Play!";
            Present( explanationText, buttonText, done );
        }


        // ------------------
        // Common
        // ------------------
        private void Present(string explanationText, string buttonText, Action done) {
            // Only one callback is kept, so presenting again before the tap replaces the earlier
            // done, which then never fires.
            _done = done;
            _view.Present( explanationText, buttonText, PresentViewDone );
        }

        private void PresentViewDone() {
            // Clearing after the call means a later PresentViewDone without a new Present does
            // nothing.
            _done?.Invoke();
            _done = null;
        }


    }
}
