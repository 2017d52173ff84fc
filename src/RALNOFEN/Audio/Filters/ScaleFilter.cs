/*
 * Scales each channel of its input by its own constant gain as samples are read, and reports the
 * input's per-channel RMS scaled by the absolute value of that gain.
 */
using System;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Multiplies each channel by a factor.
    /// </summary>
    public class ScaleFilter : SimpleFilter
    {
        private readonly double[] factors;

        public ScaleFilter(IBGCStream stream, double factor)
            : base(stream)
        {
            factors = new double[stream.Channels];
            for (int c = 0; c < factors.Length; c++)
            {
                factors[c] = factor;
            }
        }

        public ScaleFilter(IBGCStream stream, double[] channelFactors)
            : base(stream)
        {
            if (channelFactors.Length != stream.Channels)
            {
                throw new ArgumentException("One factor is needed for each channel.", nameof(channelFactors));
            }

            // A copy, so that later changes to the caller's array do not change the gains.
            factors = (double[])channelFactors.Clone();
        }

        public override int Read(float[] data, int offset, int count)
        {
            int read = stream.Read(data, offset, count);
            int channels = factors.Length;
            for (int i = 0; i < read; i++)
            {
                // i % channels gives the channel of each interleaved sample, counted from offset.
                data[offset + i] = (float)(data[offset + i] * factors[i % channels]);
            }

            return read;
        }

        protected override double[] ComputeChannelRMS()
        {
            double[] rms = InputRMS();
            for (int c = 0; c < rms.Length; c++)
            {
                // RMS is linear in gain and ignores sign: a factor of -0.5 turns an input RMS of
                // 0.2 into 0.1.
                rms[c] *= Math.Abs(factors[c]);
            }

            return rms;
        }
    }
}
