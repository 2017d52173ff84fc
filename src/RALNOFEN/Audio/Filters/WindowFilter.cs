using System;
using RALNOFEN.Audio.Windowing;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Fades its input in over the first rampSamples and out over the last, optionally cutting it to a total length first.
    /// The reported RMS stays the input's: the ramps shape the edges, not the sound's level.
    /// </summary>
    public class WindowFilter : SimpleFilter
    {
        private readonly Function function;
        private readonly int rampSamples;
        private readonly int channelSamples;
        private int position;

        public WindowFilter(IBGCStream stream, Function function, int rampSamples, int totalSamples = -1)
            : base(stream)
        {
            this.function = function;
            int length = totalSamples >= 0 ? Math.Min(totalSamples, stream.ChannelSamples) : stream.ChannelSamples;
            if (length == Infinite)
            {
                throw new ArgumentException("An endless stream needs a total length to be windowed.", nameof(totalSamples));
            }

            channelSamples = length;
            this.rampSamples = Math.Max(0, Math.Min(rampSamples, length / 2));
        }

        public override int ChannelSamples => channelSamples;

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int remaining = channelSamples * channels - position;
            int read = stream.Read(data, offset, Math.Min(count, remaining));
            for (int i = 0; i < read; i++)
            {
                int frame = (position + i) / channels;
                int fromEnd = channelSamples - 1 - frame;
                double gain = function.RampGain(Math.Min(frame, fromEnd), rampSamples);
                data[offset + i] = (float)(data[offset + i] * gain);
            }

            position += read;
            return read;
        }

        public override void Reset()
        {
            position = 0;
            stream.Reset();
        }

        protected override double[] ComputeChannelRMS() => InputRMS();
    }
}
