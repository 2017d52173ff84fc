/*
 * Checks that Corsi recall scoring returns a tuple of (all correct, items in the right spot, items
 * in a wrong spot), and that the target layouts for D2 rows each have 8 slots and 4 targets, never
 * three targets next to each other, and no duplicate rows.
 */
using System.Collections.Generic;
using System.Linq;
using Cognitive.CorsiBlocks;
using Xunit;

namespace Program.Tests
{
    // Rules of the cognitive tasks: Corsi sequence checking and the target layouts that cancellation (D2) rows are built from.
    public class CognitiveRulesTests
    {
        [Fact]
        public void CorsiExactRecallIsCorrect()
        {
            var result = CorrectnessChecker.CheckCorrectness(new List<int> { 4, 1, 7 }, new List<int> { 4, 1, 7 });

            Assert.Equal((true, 3, 0), result);
        }

        [Fact]
        public void CorsiSwappedRecallCountsRightAndWrongSpots()
        {
            var result = CorrectnessChecker.CheckCorrectness(new List<int> { 4, 1, 7 }, new List<int> { 1, 4, 7 });

            // 7 is in its place; 4 and 1 are both present but swapped.
            Assert.Equal((false, 1, 2), result);
        }

        [Fact]
        public void CorsiShortRecallIsIncorrect()
        {
            var result = CorrectnessChecker.CheckCorrectness(new List<int> { 4, 1, 7 }, new List<int> { 4, 1 });

            // Two items sit in the right spot, but the recall is too short to count as correct.
            Assert.Equal((false, 2, 0), result);
        }

        [Fact]
        public void D2RowLayoutsHoldTheTargetsAndNeverThreeInARow()
        {
            // Arguments 4 and 4 give rows of 8 slots with 4 targets each.
            List<bool[]> rows = D2RowLogisticsBuilder.rowLogisticsBuilder(4, 4).ToList();

            Assert.NotEmpty(rows);
            foreach (bool[] row in rows)
            {
                Assert.Equal(8, row.Length);
                Assert.Equal(4, row.Count(target => target));
                for (int i = 0; i < row.Length - 2; i++)
                {
                    Assert.False(row[i] && row[i + 1] && row[i + 2]);
                }
            }
            Assert.Equal(rows.Count, rows.Select(r => string.Concat(r.Select(t => t ? '1' : '0'))).Distinct().Count());
        }
    }
}
