using System;
using System.IO;
using NVorbis;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// A stream decoded from Ogg Vorbis as it is read.
    /// </summary>
    public class OggRALNOFENStream : RALNOFENStream
    {
        private readonly VorbisReader reader;
        private readonly double[] channelRMS;

        /// <param name="stream">The Ogg data.</param>
        /// <param name="channelRMS">The RMS of each channel when already known (it is measured otherwise).</param>
        /// <param name="closeStream">Whether disposing of this stream closes the data stream.</param>
        public OggRALNOFENStream(Stream stream, double[] channelRMS, bool closeStream)
        {
            reader = new VorbisReader(stream, closeStream);
            this.channelRMS = channelRMS != null && channelRMS.Length == reader.Channels ? (double[])channelRMS.Clone() : null;
        }

        public override int Channels => reader.Channels;

        public override int ChannelSamples => (int)Math.Min(reader.TotalSamples, Infinite - 1);

        public override float SamplingRate => reader.SampleRate;

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int total = 0;
            count -= count % channels;
            while (total < count)
            {
                int read = reader.ReadSamples(data, offset + total, count - total);
                if (read <= 0)
                {
                    break;
                }

                total += read;
            }

            return total;
        }

        public override void Reset() => reader.SeekTo(0);

        protected override double[] ComputeChannelRMS() => channelRMS ?? MeasureChannelRMS(this);

        public override void Dispose() => reader.Dispose();
    }
}
