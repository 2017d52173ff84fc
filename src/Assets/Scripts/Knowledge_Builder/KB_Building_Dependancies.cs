/*
 * Adaptive difficulty for Knowledge Builder, together with its config, result and value types, the
 * builder config and a stimulus colour set. The task passes one result per answer to SetResult,
 * which counts correct answers within a sequence of SequenceLength answers. When a sequence closes
 * and more trials remain, the proportion correct moves the difficulty up, keeps it, or moves it
 * down, and the counters reset. GetValue takes a snapshot of the counters for the task. IsDone
 * reports when the last sequence of the last trial is complete.
 */
using KBGeneralTask;
using KBGeneralTask.Algorithm;
using Stimuli.KnowledgeBuilder;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using KnowledgeBuilder;
namespace KnowledgeBuilder {
    public class KBDifficultyAlgorithm : IGeneralAlgorithm
    {
        protected KBDifficultyAlgorithmConfig _config;
        /// <summary>
        /// Number of answers in the current sequence; reset to 0 only when a non-final sequence
        /// closes.
        /// </summary>
        protected int _sequenceIndex;
        protected int _correctAnswers;
        /// <summary>
        /// True only right after the SetResult call that closed a non-final sequence; GetValue
        /// exposes it as TrialDone.
        /// </summary>
        protected bool _nextTrial;
        /// <summary>
        /// Proportion correct of the last scored sequence as an integer percent, truncated (0.666
        /// gives 66); it stays 0 until a sequence is scored.
        /// </summary>
        protected int _percentCorrect ;
        protected int _trialIndex = 1; // Trial 1 initially
        protected int _roundDifficultyIndex = 1;
        protected int _previousRoundDifficultyIndex = 1;

        public IGeneralAlgorithm Initialize(IGeneralAlgorithmConfig config)
        {
            _config = config as KBDifficultyAlgorithmConfig;
            return this;
        }

        /// <summary>
        /// With SequenceLength 5 and TotalTrials 3, trials 1 and 2 each reset after their fifth
        /// answer. After the fifth answer of trial 3, the sequence index is 5 and the trial index
        /// is 3, so this returns true. A null config also counts as done.
        /// </summary>
        public bool IsDone()
        {
            return _config == null ||
                (_sequenceIndex >= _config.SequenceLength && !(_trialIndex < _config.TotalTrials));
        }

        public bool NextTrial()
        {
            // On the final trial this is never true, so the last sequence is neither reset nor
            // scored, and the difficulty stays where the previous trial left it.
            return _sequenceIndex >= _config.SequenceLength && _trialIndex < _config.TotalTrials;
        }

        public void SetResult(IGeneralAlgorithmResult result = null)
        {
            // The argument must be a KBDifficultyAlgorithmResult; only isCorrect is read.
            if ((result as KBDifficultyAlgorithmResult).isCorrect == true) _correctAnswers += 1;

            _sequenceIndex += 1;
            _nextTrial = false;

            if (this.NextTrial())
            {
                _nextTrial = true;
                // The old level is saved first so that GetValue can report both the previous and
                // the new difficulty.
                _previousRoundDifficultyIndex = _roundDifficultyIndex;
                _roundDifficultyIndex = CheckCorrectTotal(_correctAnswers, _sequenceIndex, _roundDifficultyIndex);

                _trialIndex += 1;
                _sequenceIndex = 0;
                _correctAnswers = 0;
            }
        }

        /// <summary>
        /// Example with PassThreshold 0.8 and FailThreshold 0.5 over 5 answers: 4 correct gives 0.8
        /// and goes up one level; 3 correct gives 0.6 and stays; 2 correct gives 0.4 and goes down
        /// one, except that level 1 stays at 1. There is no upper limit here. SetResult has already
        /// incremented sequenceIndex, so the divisor is at least 1.
        /// </summary>
        private int CheckCorrectTotal(int correctAnswers, int sequenceIndex, int difficultyIndex) 
        {
            double scorePercent = correctAnswers / (1.0 * sequenceIndex); //proportion correct 
            if (scorePercent >= _config.PassThreshold) //passed the level required for advancing
            {
                _percentCorrect = (int)(scorePercent * 100);
                // Assigning to the parameter has no effect outside; only the returned value
                // updates _roundDifficultyIndex.
                return difficultyIndex = difficultyIndex + 1;
            } else if (scorePercent >= _config.FailThreshold || difficultyIndex == 1) //if the score is in between the failure and passing threshold it will stay at the same level
            {
                _percentCorrect = (int)(scorePercent * 100);
                return difficultyIndex;
            } else //if not they are back a level (and on level 1 it will remain on level 1).
            {
                _percentCorrect = (int)(scorePercent * 100);
                return difficultyIndex = difficultyIndex - 1;
            }
        }

