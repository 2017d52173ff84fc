/*
 * Runs a multiple-choice quiz on top of the general task controller. For each trial it asks the
 * data source for a question at the difficulty and sequence position given by the algorithm value,
 * and puts the prompt and choices into the trial's stimulus and response affordances. It then
 * turns the chosen answer into a correctness result for the algorithm, a feedback message and a
 * log record. The current question is held in _trialRecord from UpdateTrialConfig until scoring,
 * feedback and logging read it for the same trial. At sequence index 0 a pre-trial view is shown
 * first, and the trial waits for that view's callback.
 */
using UnityEngine;

namespace KnowledgeBuilder
{
    public class KBTask : KBGeneralTask.Task.GeneralTaskController
    {
        
        /// <summary>
        /// Set from the config in Configure or replaced by SetDataSource. UpdateTrialConfig casts
        /// it to KBDataSource, so any other type gives a null cast and a NullReferenceException
        /// when a question is requested.
        /// </summary>
        public KBGeneralTask.DataSource.ITaskDataSource DataSource { get; private set; }
        /// <summary>
        /// Typed view of the base Config. It is null when Config is not a KBTaskConfig, and the
        /// members below that read it then throw.
        /// </summary>
        private KBTaskConfig _config { get {return Config as KBTaskConfig; } }
        /// <summary>
        /// Question for the trial in progress. UpdateTrialConfig writes it, and the scoring,
        /// feedback and logging of that same trial read it.
        /// </summary>
        private KBTrialRecord _trialRecord;
        private KBPreTrialFeedbackView _preTrialFeedbackView;
        /// <summary>
        /// Trial held back while the pre-trial view is on screen. ShowRoundDone runs it and then
        /// clears the field.
        /// </summary>
        private KBGeneralTask.Trial.IGeneralTrial _delayedTrial;

        /// <summary>
        /// Config is stored before the data source is read because _config is derived from Config.
        /// A config that is not a KBTaskConfig makes the read throw.
        /// </summary>
        public virtual KBGeneralTask.Task.IGeneralTaskController Configure(KBGeneralTask.Task.IGeneralTaskConfig config)
        {
            Config = config;
            DataSource = _config.dataSource;
            return this;
        }

        protected override KBGeneralTask.Algorithm.IGeneralAlgorithmResult 
            AlgorithmResultFromTrialOutput(KBGeneralTask.Trial.IGeneralTrialOutput trialOutput)
        {
            // Both casts must succeed. The output must be a GeneralTrialOutput wrapping a
            // KBResponseOutput, or responseOutput is null and reading selectedChoice throws.
            KBResponseOutput responseOutput = 
                ((trialOutput as KBGeneralTask.Trial.GeneralTrialOutput).responseOutput as KBResponseOutput);
            // For example, selectedChoice 2 with correctChoice 2 gives a result with
            // selectedNumber 2 and isCorrect true.
            return new KBDifficultyAlgorithmResult(){
                selectedNumber = responseOutput.selectedChoice,
                isCorrect = IsCorrect(responseOutput,_trialRecord)
            };
            
        }

        protected override KBGeneralTask.Trial.IGeneralTrial 
            UpdateTrialConfig(KBGeneralTask.Algorithm.IGeneralAlgorithmValue algorithmValue)
        {
            KBDifficultyAlgorithmValue kbDifficultyAlgorithmValue = (algorithmValue as KBDifficultyAlgorithmValue);

            // Get the next question
            _trialRecord = 
                (DataSource as KBDataSource).Question(kbDifficultyAlgorithmValue.DifficultyIndex,kbDifficultyAlgorithmValue.SequenceIndex);

            // -1 is passed on when the question has no image name. A non-null name must be an
            // integer string, because int.Parse throws FormatException otherwise.
            int imageIndex = -1;
            if ( _trialRecord.prompt.imageName != null)
            {
                imageIndex = int.Parse(_trialRecord.prompt.imageName);
            }

            // promptImage stays null, so the picture reaches the prompt only as a sprite looked up
            // by index.
            KBPromptConfig promptConfig = new KBPromptConfig(){
                promptImage = null,
                promptSprite = _config.imageSource.SpriteAtIndex(imageIndex),
                promptText = _trialRecord.prompt.promptText,
                promptTopicText = _trialRecord.prompt.promptTopicText,
                promptTopicID = _trialRecord.prompt.topicID
            };

            // The prompt goes to the stimulus presenter's affordance and the choices go to the
            // responder's affordance. Both must already be wired into Trial before the task
            // begins, since the chains are not null-guarded.
            Trial.Stimulus.Presenter.Affordance.SetConfig(promptConfig);

            KBChoicesConfig choicesConfig = new KBChoicesConfig(){
                choices = _trialRecord.choices
            };
            Trial.Response.Responder.Affordance.SetConfig(choicesConfig);
           
            // The same Trial object is returned every round; only its affordance configs change.
            return Trial;
        }

