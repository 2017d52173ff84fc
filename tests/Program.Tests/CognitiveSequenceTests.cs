/*
 * Checks the n-back rules through AlgorithmAccuracy. NBackAlgorithm builds the algorithm at level
 * 2 and fills the trial list, and FinishBlock feeds one block of ten responses, hits first and
 * then false alarms, before closing it. Each test then reads either the list or the resulting
 * level. Together the tests fix the boundaries: 9 of 10 raises the level, 8 of 10 keeps it, and 7
 * of 10 lowers it.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Program.Tests
{
    // Rules of the cognitive tasks: the n-back trial lists and level algorithm (plus, in the .Engines part, the
    // dogs-and-monkeys and rule-switch sequence generators and letter-number span scoring).
    // The n-back algorithm stores its levels in PlayerData, hence the shared collection.
    [Collection("ProgramEnvironment")]
    public partial class CognitiveSequenceTests
    {
        /// <summary>
        /// Six stimuli made from indices 0 to 5, each cast to the nBackStimulus base type the
        /// algorithm takes.
        /// </summary>
        private static List<nBackStimulus> NBackStimuli() =>
            Enumerable.Range(0, 6).Select(i => (nBackStimulus)new SpriteStimulus(null, i)).ToList();

        private static AlgorithmAccuracy NBackAlgorithm(List<nBackStimulus> stimuli, List<StimulusData> trials)
        {
            // Starts at level 2 and fills the list with 10 + level trials, which is 12 here; every
            // test below counts on that starting level.
            var algorithm = new AlgorithmAccuracy(2, 1, 5, 10, "CognitiveSequenceTests");
            algorithm.ExtendTrialList(stimuli, trials);
            return algorithm;
        }

        /// <summary>
        /// Records the hits and then the false alarms, asserts that the block ends when BlockUpdate
        /// gets 10 + CurrentLevel (the list's length, 12 at level 2), and returns the level after
        /// the update.
        /// </summary>
        private static int FinishBlock(AlgorithmAccuracy algorithm, List<nBackStimulus> stimuli, List<StimulusData> trials,
            int hits, int falseAlarms)
        {
            for (int i = 0; i < hits; i++)
            {
                algorithm.OnCorrectResponse();
            }
            for (int i = 0; i < falseAlarms; i++)
            {
                algorithm.OnFalseAlarm();
            }
            Assert.True(algorithm.BlockUpdate(10 + algorithm.CurrentLevel, stimuli, trials));
            return algorithm.CurrentLevel;
        }

        [Fact]
        public void NBackTrialListMatchesEachTrialTypeAgainstTheTrialNBack()
        {
            var stimuli = NBackStimuli();
            var trials = new List<StimulusData>();
            NBackAlgorithm(stimuli, trials);

            // The length is ten trials plus the level of 2. The first two trials have nothing two
            // back to match, so they are LessThanN.
            Assert.Equal(12, trials.Count);
            Assert.All(trials.Take(2), t => Assert.Equal(StimulusType.LessThanN, t.type));
            for (int i = 2; i < trials.Count; i++)
            {
                // A trial is a Target exactly when its stimulus is the same one shown two trials
                // earlier.
                bool matches = trials[i].stimulus == trials[i - 2].stimulus;
                Assert.Equal(trials[i].type == StimulusType.Target, matches);
            }
            Assert.Equal(3, trials.Count(t => t.type == StimulusType.Target));
        }

        [Fact]
        public void NBackBlockContinuesUntilItsLastTrial()
        {
            var stimuli = NBackStimuli();
            var trials = new List<StimulusData>();
            var algorithm = NBackAlgorithm(stimuli, trials);

            // 11 is one short of the 12-trial list, so the block goes on and the level is left
            // alone.
            Assert.False(algorithm.BlockUpdate(11, stimuli, trials));
            Assert.Equal(2, algorithm.CurrentLevel);
        }

        [Fact]
        public void NBackLevelRisesAtHighAccuracyAndRefillsTheList()
        {
            var stimuli = NBackStimuli();
            var trials = new List<StimulusData>();
            var algorithm = NBackAlgorithm(stimuli, trials);

            Assert.Equal(3, FinishBlock(algorithm, stimuli, trials, 9, 1));
            // After the level rises to 3, the list is rebuilt to 10 + 3 = 13 trials.
            Assert.Equal(13, trials.Count);
        }

        [Fact]
        public void NBackLevelStaysBetweenTheCutoffs()
        {
            var stimuli = NBackStimuli();
            var trials = new List<StimulusData>();
            var algorithm = NBackAlgorithm(stimuli, trials);

            Assert.Equal(2, FinishBlock(algorithm, stimuli, trials, 8, 2));
        }

        [Fact]
        public void NBackLevelFallsAtLowAccuracy()
        {
            var stimuli = NBackStimuli();
            var trials = new List<StimulusData>();
            var algorithm = NBackAlgorithm(stimuli, trials);

            // Seven hits with three false alarms drops the level from 2 to 1.
            Assert.Equal(1, FinishBlock(algorithm, stimuli, trials, 7, 3));
        }
    }
}
