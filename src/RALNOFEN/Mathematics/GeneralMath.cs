using System;
using System.Collections.Generic;

namespace RALNOFEN.Mathematics
{
    public static class GeneralMath
    {
        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        public static double Clamp(this double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        public static float Clamp01(this float value) => Clamp(value, 0f, 1f);

        public static double Clamp01(this double value) => Clamp(value, 0.0, 1.0);

        /// <summary>
        /// Unclamped linear interpolation from a (t = 0) to b (t = 1).
        /// </summary>
        public static double Lerp(double a, double b, double t) => a + (b - a) * t;

        /// <summary>
        /// Wraps value into the interval [min, max).
        /// </summary>
        public static double Repeat(double value, double min, double max)
        {
            double range = max - min;
            if (range <= 0.0)
            {
                return min;
            }

            double offset = (value - min) % range;
            if (offset < 0.0)
            {
                offset += range;
            }

            return min + offset;
        }

        /// <summary>
        /// Bounces value back and forth between 0 and length: 0, 1, ..., length, length - 1, ..., 0, 1, ...
        /// </summary>
        public static int PingPong(this int value, int length)
        {
            if (length <= 0)
            {
                return 0;
            }

            int period = 2 * length;
            int position = value % period;
            if (position < 0)
            {
                position += period;
            }

            return length - Math.Abs(position - length);
        }

        /// <summary>
        /// The smallest power of two that is greater than or equal to value (1 for values below 1).
        /// </summary>
        public static int CeilingToPowerOfTwo(int value)
        {
            int result = 1;
            while (result < value)
            {
                result <<= 1;
            }

            return result;
        }

        /// <summary>
        /// Fraction of hits among total, 0 when total is 0.
        /// </summary>
        public static double Accuracy(int hits, int total) => total > 0 ? hits / (double)total : 0.0;

        /// <summary>
        /// Mean of values, or emptyValue when there are none.
        /// </summary>
        public static double SafeAverage(IEnumerable<double> values, double emptyValue = 0.0)
        {
            double sum = 0.0;
            int count = 0;
            foreach (double value in values)
            {
                sum += value;
                count++;
            }

            return count > 0 ? sum / count : emptyValue;
        }
    }
}
