using System;
using System.Collections.Generic;
using GeneralTask.Algorithm;

namespace PasatPlusTraining
{
    /// <summary>
    /// PASAT with one cue: each trial adds a new number to the one before it. A practice block comes first; three or
    /// more wrong practice answers give one remedial practice block, then the scored block of MaxTrials trials.
    /// </summary>
    public class PasatSingleCueAlgorithm : IGeneralAlgorithm
    {
        /// <summary>
        /// Six trials per practice or remedial block, so SequenceIndex runs 0 to 5.
        /// </summary>
        private const int PracticeTrials = 6;
        private const int MaxIncorrectPracticeAnswers = 3;
        private const int MinSum = 6;
        private const int MaxSum = 10;

        public TrialProblemSet _currentProblemSet = TrialProblemSet.Training;
        public bool isPractice = true;
        public bool isRemedial;

        /// <summary>The trials answered so far, in order.</summary>
        public List<PasatSingleCueAlgorithmValue> AnsweredValues { get; } = new List<PasatSingleCueAlgorithmValue>();

        private PasatSingleCueAlgorithmConfig _config;
        private PasatSingleCueAlgorithmValue _value;
        private readonly Random _random = new Random();
        private bool _hasCompletedRemedial;
        private int _incorrectPracticeAnswers;
        private bool _isDone;

        public IGeneralAlgorithm Initialize(IGeneralAlgorithmConfig config)
        {
            // Must be a PasatSingleCueAlgorithmConfig. MaxTrials is first read when the scored
            // block runs.
            _config = config as PasatSingleCueAlgorithmConfig;
            StartBlock();
            // The tutorial ends on the first practice explanation.
            _value.hasResetForExplanation = false;
            return this;
        }

        public bool IsDone()
        {
            return _isDone;
        }

        public void SetResult(IGeneralAlgorithmResult result)
        {
            _value.SelectedNumber = (result as PasatSingleCueAlgorithmResult).selectedNumber;
            _value.IsCorrect = _value.SelectedNumber == _value.CueNumber1 + _value.CueNumber2;
            // Every answered trial is kept here, practice and remedial ones included.
            AnsweredValues.Add(_value);
            if (isPractice && !_value.IsCorrect)
            {
                _incorrectPracticeAnswers++;
            }

            int blockLength = isPractice ? PracticeTrials : _config.MaxTrials;
            // SequenceIndex is zero-based within a block: with 6 practice trials the block ends
            // after index 5.
            if (_value.SequenceIndex + 1 < blockLength)
            {
                // The new number becomes the next CueNumber1. The last answer is passed in so two
                // answers in a row never match.
                _value = new PasatSingleCueAlgorithmValue(_value.SequenceIndex + 1, _value.CueNumber2,
                        NextCue(_value.CueNumber2, _value.CueNumber1 + _value.CueNumber2), isPractice);
                return;
            }
            if (!isPractice)
            {
                _isDone = true;
                return;
            }
            // Remedial is granted only once. A second poor practice block still moves on to the
            // scored block.
            if (_incorrectPracticeAnswers >= MaxIncorrectPracticeAnswers && !_hasCompletedRemedial)
            {
                isRemedial = true;
            }
            else
            {
                isRemedial = false;
                isPractice = false;
            }
            StartBlock();
        }

        public IGeneralAlgorithmValue GetValue()
        {
            return _value;
        }

        public IGeneralAlgorithmValue GetPropertiesAsValue()
        {
            return _value;
        }

        /// <summary>The task has shown the explanation of the block that begins.</summary>
        public void UpdateValuesAfterExplanation()
        {
            if (isRemedial)
            {
                isRemedial = false;
                _hasCompletedRemedial = true;
            }
            _value.hasResetForExplanation = false;
        }

        private void StartBlock()
        {
            // Each block counts its own wrong answers, so a remedial block starts from zero.
            _incorrectPracticeAnswers = 0;
            // Random.Next excludes its upper bound, so cues range over 1 to 8.
            int first = _random.Next(1, MaxSum - 1);
            // -1 is never a sum, so the first trial of a block has no last-sum restriction.
            _value = new PasatSingleCueAlgorithmValue(0, first, NextCue(first, -1), isPractice)
            {
                hasResetForExplanation = true
            };
        }

        /// <summary>
        /// A number unlike the previous one, whose sum with it lies in [MinSum, MaxSum] and differs from the last sum.
        /// </summary>
        private int NextCue(int previous, int lastSum)
        {
            int cue;
            // A cue always exists for a previous value of 1 to 8. For example, previous 8 allows
            // only 1 and 2 (sums 9 and 10), and lastSum rules out at most one of them.
            do
            {
                cue = _random.Next(1, MaxSum - 1);
            }
            while (cue == previous || previous + cue < MinSum || previous + cue > MaxSum || previous + cue == lastSum);
            return cue;
        }
    }
}
