/*
 * Runs one Knowledge Builder stage as a chain of callbacks. Begin stores the stage info and
 * download cache, records a start time and opens a part log. The question data source is then
 * configured and loaded, the tutorial runs, and only after that is the task built and started.
 * Building waits for loading because the builder reads trial counts and thresholds back from the
 * data source. When the task finishes, a done panel is shown with this controller as its delegate.
 * LogTrials, attached to the task's trial logger, writes one row per trial to the part log and a
 * summary to the battery log.
 */
using System.Collections.Generic;
using UnityEngine;
using LightJson;
using RALNOFEN.Study;
using RALNOFEN.Utility;
using KBGeneralTask.Task;
using KBGeneralTask;
using KBGeneralTask.Presenter;
using KnowledgeBuilder.Trial;
using KBGeneralTask.Response;

namespace KnowledgeBuilder
{
    /// <summary>
    /// Scene-side holder for the panels and container that the controller passes to the data
    /// source, tutorial, builder and done view; the controller reaches it through its public
    /// viewElements field.
    /// </summary>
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
    public class KnowledgeBuilderController : IKBDoneTaskViewDelegate
    {
        private KBBuilder _builder;
        private KBTask _task;
        private KBTutorial _tutorial;
        private DownloadCache _downloadCache;
        /// <summary>
        /// Stage settings from Begin; the trial count, rounds, both thresholds and the questions
        /// URL are copied from here into the data source config.
        /// </summary>
        private Stimuli.KBStageInfo _baseStageInfo;
        public KnowledgeBuilderControllerViewElements viewElements;
        /// <summary>
        /// Invoked by DoneSelected without a null check, so it must be assigned before the done
        /// panel's button can be pressed.
        /// </summary>
        public System.Action onDone;
        private KBDataSource _dataSource;
        /// <summary>
        /// Created in Begin, written by LogTrials, and closed and cleared by End.
        /// </summary>
        private GeneralPartLog _log;
        /// <summary>
        /// Epoch time taken in Begin and used as the start time of the battery-log summary in
        /// LogTrials.
        /// </summary>
        private double _startTime;

        private void BeginLoadData()
        {
            // Trials, rounds and thresholds are copied into the data source here so that KBBuilder
            // can later read them through its GetStageInfo getters instead of from the stage info.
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
            // LoadDataDone is the continuation, so the tutorial cannot start before the question
            // data has loaded.
            _dataSource.LoadData(LoadDataDone);
        }

        private void LoadDataDone(KBDataSource dataSource)
        {
            // The dataSource argument is ignored; the controller keeps using its own _dataSource
            // reference.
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

            // BuildTask must come first: it creates _task and hooks LogTrials onto its logger
            // before Begin can produce any records.
            BuildTask();

            viewElements.taskContainer.gameObject.SetActive(true);
            _task.Begin(TaskDone);
        }

        private void TaskDone(IGeneralTaskController controller)
        {
            // A new done view is made for each finish, and viewDelegate is set before Present so
            // that the panel's button calls back into DoneSelected.
            KBDoneTaskView doneTaskView = new KBDoneTaskView();
            doneTaskView.viewDelegate = this;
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
            _startTime = Epoch.Time;
            _log = LogManager.CreateGeneralLog("KnowledgeBuilders", baseStageInfo.Serialize(), null);

            BeginLoadData();
        }

        public void End()
        {
            Debug.Log("[KnowledgeBuilderController] End\n");
            // With ?. and the field cleared afterwards, a second End call does nothing to the log.
            _log?.CloseFile(true);
            _log = null;
        }

        // IKBDoneTaskViewDelegate: the done panel's button ends the stage (the mode panel ends the log and advances the battery).
        public void DoneSelected()
        {
            onDone();
        }

        /// <summary>
        /// Runs as the trial logger's RecordsFinalized callback. Each record's selected choice is
        /// compared with the question's correct choice, and one row is written per trial with a
        /// zero-based trial_number. For example, 10 records with 7 matches give Correct 7 and
        /// Incorrect 3. FinalDifficulty reads the last record, so the list must not be empty.
        /// </summary>
        private void LogTrials(List<KBGeneralTask.Logger.IGeneralTrialLoggerRecord> records)
        {
            int numCorrect = 0;
            for (int i = 0; i < records.Count; i++)
            {
                // The records and their outputs must be of these exact types; otherwise `as`
                // yields null and the next member access throws.
                var record = records[i] as KBTrialLoggerRecord;
                var output = (record.trialOutput as KBGeneralTask.Trial.GeneralTrialOutput).responseOutput as KBResponseOutput;
                bool isCorrect = output.selectedChoice == record.question.correctChoice;
                numCorrect += isCorrect ? 1 : 0;
                _log.LogJsonObject(new JsonObject
                {
                    { "trial_number", i },
                    { "round", record.round },
                    { "difficulty", record.difficulty },
                    { "topic_id", record.question.prompt.topicID },
                    { "question", record.question.prompt.promptText },
                    { "question_index", record.question.questionIndex },
                    { "selected_choice", output.selectedChoice },
                    { "correct_choice", record.question.correctChoice },
                    { "correctly_answered", isCorrect },
                    { "reaction_time", (output.responderOutput as KBGeneralTask.Response.GeneralResponderOutput).elapsedTime }
                });
            }
            // The summary is keyed by stage name and _startTime, and it carries the protocol's
            // current element number.
            LogManager.GetBatteryLog().LogJsonObject("KnowledgeBuilders", _startTime, new JsonObject
            {
                { "element", ProtocolManager.ElementNumber },
                { "TotalTrials", records.Count },
                { "Correct", numCorrect },
                { "Incorrect", records.Count - numCorrect },
                { "FinalDifficulty", (records[records.Count - 1] as KBTrialLoggerRecord).difficulty }
            });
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

            // The cast matches the GeneralTrialLogger that KBBuilder creates; assigning
            // RecordsFinalized is what sends finished records into LogTrials.
            _task = _builder.BuildTaskWithConfig(builderConfig) as KBTask;
            (_task.TrialLogger as KBGeneralTask.Logger.GeneralTrialLogger).RecordsFinalized = LogTrials;
        }
    }
}
