/*
 * Plays an interleaved float array from its start, handing out consecutive slices on each Read
 * until the array's whole frames are used up.
 */
using System;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// A finite stream over an array of interleaved samples.
    /// </summary>
    public class SimpleAudioClip : RALNOFENStream
    {
        private readonly float[] samples;
        private readonly int channels;
        private readonly float samplingRate;
        private int position;

        public SimpleAudioClip(float[] samples, int channels, float samplingRate = DefaultSamplingRate)
        {
            if (channels < 1)
            {
                throw new ArgumentException("A clip needs at least one channel.", nameof(channels));
            }

            // The array reference is kept, not copied.
            this.samples = samples ?? throw new ArgumentNullException(nameof(samples));
            this.channels = channels;
            this.samplingRate = samplingRate;
        }

        public override int Channels => channels;

        /// <summary>
        /// A trailing partial frame is dropped: 7 samples on 2 channels give 3 frames, so Read
        /// stops after 6 values.
        /// </summary>
        public override int ChannelSamples => samples.Length / channels;

        public override float SamplingRate => samplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            // position counts interleaved values, so the end is frames times channels rather than
            // samples.Length.
            int copy = Math.Min(count, ChannelSamples * channels - position);
            if (copy <= 0)
            {
                return 0;
            }

            Array.Copy(samples, position, data, offset, copy);
            position += copy;
            return copy;
        }

        public override void Reset() => position = 0;
    }
}
