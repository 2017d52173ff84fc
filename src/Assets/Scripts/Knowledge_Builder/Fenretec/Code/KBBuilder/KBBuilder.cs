/*
 * Assembles a KBTask from a KBBuilderConfig. The task gets a config built from the data source and
 * feedback panels, a difficulty algorithm configured from the data source, a new trial logger, and
 * one trial. That trial's response is bound to the choices elements and its stimulus to the prompt
 * elements. The data source must already hold the stage's counts and thresholds, because they are
 * read here. The returned task is not started; the caller begins it.
 */
using KBGeneralTask;
using KBGeneralTask.Presenter;
using KBGeneralTask.Response;
using KBGeneralTask.Task;
using KnowledgeBuilder;
using KnowledgeBuilder.Trial;
using UnityEngine;

/* This class is used to build the KB task. The prompt, choice and feedback elements are all initialised to generate the task.*/
public class KBBuilder : IGeneralTaskBuilder
{
    public IGeneralTaskController BuildTaskWithConfig(IGeneralTaskBuilderConfig builderConfig)
    {
        // The argument must be a KBBuilderConfig; any other type makes config null, and the next
        // line throws.
        KBBuilderConfig config = builderConfig as KBBuilderConfig;
        // A new images source is written into the config, and this is the one taskConfig passes to
        // the task as imageSource.
        config.imagesDataSource = new KBImagesDataSource();

        KBImagesDataSource imagesDataSource = new KBImagesDataSource();

        KBTaskConfig taskConfig = new KBTaskConfig
        {
            dataSource = config.dataSource,
            imageSource = config.imagesDataSource,
            trialFeedbackViewElements = config.trialFeedbackViewElements,
            preTrialFeedbackViewElements = config.preTrialFeedbackViewElements,
            doneTaskViewElements = config.doneTaskViewElements
        };

        Debug.Log(config.preTrialFeedbackViewElements);

        //initialise algorithm config and algorithm to tell the task how many trials are remaining.
        KBDifficultyAlgorithm difficultyAlgorithm = new KBDifficultyAlgorithm();
        // The arguments are positional: the data source's trial value becomes SequenceLength, its
        // sets value becomes TotalTrials, and then come the pass and fail thresholds.
        KBDifficultyAlgorithmConfig difficultyConfig = new KBDifficultyAlgorithmConfig(
                                                    taskConfig.dataSource.GetStageInfoTrial(),
                                                    taskConfig.dataSource.GetStageInfoSets(),
                                                    taskConfig.dataSource.GetStageInfoPassThreshold(),
                                                    taskConfig.dataSource.GetStageInfoFailThreshold()
                                                    );

        KBChoices choices = new KBChoices();
        KBPrompt prompt = new KBPrompt();

        //initialise the trial and send a new response.
        IGeneralTaskController task = new KBTask()
                                            .Configure(taskConfig)
                                            .SetAlgorithm(difficultyAlgorithm.Initialize(difficultyConfig))
                                            .SetTrialLogger(new KBGeneralTask.Logger.GeneralTrialLogger())
                                            .SetTrial(new KBTrial()
                                                .SetResponse(new KBResponse()
                                                    .SetResponder(new GeneralResponder()
                                                        .SetAffordance(choices.SetElements(config.choicesElements))))
                                                .SetStimulus(new GeneralStimulus()
                                                    .SetPresenter(new GeneralPresenter()
                                                        .SetAffordance(prompt.SetElements(config.promptElements))))) as KBTask;

        return task;
    }
}
