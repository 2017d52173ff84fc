/*
 * Drives the training task through the general task controller. Configure keeps the config and its
 * tutorial feedback. The pretrial step checks the algorithm's reset-for-explanation flag and may
 * show an instruction screen before letting the trial continue. Each trial's stimulus config is
 * built from the algorithm's two cue numbers. The tapped number flows back to the algorithm, and
 * feedback compares it with the sum of the cues.
 */
using GeneralTask.Algorithm;
using GeneralTask.Task;
using GeneralTask.Trial;

namespace PasatPlusTraining
{
    public class PasatPlusTrainingTask : GeneralTaskController
    {
        /// <summary>
        /// Configure expects a PasatPlusTrainingConfig; with any other type this cast yields null
        /// and reading tutorialFeedback throws.
        /// </summary>
        private PasatPlusTrainingConfig _config => Config as PasatPlusTrainingConfig;
        
        private TutorialFeedback _tutorialFeedback;

        /// <summary>
        /// Trial held while an instruction screen is up, so ShowInstructionsDone can resume it;
        /// null otherwise.
        /// </summary>
        private IGeneralTrial _delayedTrial;

        public override IGeneralTaskController Configure(IGeneralTaskConfig config)
        {
            Config = config;
            _tutorialFeedback = _config.tutorialFeedback;
            
            return this;
        }

        protected override void DoPretrial(IGeneralTrial trial)
        {
            // A reset for explanation puts instructions ahead of the trial; otherwise the trial
            // proceeds at once.
            var hasReset = (Algorithm.GetPropertiesAsValue() as PasatSingleCueAlgorithmValue).hasResetForExplanation;
            if(hasReset)
            {
                ShowIntructions(trial);
            } else 
            {
                PretrialDone(trial);
            }
        }

        private void ShowIntructions(IGeneralTrial trial)
        {
            _delayedTrial = trial;
            var shouldShow = true;
            var algo = Algorithm as PasatSingleCueAlgorithm;
            // In the Training problem set the screen is chosen in order: remedial first, then
            // practice, else the third. Any other set shows nothing.
            if(algo._currentProblemSet == TrialProblemSet.Training)
            {
                if(algo.isRemedial)
                {
                    _tutorialFeedback.Show1(ShowInstructionsDone);
                } else if(algo.isPractice)
                {
                    _tutorialFeedback.Show2(ShowInstructionsDone);
                } else
                {
                    _tutorialFeedback.Show3(ShowInstructionsDone);
                }
                
            } else if(algo._currentProblemSet == TrialProblemSet.Training)
            {
                if(algo.isRemedial)
                {
                    _tutorialFeedback.Show4(ShowInstructionsDone);
                } else if(algo.isPractice)
                {
                    _tutorialFeedback.Show5(ShowInstructionsDone);
                } else
                {
                    _tutorialFeedback.Show6(ShowInstructionsDone);
                }
            } else
            {
                shouldShow = false;
            }

            // Runs in every case, after any screen has been started, so the algorithm's
            // post-explanation values update even when nothing is shown.
            algo.UpdateValuesAfterExplanation();
            // With no screen no callback will arrive, so the held trial is cleared and the trial
            // continues directly.
            if(!shouldShow)
            {
                _delayedTrial = null;
                PretrialDone(trial);
            }
        }

        private void ShowInstructionsDone()
        {
            // Resume the held trial, then drop the reference.
            PretrialDone(_delayedTrial);
            _delayedTrial = null;
        }

        protected override IGeneralAlgorithmResult AlgorithmResultFromTrialOutput(IGeneralTrialOutput trialOutput)
        {
            // Only the selected number reaches the algorithm. The output must be a
            // GeneralTrialOutput holding a PasatPlusResponseOutput.
            var tactileMathResponseOutput = (trialOutput as GeneralTrialOutput).responseOutput as PasatPlusResponseOutput;
            return new PasatSingleCueAlgorithmResult{
                selectedNumber = tactileMathResponseOutput.selectedNumber,
            };
        }

        protected override IGeneralTrial UpdateTrialConfig(IGeneralAlgorithmValue algorithmValue)
        {
            var pasatAlgorithmValue = algorithmValue as PasatSingleCueAlgorithmValue;

            // The answer is the cue sum; for cues 3 and 4 it is 7. sequenceIndex decides in the
            // stimulus whether the step is drawn statically or animated.
            var config = new PasatPlusStimulusAffordanceConfig
            {
                sequenceIndex = pasatAlgorithmValue.SequenceIndex,
                firstValue = pasatAlgorithmValue.CueNumber1,
                secondValue = pasatAlgorithmValue.CueNumber2,
                answer = pasatAlgorithmValue.CueNumber1 + pasatAlgorithmValue.CueNumber2
            };

            // Reconfigures and returns the controller's existing Trial; no new trial object is
            // made.
            Trial.Stimulus.Presenter.Affordance.SetConfig(config);
            return Trial;
        }

        /// <summary>
        /// The correct number is recomputed from the algorithm's current cue values. For example,
        /// selecting 8 with cues 3 and 4 gives correctNumber 7, so the response feedback marks the
        /// answer wrong.
        /// </summary>
        protected override ITrialFeedbackProperties CreateTrialFeedbackProperties(IGeneralTrialOutput trialOutput)
        {
            var output = (trialOutput as GeneralTrialOutput).responseOutput as PasatPlusResponseOutput;
            var algorithmValue = Algorithm.GetPropertiesAsValue() as PasatSingleCueAlgorithmValue;
            return new PasatPlusTrialFeedbackProperties
            {
                selectedNumber = output.selectedNumber,
                correctNumber = algorithmValue.CueNumber1 + algorithmValue.CueNumber2
            };
        }
    }
}
