/*
 * Runs every parameter-control algorithm through a scripted string of answers and checks the digit
 * counts it presents, when IsDone turns true and the threshold it publishes. Defaults fills in an
 * algorithm's properties before a test overrides them. Each test then calls Initialize on the
 * algorithm before Connect builds and registers its template, and Run records the current count
 * before submitting each answer. Threshold reads the estimate back through a fresh
 * GlobalRuntimeContext under the key it sets on the template. The two response collections skip
 * the digit link and take numeric responses directly.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
using RALNOFEN.Parameters.Algorithms.BlockwiseStaircase;
using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
using RALNOFEN.Parameters.Algorithms.FixedCollection;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.ModifiedHughsonWestlake;
using RALNOFEN.Parameters.Algorithms.Progressive;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.StagedStaircase;
using RALNOFEN.Scripting;
using Stimuli.DigitSequence;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Each algorithm drives the digit sequence task's controlled digit count (base 3 digits, 1 to 20, one digit a
    /// step), linked the way a controlled stage links it: template built by the algorithm, initialized, registered.
    /// </summary>
    public class AlgorithmTests
    {
        /// <summary>
        /// Ties the controlled digit count to the template the algorithm built for it; Value reads
        /// the count the next trial is given at.
        /// </summary>
        private sealed class Link
        {
            public ControlledDigitCount Digits;
            public ControlledParameterTemplate Template;

            public int Value => ((IDigitCount)Digits).GetDigitCount();
        }

        private static T Defaults<T>(T algorithm) where T : IPropertyGroup
        {
            algorithm.InitializeProperties();
            return algorithm;
        }

        private static Link Connect(IAlgorithm algorithm)
        {
            var digits = new ControlledDigitCount();
            digits.InitializeProperties();
            ControlledParameterTemplate template = algorithm.BuildTemplate(digits);
            template.InitializeProperties();
            // The template gets its defaults and is initialized before it is registered with the
            // algorithm as its control source.
            template.Initialize();
            ((IControlSource)algorithm).RegisterControlledParameters(new[] { template });
            return new Link { Digits = digits, Template = template };
        }

        /// <summary>Submits the answers and returns the digit count each was given at.</summary>
        private static List<int> Run(IBinaryOutcomeAlgorithm algorithm, Link link, string answers)
        {
            var presented = new List<int>();
            foreach (char answer in answers)
            {
                // Read before the answer is submitted, so each entry is the level that answer was
                // given at; any character but 'C' counts as wrong.
                presented.Add(link.Value);
                algorithm.SubmitTrialResult(answer == 'C');
            }

            return presented;
        }

        private static double Threshold(IAlgorithm algorithm, Link link)
        {
            var context = new GlobalRuntimeContext();
            // The estimate is read back under this same key, so the key is set before the context
            // is populated.
            link.Template.ThresholdKey = "Threshold";
            ((IControlSource)algorithm).PopulateScriptContext(context);
            return context.GetExistingValue<double>("Threshold");
        }

        public class Staircases
        {
            [Fact]
            public void SimpleStaircaseStepsUpAfterTwoCorrectAndDownAfterOneWrong()
            {
                var staircase = Defaults(new SimpleStaircaseAlgorithm());
                staircase.Initialize(0.5);
                Link link = Connect(staircase);

                // From 3 digits two correct answers step up to 4, the miss steps back to 3, and
                // the last four correct answers climb 3→4→5, leaving 5 for the next trial.
                List<int> presented = Run(staircase, link, "CCWCCCC");

                Assert.Equal(new[] { 3, 3, 4, 3, 3, 4, 4 }, presented);
                Assert.Equal(5, link.Value);
            }

            [Fact]
            public void SimpleStaircaseEndsAtItsReversalsWithTheMeanOfTheLastReversals()
            {
                var staircase = Defaults(new SimpleStaircaseAlgorithm());
                staircase.ReversalLimit = 4;
                staircase.ThresholdReversals = 2;
                staircase.Initialize(0.5);
                Link link = Connect(staircase);

                // Reversals come at the miss at 4, the pair of hits back at 3 and the next miss at
                // 4; the eighth answer's climb from 3 is the fourth. The last two, at 4 and 3
                // digits, average 3.5.
                Run(staircase, link, "CCWCCWC");
                Assert.False(staircase.IsDone());
                Run(staircase, link, "C");

                Assert.True(staircase.IsDone());
                Assert.Equal(3.5, Threshold(staircase, link), 6);
            }

            [Fact]
            public void SimpleStaircaseEndsAtItsTrialLimit()
            {
                var staircase = Defaults(new SimpleStaircaseAlgorithm());
                staircase.TrialLimit = 3;
                staircase.Initialize(0.5);
                Link link = Connect(staircase);

                // The third answer ends the run although it is a miss right after two correct
                // ones.
                Run(staircase, link, "CC");
                Assert.False(staircase.IsDone());
                Run(staircase, link, "W");

                Assert.True(staircase.IsDone());
            }

            [Fact]
            public void StagedStaircaseShrinksItsStepAfterEachStagesReversals()
            {
                var staircase = Defaults(new StagedStaircaseAlgorithm());
                staircase.CorrectToStepUp = 1;
                staircase.InitialStepSize = 4;
                staircase.InitialReversals = 1;
                staircase.MiddleStepSize = 2;
                staircase.MiddleReversals = 1;
                staircase.FinalStepSize = 1;
                staircase.FinalReversals = 2;
                staircase.Initialize(0.5);
                Link link = Connect(staircase);

                // 3 + 4 → 7; the miss at 7 is the first stage's only reversal, so the step drops
                // to 2 (7 → 5); the hit at 5 ends the middle stage (5 → 6 at step 1); the miss at
                // 6 and hit at 5 are the final stage's two reversals, averaged to 5.5.
                List<int> presented = Run(staircase, link, "CWCWC");

                Assert.Equal(new[] { 3, 7, 5, 6, 5 }, presented);
                Assert.True(staircase.IsDone());
                Assert.Equal(5.5, Threshold(staircase, link), 6);
            }

            [Fact]
            public void BlockwiseStaircaseStepsOnceABlockByTheBlocksAccuracy()
            {
                var staircase = Defaults(new BlockwiseStaircaseAlgorithm());
                staircase.BlockSize = 4;
                staircase.StepUpAccuracy = 75.0;
                staircase.StepDownAccuracy = 50.0;
                staircase.ReversalLimit = 2;
                staircase.Initialize(0.5);
                Link link = Connect(staircase);

                // Block accuracies are 75%, 25% and 75%: the first block meets the 75% mark and
                // steps up to 4, the second falls below 50% and steps back to 3, and the third
                // steps up again, the second reversal; reversal levels 4 and 3 average 3.5.
                List<int> presented = Run(staircase, link, "CCCW" + "CWWW" + "CCWC");

                Assert.Equal(new[] { 3, 3, 3, 3, 4, 4, 4, 4, 3, 3, 3, 3 }, presented);
                Assert.True(staircase.IsDone());
                Assert.Equal(3.5, Threshold(staircase, link), 6);
            }
        }

        public class FixedSchedules
        {
            [Fact]
            public void FixedPresentationKeepsTheBaseValueForItsTrials()
            {
                var fixedPresentation = Defaults(new FixedPresentationAlgorithm());
                fixedPresentation.TrialCount = 3;
                fixedPresentation.Initialize(0.5);
                Link link = Connect(fixedPresentation);

                // Three trials at the base 3 digits, then done; the miss changes nothing.
                List<int> presented = Run(fixedPresentation, link, "CCW");

                Assert.Equal(new[] { 3, 3, 3 }, presented);
                Assert.True(fixedPresentation.IsDone());
            }

            [Fact]
            public void ProgressiveStepsUpEveryFewTrialsWhateverTheAnswersAndEstimatesByChanceCorrectedAccuracy()
            {
                var progressive = Defaults(new ProgressiveAlgorithm());
                progressive.StepCount = 5;
                progressive.TrialsPerStep = 2;
                progressive.Initialize(0.5);
                Link link = Connect(progressive);

                // Raw accuracies per step are 1, 0.5, 1, 0 and 0, while the level climbs one digit
                // every two trials regardless of them.
                List<int> presented = Run(progressive, link, "CC" + "CW" + "CC" + "WW" + "WW");

                Assert.Equal(new[] { 3, 3, 4, 4, 5, 5, 6, 6, 7, 7 }, presented);
                Assert.True(progressive.IsDone());
                // Chance-corrected accuracy 1, 0, 1, 0, 0: Spearman-Kärber puts the threshold 1.5 steps up.
                Assert.Equal(4.5, Threshold(progressive, link), 6);
            }

            [Fact]
            public void ConstantStimulusPresentsEachLevelItsNumberOfTimes()
            {
                var constant = Defaults(new ConstantStimulusAlgorithm());
                constant.LevelCount = 3;
                constant.StepSize = 2;
                constant.Repetitions = 4;
                constant.Initialize(0.5);
                Link link = Connect(constant);

                // Twelve answers cover 3 levels × 4 repetitions, starting at 3 and rising by the
                // step of 2; only the set of levels and their counts are checked, not their order.
                List<int> presented = Run(constant, link, new string('C', 12));

                Assert.True(constant.IsDone());
                Assert.Equal(new[] { 3, 5, 7 }, presented.Distinct().OrderBy(x => x));
                Assert.All(presented.GroupBy(x => x), level => Assert.Equal(4, level.Count()));
            }

            [Fact]
            public void AdaptiveScanRestartsEachScanBelowTheLastOnesEnd()
            {
                var scan = Defaults(new AdaptiveScanAlgorithm());
                scan.ScanCount = 2;
                scan.MissesToEndScan = 2;
                scan.RestartOffset = 2;
                scan.Initialize(0.5);
                Link link = Connect(scan);

                // In scan 2 the count climbs from 3 and stops after misses at 4 and 5, so its last
                // correct answer is at 3.
                List<int> presented = Run(scan, link, "CCCWW" + "CWW");

                // Scan 1 ends two misses after its last correct answer at 5 digits; scan 2 starts 2 easier.
                Assert.Equal(new[] { 3, 4, 5, 6, 7, 3, 4, 5 }, presented);
                Assert.True(scan.IsDone());
                // 4.0 equals the mean of the two scans' last correct levels, 5 and 3.
                Assert.Equal(4.0, Threshold(scan, link), 6);
            }
        }

        public class HughsonWestlake
        {
            [Fact]
            public void GoesTenDownAfterAResponseAndFiveUpAfterNoneUntilTwoAscendingResponses()
            {
                var hw = Defaults(new ModifiedHughsonWestlakeAlgorithm());
                hw.Initialize(0.0);
                Link link = Connect(hw);

                // Two steps a response, one step back a miss; 6 digits gets 2 of 2 ascending responses.
                List<int> presented = Run(hw, link, "CCWCWWC");

                // Hit at 3 → 5, hit at 5 → 7, miss at 7 → 6, hit at 6 → 8, miss at 8 → 7, miss at
                // 7 → 6, hit at 6; both hits at 6 follow a miss.
                Assert.Equal(new[] { 3, 5, 7, 6, 8, 7, 6 }, presented);
                Assert.True(hw.IsDone());
                Assert.Equal(6.0, Threshold(hw, link), 6);
            }

            [Fact]
            public void EndsWhenTheLoudestLevelGetsNoResponse()
            {
                var hw = Defaults(new ModifiedHughsonWestlakeAlgorithm());
                hw.Initialize(0.0);
                Link link = Connect(hw);

                // Each miss steps one digit easier; at 1 digit, the bottom of the 1-to-20 range,
                // the third miss ends the run.
                List<int> presented = Run(hw, link, "WWW");

                Assert.Equal(new[] { 3, 2, 1 }, presented);
                Assert.True(hw.IsDone());
            }

            [Fact]
            public void AMissWellAboveAHeardLevelIsALapseThatLapseAbortVoids()
            {
                var hw = Defaults(new ModifiedHughsonWestlakeAlgorithm());
                hw.Initialize(0.0);
                Link link = Connect(hw);

                // Heard at 5 digits; misses at 7, 6, 5 and 4 digits are no lapse, a miss at 3 digits is.
                Run(hw, link, "CCWWWW");
                // The six answers run 3 → 5 → 7, then the misses step back 7 → 6 → 5 → 4 → 3.
                Assert.False(hw.HadLapse());
                Assert.Equal(3, link.Value);
                Run(hw, link, "W");

                Assert.True(hw.HadLapse());
                Assert.Equal(2, link.Value);
                // Voiding the lapse undoes the seventh answer: the level returns to 3 digits and
                // the trial counter reads 6.
                hw.LapseAbort(true);
                Assert.False(hw.HadLapse());
                Assert.Equal(3, link.Value);
                Assert.Equal(6, (int)hw.GetTrialMetaData()["Trial"].AsNumber);
            }
        }

        public class ResponseCollections
        {
            [Fact]
            public void FixedCollectionAveragesItsNumberOfResponses()
            {
                var collection = Defaults(new FixedCollectionAlgorithm());
                collection.ResponseCount = 3;
                collection.Initialize();

                collection.SubmitTrialResult(2);
                collection.SubmitTrialResult(4);
                Assert.False(collection.IsDone());
                collection.SubmitTrialResult(9);
                // The fourth response, 100, comes after the third has finished the collection and
                // leaves the mean of 2, 4 and 9, which is 5.
                collection.SubmitTrialResult(100);

                Assert.True(collection.IsDone());
                Assert.Equal(5.0, collection.GetOutputStepValue(), 6);
            }

            [Fact]
            public void ExpandingCollectionGoesOnUntilTheLastResponsesAgree()
            {
                var collection = Defaults(new ExpandingCollectionAlgorithm());
                collection.MinimumResponses = 3;
                collection.Tolerance = 1;
                collection.Initialize();

                // The last three responses spread by 7 (1, 8, 5), then by 3 (8, 5, 6), both more
                // than the tolerance of 1; with fewer than three there is nothing to compare.
                foreach (int response in new[] { 1, 8, 5, 6 })
                {
                    collection.SubmitTrialResult(response);
                    Assert.False(collection.IsDone());
                }

                // 5, 6 and 5 spread by only 1, so the collection ends with their mean, 16/3.
                collection.SubmitTrialResult(5);

                Assert.True(collection.IsDone());
                Assert.Equal(16.0 / 3.0, collection.GetOutputStepValue(), 6);
            }
        }
    }
}
