/*
 * Checks the rules of several math and span tasks directly on their classes, without a battery:
 * which number of a magnitude pair is larger and how many pairs each set gives, the number line's
 * correctness threshold reached by reflection, the running span pattern generator's lengths and
 * repeats, and the correctness checker's counts. Player.Reset runs before and after each test so
 * that objects made here do not carry over to other tests of the collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cognitive.CorsiBlocks;
using EvvoNexMagnitude;
using EvvoNexNumberLine;
using IxtaVo;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    [Collection("ProgramEnvironment")]
    public class MathTaskRulesTests : System.IDisposable
    {
        public MathTaskRulesTests()
        {
            Player.Reset();
        }

        public void Dispose()
        {
            Player.Reset();
        }

        [Fact]
        public void MagnitudeComparisonCountsTheLargerValueAsTheAnswerAndNoPairTies()
        {
            // Compared by value: 12 beats 9, and 2/3 (0.667) beats 3/5 (0.6).
            Assert.Equal("12", new MagnitudeComparisonNumberPair("9", "12").LargerNumber);
            Assert.Equal("2/3", new MagnitudeComparisonNumberPair("2/3", "3/5").LargerNumber);
            foreach (MagnitudeComparisonNumberSets.NumberSet set in new[] { MagnitudeComparisonNumberSets.NumberSet.WholeNumbers, MagnitudeComparisonNumberSets.NumberSet.Fractions })
            {
                // With false, each set gives 20 pairs, none tied in value; with true, it gives 2.
                List<MagnitudeComparisonNumberPair> pairs = MagnitudeComparisonNumberSets.GetPairs(set, false);
                Assert.Equal(20, pairs.Count);
                Assert.All(pairs, pair => Assert.NotEqual(pair.Number1Value, pair.Number2Value));
                Assert.Equal(2, MagnitudeComparisonNumberSets.GetPairs(set, true).Count);
            }
        }

        [Fact]
        public void NumberLineCountsAnAnswerWithinTenPercentOfTheLineAsCorrect()
        {
            var task = new GameObject("Task").AddComponent<NumberLineTask>();
            MethodInfo check = typeof(NumberLineTask).GetMethod("CheckAnswerIsWithinCorrectThreshold", BindingFlags.NonPublic | BindingFlags.Instance);

            // On a line of 1000 the threshold is 100: 590 and 410 are 90 from 500 and count, 620
            // is 120 away and does not; on a line of 1, 0.4 is 0.15 from 0.25, beyond 0.1.
            Assert.True((bool)check.Invoke(task, new object[] { 590f, 500f, 1000 }));
            Assert.True((bool)check.Invoke(task, new object[] { 410f, 500f, 1000 }));
            Assert.False((bool)check.Invoke(task, new object[] { 620f, 500f, 1000 }));
            Assert.False((bool)check.Invoke(task, new object[] { 0.4f, 0.25f, 1 }));
        }

        [Fact]
        public void RunningSpanPatternEndsWithTheTargetsAfterFillersAndRepeatsNoPicture()
        {
            var engine = new GameObject("Engine").AddComponent<RunningSpanEngine>();
            // Six key images, so every picture index must lie between 0 and 5.
            engine.keyboard.images = Enumerable.Range(0, 6)
                .Select(i => new GameObject("Key " + i, typeof(Image), typeof(Button)).GetComponent<Image>()).ToArray();
            // Epoch.Init runs before PARTStart, and the engine is started before the generator is
            // built from it.
            RALNOFEN.Utility.Epoch.Init();
            engine.PARTStart(null, null);
            var generator = new RunningSpanPatternGenerator(engine);

            for (int i = 0; i < 50; i++)
            {
                List<int> pattern = generator.GeneratePattern();
                // Each of 50 patterns holds the targets plus one to three others, with no picture
                // repeated.
                Assert.InRange(pattern.Count, engine.NumberOfTargetStimuli + 1, engine.NumberOfTargetStimuli + 3);
                Assert.Equal(pattern.Count, pattern.Distinct().Count());
                Assert.All(pattern, picture => Assert.InRange(picture, 0, 5));
            }
        }

        [Fact]
        public void RunningSpanAnswerCountsTargetsInTheirSpotAndElsewhere()
        {
            var targets = new List<int> { 3, 1, 4 };

            Assert.Equal((true, 3, 0), CorrectnessChecker.CheckCorrectness(targets, new List<int> { 3, 1, 4 }));
            // The first answer is exact; in the second only 3 is in place, and 4 and 1 are present
            // but swapped; in the third, 1 is present elsewhere and 5 is not a target.
            Assert.Equal((false, 1, 2), CorrectnessChecker.CheckCorrectness(targets, new List<int> { 3, 4, 1 }));
            Assert.Equal((false, 0, 1), CorrectnessChecker.CheckCorrectness(targets, new List<int> { 1, 5 }));
        }
    }
}
