/*
 * Joins streams end to end; the output width is that of the widest part. Read drains the current
 * part through StreamMixing, which widens mono parts, and moves on when a part returns nothing.
 * Reset rewinds every part and starts over from the first. Dispose disposes every part, so added
 * streams belong to the concatenator.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// Plays streams one after the other. Mono streams are copied to every channel of a stereo sequence.
    /// </summary>
    public class StreamConcatenator : RALNOFENStream
    {
        private readonly List<IBGCStream> streams = new List<IBGCStream>();
        private float[] scratch = new float[0];
        /// <summary>
        /// Index of the part Read is draining; it only grows until Reset.
        /// </summary>
        private int current;

        public StreamConcatenator(params IBGCStream[] streams)
        {
            foreach (IBGCStream stream in streams)
            {
                AddStream(stream);
            }
        }

        public void AddStream(IBGCStream stream)
        {
            StreamMixing.CheckCompatible(streams, stream);
            streams.Add(stream);
            // The cached RMS no longer describes the lengthened sequence.
            InvalidateRMS();
        }

        public override int Channels => StreamMixing.Channels(streams);

        public override float SamplingRate => StreamMixing.SamplingRate(streams);

        public override int ChannelSamples
        {
            get
            {
                long total = 0;
                foreach (IBGCStream stream in streams)
                {
                    if (stream.ChannelSamples == Infinite)
                    {
                        return Infinite;
                    }

                    total += stream.ChannelSamples;
                }

                // Capped one below Infinite so that a long finite total is not taken for an
                // endless stream.
                return (int)System.Math.Min(total, Infinite - 1);
            }
        }

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            // A count that is not a whole number of frames is rounded down.
            int frames = count / channels;
            int written = 0;
            while (written < frames && current < streams.Count)
            {
                IBGCStream stream = streams[current];
                int want = frames - written;
                if (scratch.Length < want * stream.Channels)
                {
                    scratch = new float[want * stream.Channels];
                }

                int read = StreamMixing.ReadFrames(stream, channels, scratch, want, data, offset + written * channels, false);
                written += read;
                // Example: a 3-frame mono part followed by a stereo part, with count 10. The mono
                // part's 3 frames go to both channels. Its next read returns 0, which advances
                // current. The stereo part then fills the last 2 frames at offset 6.
                if (read == 0)
                {
                    current++;
                }
            }

            return written * channels;
        }

        public override void Reset()
        {
            foreach (IBGCStream stream in streams)
            {
                stream.Reset();
            }

            current = 0;
        }

        public override IEnumerable<PresentationConstraints> GetPresentationConstraints() =>
            StreamMixing.CombineConstraints(streams, Channels);

        public override void Dispose()
        {
            foreach (IBGCStream stream in streams)
            {
                stream.Dispose();
            }
        }
    }
}
