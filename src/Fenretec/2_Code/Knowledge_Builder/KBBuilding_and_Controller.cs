using UnityEngine;
using KBGeneralTask.Task;
using KBGeneralTask;
using KBGeneralTask.Presenter;
using KnowledgeBuilder.Trial;
using KBGeneralTask.Response;

namespace KnowledgeBuilder
{
    public class KnowledgeBuilderControllerViewElements : MonoBehaviour
    {
        public KBDataLoaderViewElements loaderViewElements;
        public KBTutorialViewElements tutorialViewElements;
        public KBPromptElements promptElements;
        public KBChoicesElements choicesElements;
        public Transform taskContainer;
        public KBTrialFeedbackViewElements trialFeedbackViewElements;
        public KBPreTrialFeedbackViewElements preTrialFeedbackViewElements;
        public KBDoneTaskViewElements doneTaskViewElements; //each activity will have its own done panel
    }

    /* The KnowledgeBuilderController loads the question data, runs the tutorial and then the task.*/
    public class KnowledgeBuilderController
    {
        private KBBuilder _builder;
        private KBTask _task;
        private KBTutorial _tutorial;
        private DownloadCache _downloadCache;
        private Stimuli.KBStageInfo _baseStageInfo;
        public KnowledgeBuilderControllerViewElements viewElements;
        private KBDataSource _dataSource;

        private void BeginLoadData()
        {
            _dataSource = new KBDataSource().Configure(new KBDataSourceConfig
            {
                downloadCache = _downloadCache,
                trials = _baseStageInfo.Trials,
                trialSets = _baseStageInfo.Rounds,
                passThreshold = _baseStageInfo.PassThreshold,
                failThreshold = _baseStageInfo.FailThreshold,
                fileURL = _baseStageInfo.QuestionsJsonURL,
                viewElements = viewElements.loaderViewElements
            });

            viewElements.loaderViewElements.gameObject.SetActive(true);
            _dataSource.LoadData(LoadDataDone);
        }

        private void LoadDataDone(KBDataSource dataSource)
        {
            BeginTutorial();
        }

        private void BeginTutorial()
        {
            _tutorial = new KBTutorial().Configure(new KBTutorialConfig {
                viewElements = viewElements.tutorialViewElements
            });
            _tutorial.Begin(TutorialDone);
        }

        private void TutorialDone(KBTutorial tutorial)
        {
            BeginTask();
        }

        private void BeginTask()
        {
            Debug.Log("[KnowledgeBuilderController] BeginTask\n");

            BuildTask();

            viewElements.taskContainer.gameObject.SetActive(true);
            _task.Begin(TaskDone);
        }

        private void TaskDone(IGeneralTaskController controller)
        {
            KBDoneTaskView doneTaskView = new KBDoneTaskView();
            doneTaskView.Present(viewElements.doneTaskViewElements);
            doneTaskView.ChangeDoneText("You are finished with the study.");

            viewElements.taskContainer.gameObject.SetActive(false);

            Debug.Log("[KnowledgeBuilderController] TaskDone\n");
        }

        /* First initialise the activity's base stage info and downloadcache, then load the questions and start the task.*/
        public void Begin(Stimuli.KBStageInfo baseStageInfo, DownloadCache downloadCache)
        {
            this._baseStageInfo = baseStageInfo;
            this._downloadCache = downloadCache;

            BeginLoadData();
        }

        public void End()
        {
            Debug.Log("[KnowledgeBuilderController] End\n");
        }

        private void BuildTask()
        {
            _builder = new KBBuilder();

            KBBuilderConfig builderConfig = new KBBuilderConfig //this tells the task what the prompts, input choice types and dependancies on other scripts are, eg. datasource
            {
                promptElements = viewElements.promptElements,
                choicesElements = viewElements.choicesElements,
                taskContainer = viewElements.taskContainer,
                trialFeedbackViewElements = viewElements.trialFeedbackViewElements,
                preTrialFeedbackViewElements = viewElements.preTrialFeedbackViewElements,
                doneTaskViewElements = viewElements.doneTaskViewElements,
                dataSource = _dataSource
            };

            _task = _builder.BuildTaskWithConfig(builderConfig) as KBTask;
        }
    }
}
