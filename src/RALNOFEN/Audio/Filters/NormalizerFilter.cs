using System;
using System.Linq;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Scales a stream so that it plays at a level in dB SPL through the headphone calibration (<see cref="Calibration"/>).
    /// The loudest channel is brought to the calibrated RMS of its ear and the other channels keep their balance to it.
    /// </summary>
    public class NormalizerFilter : ScaleFilter
    {
        public NormalizerFilter(IBGCStream stream, double presentationLevel, Calibration.Source source = Calibration.Source.Custom, bool safetyLimit = true)
            : base(stream, GetFactors(stream, presentationLevel, source, safetyLimit))
        {
        }

        private static double[] GetFactors(IBGCStream stream, double presentationLevel, Calibration.Source source, bool safetyLimit)
        {
            (double left, double right) = Calibration.GetLevelFactors(presentationLevel, source);
            return LevelScaling(stream, left, right, safetyLimit);
        }

        /// <summary>
        /// The channel factors that bring the stream's loudest channel to the target RMS of each ear (a mono stream takes the left ear's).
        /// With safetyLimit, the factors are lowered so that no sample exceeds full scale.
        /// </summary>
        internal static double[] LevelScaling(IBGCStream stream, double leftRMS, double rightRMS, bool safetyLimit)
        {
            double[] rms = stream.GetChannelRMS().ToArray();
            double loudest = rms.Where(x => !double.IsNaN(x)).DefaultIfEmpty(0.0).Max();
            double[] factors = new double[stream.Channels];
            if (loudest <= 0.0)
            {
                return factors;
            }

            for (int c = 0; c < factors.Length; c++)
            {
                factors[c] = (c == 1 ? rightRMS : leftRMS) / loudest;
            }

            if (safetyLimit)
            {
                double peak = MeasurePeak(stream, factors);
                if (peak > 1.0)
                {
                    UnityEngine.Debug.LogWarning($"Level limited by {20.0 * Math.Log10(peak):0.0} dB to avoid clipping.");
                    for (int c = 0; c < factors.Length; c++)
                    {
                        factors[c] /= peak;
                    }
                }
            }

            return factors;
        }

        // The largest scaled sample of the stream (of its first seconds when it is endless); leaves the stream reset.
        private static double MeasurePeak(IBGCStream stream, double[] factors)
        {
            int channels = stream.Channels;
            long maxSamples = stream.ChannelSamples == Infinite ? (long)(5.0 * stream.SamplingRate) * channels : long.MaxValue;
            float[] buffer = new float[4096 * channels];
            double peak = 0.0;
            long total = 0;
            int read;
            stream.Reset();
            while (total < maxSamples && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    peak = Math.Max(peak, Math.Abs(buffer[i] * factors[i % channels]));
                }

                total += read;
            }

            stream.Reset();
            return peak;
        }
    }
}
