using System;

namespace RALNOFEN.Mathematics
{
    /// <summary>
    /// Running weighted mean and standard deviation (West's method), e.g. values weighted by their duration.
    /// </summary>
    public class WeightedStatsAccumulator
    {
        private double sumWeightedSquaredDeviations;

        /// <summary>
        /// Sum of the weights appended.
        /// </summary>
        public double Weight { get; private set; }

        /// <summary>
        /// Weighted mean, 0 while the total weight is 0.
        /// </summary>
        public double Mean { get; private set; }

        /// <summary>
        /// Weighted standard deviation: sqrt(sum w (x - mean)^2 / sum w), 0 while the total weight is 0.
        /// </summary>
        public double StdDev => Weight > 0.0 ? Math.Sqrt(Math.Max(0.0, sumWeightedSquaredDeviations / Weight)) : 0.0;

        public void Append(double value, double weight)
        {
            if (weight <= 0.0)
            {
                return;
            }

            Weight += weight;
            double delta = value - Mean;
            Mean += delta * weight / Weight;
            sumWeightedSquaredDeviations += weight * delta * (value - Mean);
        }
    }
}
