/*
 * Produces a finite run of zeros for a set channel count and length, counting the interleaved
 * values handed out so that Read stops at the end until Reset.
 */
using System;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// A stream of zeros, sampleCount samples per channel long.
    /// </summary>
    public class SilenceStream : RALNOFENStream
    {
        private readonly int channels;
        private readonly int channelSamples;
        private readonly float samplingRate;
        private int position;

        public SilenceStream(int channels, int sampleCount, float samplingRate = DefaultSamplingRate)
        {
            // A channel count below one becomes one and a negative length becomes zero, so an
            // empty stream reads nothing.
            this.channels = Math.Max(1, channels);
            channelSamples = Math.Max(0, sampleCount);
            this.samplingRate = samplingRate;
        }

        public override int Channels => channels;

        public override int ChannelSamples => channelSamples;

        public override float SamplingRate => samplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            // Example: 2 channels of 3 samples hold 6 values, so reads of 4 return 4, then 2, then
            // 0.
            int copy = Math.Min(count, channelSamples * channels - position);
            if (copy <= 0)
            {
                return 0;
            }

            Array.Clear(data, offset, copy);
            position += copy;
            return copy;
        }

        public override void Reset() => position = 0;

        /// <summary>
        /// Returns zero for each channel at once instead of reading the stream through.
        /// </summary>
        protected override double[] ComputeChannelRMS() => new double[channels];
    }
}
