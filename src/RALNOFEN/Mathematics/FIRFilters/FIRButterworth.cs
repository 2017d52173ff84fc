using System;

namespace RALNOFEN.Mathematics.FIRFilters
{
    /// <summary>
    /// Linear-phase FIR filter designs with a maximally flat passband.
    /// </summary>
    public static class FIRButterworth
    {
        /// <summary>
        /// Coefficients (order + 1 taps) of a bandpass filter passing lowerCutoff..upperCutoff Hz,
        /// designed as a Hamming-windowed sinc and scaled to unit gain at the band's centre frequency.
        /// </summary>
        public static float[] BandpassCoefficients(int order, double lowerCutoff, double upperCutoff, double samplingRate)
        {
            if (order < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(order), order, "Filter order must be at least 1");
            }

            if (lowerCutoff > upperCutoff)
            {
                double swap = lowerCutoff;
                lowerCutoff = upperCutoff;
                upperCutoff = swap;
            }

            double nyquist = samplingRate / 2.0;
            double low = Math.Max(0.0, lowerCutoff) / samplingRate;
            double high = Math.Min(upperCutoff, nyquist) / samplingRate;

            int taps = order + 1;
            double middle = order / 2.0;
            double[] coefficients = new double[taps];
            for (int n = 0; n < taps; n++)
            {
                double offset = n - middle;
                double ideal = offset == 0.0
                    ? 2.0 * (high - low)
                    : (Math.Sin(2.0 * Math.PI * high * offset) - Math.Sin(2.0 * Math.PI * low * offset)) / (Math.PI * offset);
                double window = 0.54 - 0.46 * Math.Cos(2.0 * Math.PI * n / order);
                coefficients[n] = ideal * window;
            }

            // Normalize the response at the geometric centre of the band to 1.
            double centre = Math.Sqrt(Math.Max(low, 1e-12) * high);
            double real = 0.0;
            double imaginary = 0.0;
            for (int n = 0; n < taps; n++)
            {
                real += coefficients[n] * Math.Cos(2.0 * Math.PI * centre * n);
                imaginary -= coefficients[n] * Math.Sin(2.0 * Math.PI * centre * n);
            }

            double gain = Math.Sqrt(real * real + imaginary * imaginary);
            float[] result = new float[taps];
            for (int n = 0; n < taps; n++)
            {
                result[n] = (float)(gain > 0.0 ? coefficients[n] / gain : coefficients[n]);
            }

            return result;
        }
    }
}
