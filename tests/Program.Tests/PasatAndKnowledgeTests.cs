/*
 * Drives PasatSingleCueAlgorithm through Answer, checking the practice and scored trial counts,
 * the rules for choosing cues, and what happens after failed practice. The first test answers
 * everything correctly, then checks that every sum is between 6 and 10, that the two cues always
 * differ, and that within a sequence each trial starts from the previous trial's second cue and
 * never repeats the previous sum. The second test shows that three wrong practice answers out of
 * six lead to one remedial practice block, and that even a fully failed remedial block still moves
 * on to scoring.
 */
using System.Linq;
using PasatPlusTraining;
using Xunit;

namespace Program.Tests
{
    /// <summary>The rules of the PASAT+ training and Knowledge Builders tasks.</summary>
    public partial class PasatAndKnowledgeTests
    {
        private static PasatSingleCueAlgorithmValue Answer(PasatSingleCueAlgorithm algorithm, bool correct)
        {
            // When the value flags a reset for explanation, UpdateValuesAfterExplanation is called
            // before answering. The cues used for the answer are the ones read here.
            var value = (PasatSingleCueAlgorithmValue)algorithm.GetValue();
            if (value.hasResetForExplanation)
            {
                algorithm.UpdateValuesAfterExplanation();
            }
            int sum = value.CueNumber1 + value.CueNumber2;
            // A wrong answer is the correct sum plus one, so it can never match the sum by
            // accident.
            algorithm.SetResult(new PasatSingleCueAlgorithmResult { selectedNumber = correct ? sum : sum + 1 });
            return value;
        }

        [Fact]
        public void PasatSingleCue_PassedPracticeLeadsToScoredBlockOfChainedSums()
        {
            var algorithm = new PasatSingleCueAlgorithm();
            algorithm.Initialize(new PasatSingleCueAlgorithmConfig(10));
            Assert.False(((PasatSingleCueAlgorithmValue)algorithm.GetValue()).hasResetForExplanation);

            while (!algorithm.IsDone())
            {
                Answer(algorithm, true);
            }

            var values = algorithm.AnsweredValues;
            Assert.Equal(6, values.Count(v => v.IsPractice));
            Assert.Equal(10, values.Count(v => !v.IsPractice));
            Assert.All(values, v => Assert.InRange(v.CueNumber1 + v.CueNumber2, 6, 10));
            Assert.All(values, v => Assert.NotEqual(v.CueNumber1, v.CueNumber2));
            for (int i = 1; i < values.Count; i++)
            {
                if (values[i].SequenceIndex > 0)
                {
                    Assert.Equal(values[i - 1].CueNumber2, values[i].CueNumber1);
                    Assert.NotEqual(values[i - 1].CueNumber1 + values[i - 1].CueNumber2,
                        values[i].CueNumber1 + values[i].CueNumber2);
                }
            }
        }

        [Fact]
        public void PasatSingleCue_ThreeWrongPracticeAnswersGiveOneRemedialPractice()
        {
            var algorithm = new PasatSingleCueAlgorithm();
            algorithm.Initialize(new PasatSingleCueAlgorithmConfig(10));
            for (int i = 0; i < 6; i++)
            {
                // Because of i >= 3, the first three practice answers are wrong and the last three
                // are right.
                Answer(algorithm, i >= 3);
            }
            Assert.True(algorithm.isPractice);
            Assert.True(algorithm.isRemedial);
            Assert.True(((PasatSingleCueAlgorithmValue)algorithm.GetValue()).hasResetForExplanation);

            for (int i = 0; i < 6; i++)
            {
                Answer(algorithm, false);
            }
            Assert.False(algorithm.isPractice);
            Assert.False(algorithm.isRemedial);
            while (!algorithm.IsDone())
            {
                Answer(algorithm, true);
            }
            // 22 = 6 practice + 6 remedial + 10 scored answers.
            Assert.Equal(22, algorithm.AnsweredValues.Count);
        }
    }
}
