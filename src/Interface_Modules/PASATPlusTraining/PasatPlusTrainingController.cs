/*
 * Each step of the stage starts the next through a callback. Begin opens the general log and
 * presents the intro, IntroDone runs the tutorial, TutorialDone builds and begins the task, and
 * TaskDone writes the summary and signals the caller. The single TutorialFeedback built in Begin
 * is handed to both the tutorial and the task. The algorithm taken from the task feeds both
 * LogTrials and TaskDone. Begin has to run first, because it sets up the log and the callback that
 * the later steps use.
 */
using System;
using System.Collections.Generic;
using GeneralTask.Logger;
using GeneralTask.Response;
using GeneralTask.Trial;
using LightJson;
using RALNOFEN.Study;
using RALNOFEN.Utility;

namespace PasatPlusTraining
{
    /// <summary>
    /// Runs a PASAT+ training stage: the intro, the tutorial, then the practice and scored trials of a
    /// PasatPlusTrainingTask; writes each trial to the stage's general log and a summary to the battery log.
    /// </summary>
    public class PasatPlusTrainingController
    {
        /// <summary>
        /// Names both the stage's general log and its entry in the battery log.
        /// </summary>
        private const string TaskName = "PasatPlusTraining";

        // The tutorial's worked example, the numbers 2, 5, 3, 4, 2 in pairs.
        private static readonly List<PasatPlusTutorialStimValue> TutorialStimValues = new List<PasatPlusTutorialStimValue>
        {
            new PasatPlusTutorialStimValue(2, 5),
            new PasatPlusTutorialStimValue(5, 3),
            new PasatPlusTutorialStimValue(3, 4),
            new PasatPlusTutorialStimValue(4, 2)
        };

        private readonly PasatPlusTrainingControllerConfig _config;
        /// <summary>
        /// Set to null once it has been invoked, so each Begin signals completion at most once.
        /// </summary>
        private Action _controllerDone;
        private TutorialFeedback _tutorialFeedback;
        /// <summary>
        /// Set in TutorialDone; its AnsweredValues hold one entry per answered trial, practice
        /// included.
        /// </summary>
        private PasatSingleCueAlgorithm _algorithm;
        private GeneralPartLog _log;
        /// <summary>
        /// Epoch time when Begin ran, stored with the battery log summary.
        /// </summary>
        private double _startTime;

        public PasatPlusTrainingController(PasatPlusTrainingControllerConfig config)
        {
            _config = config;
        }

        public void Begin(Action controllerDone)
        {
            _controllerDone = controllerDone;
            _startTime = Epoch.Time;
            // The general log gets the serialized stage info and script context when it is opened.
            // It stays open until TaskDone closes it.
            _log = LogManager.CreateGeneralLog(TaskName, _config.baseStageInfo.Serialize(), _config.scriptContext.Serialize());
            _tutorialFeedback = new TutorialFeedback(_config.viewElements.tutorialFeedbackElements);
            new PasatPlusTrainingIntro(_config.viewElements.introView).Present(IntroDone);
        }

        private void IntroDone()
        {
            // The tutorial always plays the fixed TutorialStimValues, whatever the stage settings.
            var tutorial = new PasatPlusTutorial(new PasatPlusTutorialConfig
            {
                view = _config.viewElements.tutorialView,
                stimValues = TutorialStimValues,
                tutorialFeedback = _tutorialFeedback
            });
            tutorial.Begin(TutorialDone);
        }

        private void TutorialDone(PasatPlusTutorial tutorial)
        {
            var task = new PasatPlusTrainingTaskBuilder().BuildTaskWithConfig(new PasatPlusTrainingTaskBuilderConfig
            {
                responseElements = _config.viewElements.responseElements,
                stimulusElements = _config.viewElements.stimulusElements,
                tutorialFeedback = _tutorialFeedback
            });
            // The algorithm is stored and the logger's RecordsFinalized hook is set before
            // task.Begin runs, so both are in place for any trial the task runs.
            _algorithm = task.Algorithm as PasatSingleCueAlgorithm;
            (task.TrialLogger as GeneralTrialLogger).RecordsFinalized = LogTrials;
            task.Begin(TaskDone);
        }

        /// <summary>
        /// Record i is paired with AnsweredValues[i], and trial_number is that zero-based index
        /// across practice and scored trials alike.
        /// </summary>
        private void LogTrials(List<IGeneralTrialLoggerRecord> records)
        {
            // The task logs each trial before the algorithm takes its result, so both lists keep the same order.
            for (int i = 0; i < records.Count; i++)
            {
                var value = _algorithm.AnsweredValues[i];
                // Walks down from the logger record to the trial output, then to the response
                // output, to reach the number the participant picked.
                var output = ((records[i] as GeneralTrialLoggerRecord).trialOutput as GeneralTrialOutput).responseOutput
                        as PasatPlusResponseOutput;
                var responderOutput = output.responderOutput as GeneralResponderOutput;
                // correct_sum is computed here rather than stored: previous_number 2 and
                // current_cue 5 give 7, which is then compared with selected_number.
                _log.LogJsonObject(new JsonObject
                {
                    { "trial_number", i },
                    { "is_practice_trial", value.IsPractice },
                    { "sequence_index", value.SequenceIndex },
                    { "previous_number", value.CueNumber1 },
                    { "current_cue", value.CueNumber2 },
                    { "correct_sum", value.CueNumber1 + value.CueNumber2 },
                    { "selected_number", output.selectedNumber },
                    { "correctly_answered", value.IsCorrect },
                    { "reaction_time", responderOutput.elapsedTime }
                });
            }
        }

        private void TaskDone(GeneralTask.Task.IGeneralTaskController task)
        {
            // Only non-practice trials are counted. For example, 12 answered values with 2
            // practice give TotalTrials 10; with 7 of those correct, Incorrect is 3 and
            // PracticeTrials is 2.
            var scored = _algorithm.AnsweredValues.FindAll(value => !value.IsPractice);
            int numCorrect = scored.FindAll(value => value.IsCorrect).Count;
            LogManager.GetBatteryLog().LogJsonObject(TaskName, _startTime, new JsonObject
            {
                { "element", ProtocolManager.ElementNumber },
                { "CueType", _config.baseStageInfo.CueType.ToString() },
                { "ResponseType", _config.baseStageInfo.ResponseType.ToString() },
                { "TotalTrials", scored.Count },
                { "Correct", numCorrect },
                { "Incorrect", scored.Count - numCorrect },
                { "PracticeTrials", _algorithm.AnsweredValues.Count - scored.Count }
            });
            // The general log is closed before the caller is told that the stage is done.
            _log.CloseFile(true);
            _controllerDone?.Invoke();
            _controllerDone = null;
        }
    }
}
