using System;
using System.Numerics;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// Welch estimate of the power spectral density of a recording.
    /// </summary>
    public static class PowerSpectralDensity
    {
        /// <summary>
        /// Splits the samples into Hann-windowed segments of 2^windowExponent samples (half overlapping), averages their
        /// periodograms and returns the one-sided density in dB for bins 0 .. 2^(windowExponent-1) - 1
        /// (bin k is frequency k·samplingRate / 2^windowExponent). A recording shorter than a segment is zero-padded.
        /// </summary>
        public static double[] Decompose(float[] samples, int windowExponent = 13, double samplingRate = RALNOFENStream.DefaultSamplingRate)
        {
            if (windowExponent < 1 || windowExponent > 24)
            {
                throw new ArgumentOutOfRangeException(nameof(windowExponent));
            }

            int size = 1 << windowExponent;
            int hop = size / 2;
            double[] window = new double[size];
            double windowPower = 0.0;
            for (int i = 0; i < size; i++)
            {
                window[i] = 0.5 * (1.0 - Math.Cos(2.0 * Math.PI * i / size));
                windowPower += window[i] * window[i];
            }

            double[] power = new double[hop];
            int segments = 0;
            Complex[] buffer = new Complex[size];
            for (int start = 0; segments == 0 || start + size <= samples.Length; start += hop)
            {
                for (int i = 0; i < size; i++)
                {
                    int index = start + i;
                    buffer[i] = new Complex(index < samples.Length ? samples[index] * window[i] : 0.0, 0.0);
                }

                FrequencyDomain.Transform(buffer);
                for (int k = 0; k < hop; k++)
                {
                    double magnitude = buffer[k].Magnitude;
                    power[k] += (k == 0 ? 1.0 : 2.0) * magnitude * magnitude / (samplingRate * windowPower);
                }

                segments++;
            }

            double[] density = new double[hop];
            for (int k = 0; k < hop; k++)
            {
                density[k] = 10.0 * Math.Log10(power[k] / segments);
            }

            return density;
        }
    }
}
