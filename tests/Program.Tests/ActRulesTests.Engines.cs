/*
 * Checks digit-series scoring: an answer is right only when it matches the whole series, while the
 * out count gives how many digits sit in their own place.
 */
using Xunit;

namespace Program.Tests
{
    public class ActEngineRulesTests
    {
        [Fact]
        public void AvdatAnswerIsRightOnlyWithEveryDigitInPlace()
        {
            int[] series = { 3, 8, 1, 5 };

            Assert.True(AvdatTaskEngine.ScoreAnswer(series, "3 8 1 5", out int positions));
            Assert.Equal(4, positions);
            // Spaces are skipped, so "3815 2" keeps all four digits in place, yet its extra fifth
            // digit still makes the answer wrong.
            Assert.False(AvdatTaskEngine.ScoreAnswer(series, "3815 2", out positions));
            Assert.Equal(4, positions);
            Assert.False(AvdatTaskEngine.ScoreAnswer(series, "3851", out positions));
            Assert.Equal(2, positions);
            Assert.False(AvdatTaskEngine.ScoreAnswer(series, "", out positions));
            Assert.Equal(0, positions);
        }
    }
}
