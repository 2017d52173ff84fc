/*
 * Reads the whole finite input into memory at construction and plays it from a start frame,
 * wrapping past the end back to the beginning, for one full length.
 */
using System;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Starts a finite stream part-way through and wraps its beginning round to the end.
    /// </summary>
    public class CyclicalRotationFilter : SimpleFilter
    {
        private readonly float[] samples;
        private readonly int startFrame;
        private int position;

        public CyclicalRotationFilter(IBGCStream stream, int rotationSamples)
            : base(stream)
        {
            samples = ReadAll(stream);
            int frames = stream.ChannelSamples;
            // The rotation is reduced into 0 to frames-1 even when negative; e.g. a rotation of -3
            // with 10 frames starts at frame 7.
            startFrame = frames == 0 ? 0 : ((rotationSamples % frames) + frames) % frames;
        }

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int copy = Math.Min(count, samples.Length - position);
            int start = startFrame * channels;
            for (int i = 0; i < copy; i++)
            {
                data[offset + i] = samples[(start + position + i) % samples.Length];
            }

            position += Math.Max(0, copy);
            return Math.Max(0, copy);
        }

        /// <summary>
        /// Reset only rewinds; the samples already held are played again.
        /// </summary>
        public override void Reset() => position = 0;

        protected override double[] ComputeChannelRMS() => InputRMS();
    }
}