        public IGeneralAlgorithmValue GetValue()
        {
            // The order matches the constructor: _nextTrial fills TrialDone and IsDone fills
            // SetDone.
            return new KBDifficultyAlgorithmValue(_sequenceIndex, _trialIndex, _config.TotalTrials, _roundDifficultyIndex, _previousRoundDifficultyIndex, _percentCorrect, _nextTrial, this.IsDone());
        }

        public IGeneralAlgorithmValue GetPropertiesAsValue()
        {
            return null;
        }
    }
}

namespace KnowledgeBuilder
{
    /// <summary>
    /// Set once through the constructor; KBBuilder fills it positionally from the data source
    /// getters.
    /// </summary>
    public class KBDifficultyAlgorithmConfig : IGeneralAlgorithmConfig
    {
        public int SequenceLength { get; private set; }
        public int TotalTrials { get; private set; }
        public double PassThreshold{ get; private set; }
        public double FailThreshold { get; private set; }

        public KBDifficultyAlgorithmConfig(int sequenceLength, int totalTrials, double passThreshold, double failThreshold)
        {
            SequenceLength = sequenceLength;
            TotalTrials = totalTrials;
            PassThreshold = passThreshold;
            FailThreshold = failThreshold;
        }
    }

    public class KBDifficultyAlgorithmResult : IGeneralAlgorithmResult
    {
        public int selectedNumber;
        public bool isCorrect;
    }

    /// <summary>
    /// A read-only snapshot built by GetValue; later SetResult calls do not change it.
    /// </summary>
    public class KBDifficultyAlgorithmValue : IGeneralAlgorithmValue
    {
        public int SequenceIndex { get; private set; }
        public int TrialIndex { get; private set; }
        public int MaxTrialIndex { get; private set; }
        public int DifficultyIndex { get; private set; }
        public int PreviousDifficultyIndex { get; private set; }
        public int PercentCorrect { get; private set; }
        public bool TrialDone { get; private set; }
        public bool SetDone { get; private set; }

        public KBDifficultyAlgorithmValue(int sequenceIndex, int trialIndex, int maxTrialIndex, int difficultyIndex, int previousDifficultyIndex, int percentCorrect, bool trialDone, bool setDone)
        {
            SequenceIndex = sequenceIndex;
            TrialIndex = trialIndex;
            MaxTrialIndex = maxTrialIndex;
            DifficultyIndex = difficultyIndex;
            PreviousDifficultyIndex = previousDifficultyIndex;
            PercentCorrect = percentCorrect;
            TrialDone = trialDone;
            SetDone = setDone;
        }
    }
}

namespace KnowledgeBuilder
{
    public class KBBuilderConfig : KBGeneralTask.IGeneralTaskBuilderConfig
    {
        public KBPromptElements promptElements;
        public KBChoicesElements choicesElements;
        public Transform taskContainer;
        public KBTrialFeedbackViewElements trialFeedbackViewElements;
        public KBPreTrialFeedbackViewElements preTrialFeedbackViewElements;
        public KBDoneTaskViewElements doneTaskViewElements;
        public KBDataSource dataSource;
        /// <summary>
        /// KBBuilder overwrites this field with a new instance, whatever the caller set.
        /// </summary>
        public KBImagesDataSource imagesDataSource;
    }
}

namespace KnowledgeBuilder
{
    public class KBStimulusDataSet
    {
        public List<Color> Colors { get; protected set; }
    }

    /// <summary>
    /// Nineteen fully opaque colours; several RGB values appear twice, so a colour does not
    /// identify a single index.
    /// </summary>
    public class KBStimulusColors : KBStimulusDataSet
    {
        public KBStimulusColors()
        {
            Colors = new List<Color>
        {
            new Color32(78, 148, 231, 255),
            new Color32(185, 38, 30, 255),
            new Color32(164, 131, 8, 255),
            new Color32(191, 41, 51, 255),
            new Color32(145, 161, 37, 255),
            new Color32(185,38,30, 255),
            new Color32(161, 53, 49, 255),
            new Color32(229, 109, 38, 255),
            new Color32(49, 188, 182, 255),
            new Color32(135, 43, 31, 255),
            new Color32(95, 66, 197, 255),
            new Color32(56, 137, 64, 255),
            new Color32(49, 188, 182, 255),
            new Color32(39, 176, 34, 255),
            new Color32(129, 185, 62, 255),
            new Color32(197, 47, 178, 255),
            new Color32(197,47,178, 255),
            new Color32(135, 43, 31, 255),
            new Color32(224, 204, 30, 255),

        };
        }
    }
}
