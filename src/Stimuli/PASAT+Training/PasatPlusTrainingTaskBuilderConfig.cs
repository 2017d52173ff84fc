/*
 * Holds the response, stimulus and tutorial-feedback elements passed to a general task builder.
 */
using GeneralTask;
using PasatPlusTraining;

public class PasatPlusTrainingTaskBuilderConfig : IGeneralTaskBuilderConfig
{
    public PasatPlusResponseAffordanceElements responseElements;
    public PasatPlusStimulusAffordanceElements stimulusElements;
    public TutorialFeedback tutorialFeedback;
}
