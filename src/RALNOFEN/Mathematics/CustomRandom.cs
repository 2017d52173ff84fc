using System;

namespace RALNOFEN.Mathematics
{
    public static class CustomRandom
    {
        private static readonly Random sharedRandom = new Random();

        /// <summary>
        /// A non-negative random int from the shared generator (used to seed other generators).
        /// </summary>
        public static int Next()
        {
            lock (sharedRandom)
            {
                return sharedRandom.Next();
            }
        }

        /// <summary>
        /// A random int in [minValue, maxValue) from the shared generator.
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            lock (sharedRandom)
            {
                return sharedRandom.Next(minValue, maxValue);
            }
        }

        public static double NextDouble(this Random randomizer, double minValue, double maxValue) =>
            minValue + (maxValue - minValue) * randomizer.NextDouble();

        public static float NextFloat(this Random randomizer) => (float)randomizer.NextDouble();

        /// <summary>
        /// Maps a uniform sample in [0, 1) onto a Rayleigh distribution with scale 1 (inverse CDF).
        /// </summary>
        public static double RayleighDistribution(double uniformSample) =>
            Math.Sqrt(-2.0 * Math.Log(1.0 - uniformSample));
    }
}
