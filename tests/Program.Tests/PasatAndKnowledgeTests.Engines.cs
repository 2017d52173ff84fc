/*
 * Tests KBDifficultyAlgorithm by feeding whole blocks of results through Round and checking the
 * level and the done flag after each block.
 */
using KnowledgeBuilder;
using Xunit;

namespace Program.Tests
{
    public partial class PasatAndKnowledgeTests
    {
        /// <summary>
        /// Submits `questions` results, of which the first `correct` are marked correct, then
        /// returns the algorithm's value after the block.
        /// </summary>
        private static KBDifficultyAlgorithmValue Round(KBDifficultyAlgorithm algorithm, int correct, int questions)
        {
            for (int i = 0; i < questions; i++)
            {
                algorithm.SetResult(new KBDifficultyAlgorithmResult { isCorrect = i < correct });
            }
            return (KBDifficultyAlgorithmValue)algorithm.GetValue();
        }

        [Fact]
        public void KBDifficulty_PassRaisesFailLowersAndBetweenKeepsTheLevel()
        {
            var algorithm = new KBDifficultyAlgorithm();
            algorithm.Initialize(new KBDifficultyAlgorithmConfig(4, 5, 0.8, 0.5));

            // A block of 4 out of 4 gives 100 percent and raises the level from 1 to 2. A later
            // block of 2 out of 4 keeps 2, 1 out of 4 lowers it to 1, and 0 out of 4 leaves it at
            // 1.
            var value = Round(algorithm, 4, 4);
            Assert.Equal((2, 1, 100, 2, 0), (value.DifficultyIndex, value.PreviousDifficultyIndex, value.PercentCorrect,
                value.TrialIndex, value.SequenceIndex));
            Assert.True(value.TrialDone);

            Assert.Equal(2, Round(algorithm, 2, 4).DifficultyIndex);
            Assert.Equal(1, Round(algorithm, 1, 4).DifficultyIndex);
            Assert.Equal(1, Round(algorithm, 0, 4).DifficultyIndex);
            Assert.False(algorithm.IsDone());
            // In this configuration the fifth block ends the run.
            Round(algorithm, 4, 4);
            Assert.True(algorithm.IsDone());
        }
    }
}
