/*
 * A scene component that holds the views and element sets the controller hands to the intro, the
 * tutorial, the feedback and the task builder.
 */
using UnityEngine;

namespace PasatPlusTraining
{
    public class PasatPlusTrainingControllerViewElements : MonoBehaviour
    {
        public PasatPlusTrainingIntroView introView;
        public PasatPlusTutorialView tutorialView;
        public TutorialFeedbackViewElements tutorialFeedbackElements;
        public PasatPlusStimulusAffordanceElements stimulusElements;
        public PasatPlusResponseAffordanceElements responseElements;
    }
}
