/*
 * Turns an amplitude distribution setting into one magnitude per call. It draws from the caller's
 * System.Random, so the results follow that generator's seed and sequence.
 */
using System;
using RALNOFEN.Mathematics;

namespace RALNOFEN.Audio
{
    public static class AmplitudeDistributionExtensions
    {
        /// <summary>
        /// Draws one carrier tone's magnitude from the distribution.
        /// </summary>
        public static double GetFactor(this AmplitudeDistribution distribution, Random randomizer)
        {
            switch (distribution)
            {
                case AmplitudeDistribution.Unitary: return 1.0;
                // A uniform draw in [0, 1).
                case AmplitudeDistribution.FlatRandom: return randomizer.NextDouble();
                case AmplitudeDistribution.Rayleigh: return CustomRandom.RayleighDistribution(randomizer.NextDouble());
                // Any value outside the three handled members throws instead of yielding a
                // magnitude.
                default: throw new ArgumentException($"Unexpected AmplitudeDistribution: {distribution}", nameof(distribution));
            }
        }
    }
}