        protected override KBGeneralTask.Trial.ITrialFeedbackProperties 
            CreateTrialFeedbackProperties(KBGeneralTask.Trial.IGeneralTrialOutput trialOutput)
        {
            KBResponseOutput responseOutput = (trialOutput as KBGeneralTask.Trial.GeneralTrialOutput).responseOutput as KBResponseOutput;
            KBDifficultyAlgorithmValue kbDifficultyAlgorithmValue = 
                Algorithm.GetPropertiesAsValue() as KBDifficultyAlgorithmValue;
            
            bool isCorrect = IsCorrect(responseOutput,_trialRecord);

            return new KBTrialFeedbackProperties(){
                viewElements = _config.trialFeedbackViewElements,
                feedbackMessage = isCorrect ? "Correct!" : "Incorrect, the answer was " + _trialRecord.choices[_trialRecord.correctChoice].choiceText,
                infoText = _trialRecord.info,
                isCorrect = isCorrect,
                correctIndex = _trialRecord.correctChoice
            };
        }

        /// <summary>
        /// Pauses only at sequence index 0, where it parks the trial and shows a view whose
        /// callback, ShowRoundDone, resumes it. At any other index the trial runs straight away.
        /// </summary>
        protected override void DoPreTrial(KBGeneralTask.Trial.IGeneralTrial trialOutput)
        {
            KBDifficultyAlgorithmValue kbDifficultyAlgorithmValue = (Algorithm.GetValue() as KBDifficultyAlgorithmValue);

            KBPreTrialFeedbackView preTrialFeedbackView = new KBPreTrialFeedbackView();

            if(kbDifficultyAlgorithmValue.SequenceIndex == 0)
            {
                _delayedTrial = trialOutput;
            
                // The summary variant, shown when TrialDone is set and SetDone is not, also gets
                // the previous difficulty and the percent correct, so it can report how the last
                // round went.
                if(kbDifficultyAlgorithmValue.TrialDone && !kbDifficultyAlgorithmValue.SetDone)
                {
                    preTrialFeedbackView.Show1(_config.preTrialFeedbackViewElements,
                                                kbDifficultyAlgorithmValue.PreviousDifficultyIndex,
                                                kbDifficultyAlgorithmValue.DifficultyIndex,
                                                kbDifficultyAlgorithmValue.PercentCorrect,
                                                kbDifficultyAlgorithmValue.TrialIndex,
                                                kbDifficultyAlgorithmValue.MaxTrialIndex,
                                                ShowRoundDone);
                    // Returning here keeps DoPreTrialDone from running now; the trial starts only
                    // when the view calls ShowRoundDone.
                    return;
                }
                else
                {
                    preTrialFeedbackView.Show(_config.preTrialFeedbackViewElements,
                                                kbDifficultyAlgorithmValue.DifficultyIndex,
                                                kbDifficultyAlgorithmValue.TrialIndex,
                                                kbDifficultyAlgorithmValue.MaxTrialIndex,
                                                ShowRoundDone);
                    return;
                }
            }
            DoPreTrialDone(trialOutput);
        }

        /// <summary>
        /// Callback of the pre-trial view. It resumes the parked trial and clears the field only
        /// after that call.
        /// </summary>
        private void ShowRoundDone()
        {
            DoPreTrialDone(_delayedTrial);
            _delayedTrial = null;
        }

        /// <summary>
        /// Round and difficulty are read before the algorithm advances, because the base TrialDone
        /// logs first and updates the algorithm afterwards.
        /// </summary>
        protected override void LogTrialOutput(KBGeneralTask.Trial.IGeneralTrialOutput trialOutput)
        {
            KBDifficultyAlgorithmValue value = Algorithm.GetValue() as KBDifficultyAlgorithmValue;
            TrialLogger?.AddRecord(new KBTrialLoggerRecord(){
                trialOutput = trialOutput,
                question = _trialRecord,
                round = value.TrialIndex,
                difficulty = value.DifficultyIndex
            });
        }

        /// <summary>
        /// Shared by the algorithm result and the feedback so that both judge the answer the same
        /// way: it is correct only when the selected index equals the stored correct index.
        /// </summary>
        private bool IsCorrect(KBResponseOutput resOut, KBTrialRecord trialRecord)
        {
            return resOut.selectedChoice == trialRecord.correctChoice;
        }

        /// <summary>
        /// Replaces the data source set by Configure without writing it back into the config.
        /// </summary>
        public KBGeneralTask.Task.IGeneralTaskController SetDataSource(KBGeneralTask.DataSource.ITaskDataSource dataSource)
        {
            DataSource = dataSource;
            return this;
        }

    }
    

}
