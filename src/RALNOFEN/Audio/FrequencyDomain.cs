using System;
using System.Numerics;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// Discrete Fourier transforms and the mapping between frequencies and transform bins.
    /// </summary>
    public static class FrequencyDomain
    {
        /// <summary>The (fractional) bin of a transform of sampleCount samples that holds the frequency.</summary>
        public static double GetComplexFrequencySample(int sampleCount, double frequency, double samplingRate = RALNOFENStream.DefaultSamplingRate) =>
            frequency * sampleCount / samplingRate;

        /// <summary>
        /// In-place radix-2 FFT of a power-of-two length. The inverse transform is scaled by 1/N, so that
        /// Transform(Transform(x), inverse: true) == x.
        /// </summary>
        public static void Transform(Complex[] data, bool inverse = false)
        {
            int n = data.Length;
            if (n == 0 || (n & (n - 1)) != 0)
            {
                throw new ArgumentException("The transform length must be a power of two.", nameof(data));
            }

            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }

                j ^= bit;
                if (i < j)
                {
                    Complex swap = data[i];
                    data[i] = data[j];
                    data[j] = swap;
                }
            }

            for (int length = 2; length <= n; length <<= 1)
            {
                double angle = 2.0 * Math.PI / length * (inverse ? 1.0 : -1.0);
                Complex step = new Complex(Math.Cos(angle), Math.Sin(angle));
                for (int start = 0; start < n; start += length)
                {
                    Complex w = Complex.One;
                    int half = length / 2;
                    for (int k = 0; k < half; k++)
                    {
                        Complex even = data[start + k];
                        Complex odd = data[start + k + half] * w;
                        data[start + k] = even + odd;
                        data[start + k + half] = even - odd;
                        w *= step;
                    }
                }
            }

            if (inverse)
            {
                for (int i = 0; i < n; i++)
                {
                    data[i] /= n;
                }
            }
        }
    }
}
