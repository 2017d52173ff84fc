using System;

namespace Stimuli.Transforms.Delay
{
    /// <summary>
    /// Windowed-sinc interpolation: the value of a sampled signal between its samples, and the FIR kernel that delays
    /// a signal by a fraction of a sample.
    /// </summary>
    internal static class FractionalDelay
    {
        /// <summary>Taps 0..ceil(delay)+radius of a Hann-windowed sinc centred at delay (in samples).</summary>
        public static float[] Kernel(double delay, int radius)
        {
            int length = (int)Math.Ceiling(delay) + radius + 1;
            float[] kernel = new float[length];
            for (int k = 0; k < length; k++)
            {
                kernel[k] = (float)WindowedSinc(k - delay, radius);
            }
            return kernel;
        }

        /// <summary>The signal's value at a fractional position (zero outside it).</summary>
        public static float Interpolate(float[] signal, double position, int radius)
        {
            int whole = (int)Math.Floor(position);
            if (Math.Abs(position - whole) < 1e-9)
            {
                return whole >= 0 && whole < signal.Length ? signal[whole] : 0f;
            }

            double sum = 0.0;
            for (int k = whole - radius + 1; k <= whole + radius; k++)
            {
                if (k >= 0 && k < signal.Length)
                {
                    sum += signal[k] * WindowedSinc(position - k, radius);
                }
            }
            return (float)sum;
        }

        private static double WindowedSinc(double x, int radius)
        {
            if (Math.Abs(x) >= radius)
            {
                return 0.0;
            }
            double sinc = Math.Abs(x) < 1e-12 ? 1.0 : Math.Sin(Math.PI * x) / (Math.PI * x);
            return sinc * 0.5 * (1.0 + Math.Cos(Math.PI * x / radius));
        }
    }
}
