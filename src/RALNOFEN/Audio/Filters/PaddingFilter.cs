/*
 * Wraps one input stream with preSamples frames of zeros before it and postSamples frames after
 * it, in the interleaved sample layout. A single counter of interleaved samples walks through
 * three ranges in order: the leading zeros, the input's own samples, then the trailing zeros. Read
 * serves as much of a request as those ranges allow, and Reset rewinds both the counter and the
 * input.
 */
using System;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Puts silence before and after its input. The reported RMS stays the input's: padding does not change a sound's level.
    /// </summary>
    public class PaddingFilter : SimpleFilter
    {
        private readonly int preSamples;
        private readonly int postSamples;
        /// <summary>
        /// Counts interleaved samples over all channels, not frames.
        /// </summary>
        private int position;

        public PaddingFilter(IBGCStream stream, int preSamples, int postSamples)
            : base(stream)
        {
            // Negative padding counts are taken as zero.
            this.preSamples = Math.Max(0, preSamples);
            this.postSamples = Math.Max(0, postSamples);
        }

        public override int ChannelSamples =>
            stream.ChannelSamples == Infinite ? Infinite : preSamples + stream.ChannelSamples + postSamples;

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int written = 0;
            // Padding is given per channel, so each range is scaled by the channel count: 3 frames
            // of stereo padding end the leading zeros at sample 6.
            int preEnd = preSamples * channels;
            if (position < preEnd)
            {
                int zeros = Math.Min(count, preEnd - position);
                Array.Clear(data, offset, zeros);
                written += zeros;
                position += zeros;
            }

            if (written < count && position >= preEnd)
            {
                int bodyEnd = stream.ChannelSamples == Infinite ? int.MaxValue : preEnd + stream.ChannelSamples * channels;
                if (position < bodyEnd)
                {
                    int read = stream.Read(data, offset + written, Math.Min(count - written, bodyEnd - position));
                    written += read;
                    position += read;
                    if (read == 0)
                    {
                        // If the input ends before its reported length, position jumps straight to
                        // the trailing range so the end padding still follows.
                        position = bodyEnd;
                    }
                }

                // An endless input never reaches the trailing zeros.
                if (written < count && position >= bodyEnd && bodyEnd != int.MaxValue)
                {
                    int end = bodyEnd + postSamples * channels;
                    int zeros = Math.Min(count - written, end - position);
                    if (zeros > 0)
                    {
                        Array.Clear(data, offset + written, zeros);
                        written += zeros;
                        position += zeros;
                    }
                }
            }

            return written;
        }

        public override void Reset()
        {
            position = 0;
            stream.Reset();
        }

        protected override double[] ComputeChannelRMS() => InputRMS();
    }
}
