/*
 * Assembles a training task from a builder config. It casts the config to its specific type, then
 * wires a response and a stimulus into one trial, each through an affordance fed from the config's
 * elements. It chains onto the task the task config, a single-cue algorithm built with a maxTrials
 * of 10, the trial, general trial and summary loggers, and an accumulator. The chained result is
 * cast back to the task type and returned.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.UI;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using GeneralTask;
using GeneralTask.Logger;
using GeneralTask.Presenter;
using GeneralTask.Response;
using GeneralTask.Task;
using PasatPlusTraining;

public class PasatPlusTrainingTaskBuilder : IGeneralTaskBuilder
{
    /// <summary>
    /// Build a Pasat Plus Training task.
    /// </summary>
    public IGeneralTaskController BuildTaskWithConfig(IGeneralTaskBuilderConfig builderConfig)
    {
        // as gives null for any other config type, and the member access below would then throw.
        var typedBuilderConfig = builderConfig as PasatPlusTrainingTaskBuilderConfig;
        
        int maxTrials = 10;
        
        // Only tutorialFeedback is copied from the builder config into the task config.
        var taskConfig = new PasatPlusTrainingConfig()
        {
            tutorialFeedback = typedBuilderConfig.tutorialFeedback
        };

        var pasatAlgorithm = new PasatSingleCueAlgorithm();
        var pasatAlgorithmConfig = new PasatSingleCueAlgorithmConfig(maxTrials);
        
        var responseAffordance = new PasatPlusResponseAffordance();
        // The response elements from the config reach the trial through affordance, responder and
        // response.
        var pasatResponse = new PasatPlusResponse()
            .SetResponder(new GeneralResponder()
                .SetAffordance(responseAffordance.SetElements(typedBuilderConfig.responseElements)));

        var stimulusAffordance = new PasatPlusStimulusAffordance();
        var pasatStimulus = new GeneralStimulus()
            .SetPresenter(new GeneralPresenter()
                .SetAffordance(stimulusAffordance.SetElements(typedBuilderConfig.stimulusElements)));

        var pasatTrial = new PasatPlusTrial()
            .SetResponse(pasatResponse)
            .SetStimulus(pasatStimulus);
        
        // Setters are chained on one task object. Algorithm initialization happens inside the
        // chain, so the task gets what Initialize returns.
        var builtTask = new PasatPlusTrainingTask()
            .Configure(taskConfig)
            .SetAlgorithm(pasatAlgorithm.Initialize(pasatAlgorithmConfig))
            .SetTrial(pasatTrial)
            .SetTrialLogger(new GeneralTrialLogger())
            .SetSummaryLogger(new GeneralSummaryLogger())
            .SetTaskAccumulator(new GeneralTaskAccumulator()) as PasatPlusTrainingTask;

        return builtTask;
    }
}
