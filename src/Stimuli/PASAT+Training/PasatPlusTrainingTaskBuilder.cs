using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Scripting;
using RALNOFEN.Mechanics.TrialStructures;
using RALNOFEN.Mechanics;
using RALNOFEN.MultiThreading;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Scripting;
using RALNOFEN.Randomization;
using RALNOFEN.Randomization.Sequences;
using RALNOFEN.UI;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using GeneralTask;
using GeneralTask.Logger;
using GeneralTask.Logger.SummaryLoggers;
using GeneralTask.Logger.TrialLoggers;
using GeneralTask.Presenter;
using GeneralTask.Presenter.PresentationMethod;
using GeneralTask.Presenter.Stimulus;
using GeneralTask.Response;
using GeneralTask.Task;
using GeneralTask.Task.FeedbackMethod;
using GeneralTask.Response.ResponseMethod;
using PasatPlusTraining;

public class PasatPlusTrainingTaskBuilder : IGeneralTaskBuilder
{
    /// <summary>
    /// Build a Pasat Plus Training task.
    /// </summary>
    public IGeneralTaskController BuildTaskWithConfig(IGeneralTaskBuilderConfig builderConfig)
    {
        var typedBuilderConfig = builderConfig as PasatPlusTrainingTaskBuilderConfig;
        
        int maxTrials = 10;
        
        var taskConfig = new PasatPlusTrainingConfig()
        {
            tutorialFeedback = typedBuilderConfig.tutorialFeedback
        };

        var pasatAlgorithm = new PasatSingleCueAlgorithm();
        var pasatAlgorithmConfig = new PasatSingleCueAlgorithmConfig(maxTrials);
        
        var responseAffordance = new PasatPlusResponseAffordance();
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
