/*
 * Tests small containers and running statistics: a seeded bag that gives out each value once per
 * cycle, a fixed-size ring buffer, and unweighted and weighted running means and deviations. The
 * bag results are sorted before comparing, so the test does not depend on the draw order that seed
 * 7 produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Mathematics;
using Xunit;

namespace Program.Tests
{
    public class BaseRulesTests
    {
        [Fact]
        public void DepletableBagDrawsEachValueOncePerCycleAndRefills()
        {
            var bag = new DepletableBag<int>(new Random(7)) { 1, 2, 3, 4 };
            // With 4 removed, three values remain; AutoRefill is still off, so a fourth draw
            // fails.
            bag.DepleteValue(4);

            var firstCycle = new[] { bag.PopNext(), bag.PopNext(), bag.PopNext() };
            Assert.Equal(new[] { 1, 2, 3 }, firstCycle.OrderBy(v => v));
            Assert.False(bag.TryPopNext(out _));

            // Once AutoRefill is on, the bag refills with all four values, including the 4 removed
            // earlier.
            bag.AutoRefill = true;
            var secondCycle = Enumerable.Range(0, 4).Select(_ => bag.PopNext());
            Assert.Equal(new[] { 1, 2, 3, 4 }, secondCycle.OrderBy(v => v));
        }

        [Fact]
        public void RingBufferKeepsNewestValuesWhenItWrapsAround()
        {
            var buffer = new RingBuffer<int>(3);
            for (int i = 1; i <= 5; i++)
            {
                buffer.Add(i);
            }

            Assert.Equal(3, buffer.Count);
            Assert.Equal(5, buffer.Head);
            Assert.Equal(3, buffer.Tail);
            // ToArray lists the newest value first; 1 and 2 were pushed out by 4 and 5.
            Assert.Equal(new[] { 5, 4, 3 }, buffer.ToArray());
        }

        [Fact]
        public void StatsAccumulatorGivesMeanAndSampleStandardDeviation()
        {
            var stats = new StatsAccumulator();
            foreach (double value in new[] { 2.0, 4.0, 4.0, 4.0, 5.0, 5.0, 7.0, 9.0 })
            {
                stats.Append(value);
            }

            Assert.Equal(8, stats.Count);
            Assert.Equal(5.0, stats.Mean, 10);
            // The sum is 40, so the mean is 5; the squared deviations add up to 32, and dividing
            // by n − 1 = 7 gives the sample standard deviation.
            Assert.Equal(Math.Sqrt(32.0 / 7.0), stats.StdDev, 10);
        }

        [Fact]
        public void WeightedStatsAccumulatorWeighsValuesByTheirWeight()
        {
            var stats = new WeightedStatsAccumulator();
            stats.Append(1.0, 3.0);
            stats.Append(5.0, 1.0);

            Assert.Equal(4.0, stats.Weight, 10);
            Assert.Equal(2.0, stats.Mean, 10);
            // Weights 3 and 1 give a mean of (3·1 + 1·5)/4 = 2; the squared deviations 1 and 9 are
            // weighted and divided by the total weight 4, not by 4 − 1.
            Assert.Equal(Math.Sqrt((3.0 * 1.0 + 1.0 * 9.0) / 4.0), stats.StdDev, 10);
        }
    }
}
