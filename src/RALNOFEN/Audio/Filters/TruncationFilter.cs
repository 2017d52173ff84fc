/*
 * Caps its input at the smaller of sampleCount and the input's length, counting the interleaved
 * samples it passes on and never asking the input for more than remain; Reset rewinds both the
 * count and the input.
 */
using System;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Ends its input after a number of samples per channel.
    /// </summary>
    public class TruncationFilter : SimpleFilter
    {
        private readonly int channelSamples;
        private int position;

        public TruncationFilter(IBGCStream stream, int sampleCount)
            : base(stream)
        {
            channelSamples = Math.Max(0, Math.Min(sampleCount, stream.ChannelSamples));
        }

        public override int ChannelSamples => channelSamples;

        public override int Read(float[] data, int offset, int count)
        {
            // A stereo stream cut to 100 frames allows 200 samples: after 150 have been read, a
            // request for 100 reads only 50, and later requests read 0.
            int remaining = channelSamples * Channels - position;
            int read = stream.Read(data, offset, Math.Min(count, remaining));
            position += read;
            return read;
        }

        public override void Reset()
        {
            position = 0;
            stream.Reset();
        }
    }
}
