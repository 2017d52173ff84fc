using System;

namespace RALNOFEN.Mathematics
{
    /// <summary>
    /// Running mean and standard deviation (Welford's method).
    /// </summary>
    public class StatsAccumulator
    {
        private double sumSquaredDeviations;

        public int Count { get; private set; }

        /// <summary>
        /// Mean of the appended values, 0 when none.
        /// </summary>
        public double Mean { get; private set; }

        /// <summary>
        /// Sample standard deviation (n - 1), 0 for fewer than two values.
        /// </summary>
        public double StdDev => Count > 1 ? Math.Sqrt(sumSquaredDeviations / (Count - 1)) : 0.0;

        public void Append(double value)
        {
            Count++;
            double delta = value - Mean;
            Mean += delta / Count;
            sumSquaredDeviations += delta * (value - Mean);
        }
    }
}
