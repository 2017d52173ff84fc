/*
 * Sums several input streams into one, sample by sample. Each stream is checked for compatibility
 * with those already added, and each addition drops the cached RMS. Read clears the requested
 * frames and then passes each stream in turn through StreamMixing.ReadFrames into that same
 * region, sharing one scratch buffer; it reports the frame count of the longest stream. Reset and
 * Dispose are passed on to every input.
 */
using System;
using System.Collections.Generic;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Mixes streams by adding their samples; lasts as long as the longest. Mono streams feed every channel of a stereo mix.
    /// </summary>
    public class StreamAdder : RALNOFENStream
    {
        private readonly List<IBGCStream> streams = new List<IBGCStream>();
        private float[] scratch = new float[0];

        public StreamAdder(IEnumerable<IBGCStream> streams)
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
            // The mix has changed, so any RMS computed earlier has to be computed again.
            InvalidateRMS();
        }

        public override int Channels => StreamMixing.Channels(streams);

        public override float SamplingRate => StreamMixing.SamplingRate(streams);

        public override int ChannelSamples
        {
            get
            {
                // With no inputs the length is 0.
                int longest = 0;
                foreach (IBGCStream stream in streams)
                {
                    longest = Math.Max(longest, stream.ChannelSamples);
                }

                return longest;
            }
        }

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            // Only whole frames are served; if count is not a multiple of the channel count, its
            // last samples are left untouched.
            int frames = count / channels;
            // The cleared region is the base that every stream's frames go into; frames a shorter
            // stream does not reach stay silent.
            Array.Clear(data, offset, frames * channels);
            int longest = 0;
            foreach (IBGCStream stream in streams)
            {
                // One scratch buffer is shared by all streams and only grows, up to the largest
                // frames × channels needed.
                if (scratch.Length < frames * stream.Channels)
                {
                    scratch = new float[frames * stream.Channels];
                }

                int read = 0;
                // ReadFrames may return fewer frames than asked, so it is called again until the
                // request is met or the stream returns none.
                while (read < frames)
                {
                    int got = StreamMixing.ReadFrames(stream, channels, scratch, frames - read, data, offset + read * channels, true);
                    if (got == 0)
                    {
                        break;
                    }

                    read += got;
                }

                longest = Math.Max(longest, read);
            }

            // For a 100-frame request where one stream gives 40 frames and another gives 100, the
            // result is 100 frames.
            return longest * channels;
        }

        public override void Reset()
        {
            foreach (IBGCStream stream in streams)
            {
                stream.Reset();
            }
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
