/*
 * Checks two rules of the vision tasks through small subclasses and listeners. A layered linear
 * staircase is watched through a listener that records each parameter adjustment and counts
 * results that changed nothing. The gabor grid task is subclassed to fix its feature size and
 * exclusion buffer and to fill its grid with randomly placed gabors. Player is reset before and
 * after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Vision;
using Xunit;

namespace Program.Tests
{
    // The rules of the vision tasks: the contour task's staircase and the spacing of the gabor field.
    [Collection("ProgramEnvironment")]
    public partial class VisionRulesTests : IDisposable
    {
        public VisionRulesTests()
        {
            Player.Reset();
        }

        public void Dispose()
        {
            Player.Reset();
        }

        /// <summary>
        /// Records the new values the staircase reports, in order, and counts results without an
        /// adjustment; the staircase starts from 5.
        /// </summary>
        private class ParameterListener : IAlgorithmListener
        {
            public readonly List<float> Values = new List<float>();
            public int Unchanged;

            public void AdjustParameter(float newValue) => Values.Add(newValue);
            public void NoAdjustment() => Unchanged++;
            public float GetParameterStartValue() => 5f;
        }

        [Fact]
        public void LayeredStaircaseStreaksInLargeStepsThenTakesSmallStepsAndAveragesTheReversalsAfterTheInitialOnes()
        {
            var staircase = new LayeredLinearStaircaseAlgorithm(new LayeredLinearStaircaseInfo
            {
                baseStepSize = 1,
                correctToStepDown = 2,
                wrongToStepUp = 1,
                largerParameterIsHarder = true,
                min = 0,
                max = 10,
                initialStepDownCount = 2,
                initialStepUpCount = 2,
                finalStepDownCount = 1,
                finalStepUpCount = 1,
                initialReversals = 1,
                finalReversals = 3
            });
            var listener = new ParameterListener();
            staircase.Initialize(listener);

            // 2 correct to step (+2), a streak steps again (+2), a wrong reverses (first reversal: discarded) with final steps.
            foreach (bool correct in new[] { true, true, true, false, true, true, false, true })
            {
                staircase.SubmitResult(correct);
            }
            // From 5, the first correct changes nothing, the second steps +2 to 7, the third steps
            // +2 again to 9, and the wrong drops 1 to 8; two corrects then give 9 and the next
            // wrong 8. The first, fifth and eighth results change nothing, so Unchanged is 3.
            Assert.Equal(new[] { 7f, 9f, 8f, 9f, 8f }, listener.Values);
            Assert.Equal(3, listener.Unchanged);
            Assert.False(staircase.IsDone());

            // The ninth result, a second correct in a row, steps to 9; that is the fourth change
            // of direction and the third after the discarded first, so the staircase is done.
            staircase.SubmitResult(true);
            Assert.Equal(9f, listener.Values.Last());
            Assert.True(staircase.IsDone());
            // The estimate is the mean of 8, 9 and 8, about 8.3333, checked to four decimals.
            Assert.Equal((8f + 9f + 8f) / 3f, staircase.GetThresholdEstimate(), 4);
        }

        /// <summary>
        /// Overrides OVERLAP_FACTOR and EXCLUSION_BUFFER_CELL_COUNT with 8 and 2. Fill computes the
        /// grid, adds gabors until AddRandomUnbiasedGabor returns false and returns the cell
        /// coordinates of every placed one.
        /// </summary>
        private class FieldTask : GaborGridTask
        {
            public const int Overlap = 8;
            public const int Buffer = 2;

            protected override int OVERLAP_FACTOR => Overlap;
            protected override int EXCLUSION_BUFFER_CELL_COUNT => Buffer;

            public List<(int x, int y)> Fill()
            {
                CalculateGrid();
                while (AddRandomUnbiasedGabor())
                {
                }
                return gridLocations.Values.Select(l => (l.x, l.y)).ToList();
            }

            public (int w, int h) Cells => (cellCountHoriz, cellCountVertical);

            /// <summary>
            /// Both focus overrides are empty, so focus changes have no effect on this task.
            /// </summary>
            public override void FocusAcquired() { }
            public override void FocusLost() { }
        }

        [Fact]
        public void GaborFieldFillsTheGridWithFeaturesKeptApartByTheirSizeAndExclusionBuffer()
        {
            var task = new GameObject("Field", typeof(RectTransform)).AddComponent<FieldTask>();
            List<(int x, int y)> placed = task.Fill();

            int spacing = FieldTask.Overlap + FieldTask.Buffer;
            // Neighbours need 10 cells between their coordinates, and the last one in a row needs
            // no buffer after it, so a row of w cells holds (w + 2) / 10. For example, a 50 by 30
            // grid fits 5 × 3 = 15; the test accepts anything from a third of that up to it.
            int fits = ((task.Cells.w + FieldTask.Buffer) / spacing) * ((task.Cells.h + FieldTask.Buffer) / spacing);
            Assert.InRange(placed.Count, fits / 3, fits);
            for (int i = 0; i < placed.Count; i++)
            {
                (int x, int y) a = placed[i];
                // A location plus the 8-cell feature size must stay inside the grid.
                Assert.InRange(a.x, 0, task.Cells.w - FieldTask.Overlap);
                Assert.InRange(a.y, 0, task.Cells.h - FieldTask.Overlap);
                for (int j = i + 1; j < placed.Count; j++)
                {
                    // Two features must be at least 10 cells apart on x or on y; being close on
                    // one axis alone is allowed.
                    Assert.True(Math.Abs(a.x - placed[j].x) >= spacing || Math.Abs(a.y - placed[j].y) >= spacing,
                        $"{a} and {placed[j]} are closer than {spacing} cells");
                }
            }
        }
    }
}
