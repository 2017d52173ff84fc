/*
 * Routes a mono or stereo input to a stereo output in which the unchosen ear is silent, and
 * reports RMS and presentation constraints per output channel to match. Read fetches as many input
 * frames as fit in the requested output, then writes each frame's first input channel to the left
 * and its last to the right, which for a mono input is the same sample.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Makes a stereo stream that carries its input in the chosen channel (or both) and silence in the other.
    /// A mono input is copied to the chosen channels; a stereo input keeps its chosen channels.
    /// </summary>
    public class ChannelSelectionFilter : SimpleFilter
    {
        private readonly AudioChannel channel;
        /// <summary>
        /// Scratch buffer for input samples; it grows to the largest request and is reused.
        /// </summary>
        private float[] buffer = new float[0];

        public ChannelSelectionFilter(IBGCStream stream, AudioChannel channel)
            : base(stream)
        {
            if (stream.Channels > 2)
            {
                throw new System.ArgumentException("Only mono and stereo streams can be routed to a channel.", nameof(stream));
            }

            this.channel = channel;
        }

        public override int Channels => 2;

        /// <summary>
        /// Any channel value other than Right keeps the left ear and any other than Left keeps the
        /// right, so a value that is neither keeps both.
        /// </summary>
        private bool LeftOn => channel != AudioChannel.Right;

        private bool RightOn => channel != AudioChannel.Left;

        public override int Read(float[] data, int offset, int count)
        {
            int inChannels = stream.Channels;
            // The output has two samples a frame; an odd count drops its last sample, e.g. count 7
            // gives 3 frames and returns 6.
            int frames = count / 2;
            int needed = frames * inChannels;
            if (buffer.Length < needed)
            {
                buffer = new float[needed];
            }

            int readFrames = stream.Read(buffer, 0, needed) / inChannels;
            for (int i = 0; i < readFrames; i++)
            {
                float left = buffer[i * inChannels];
                float right = buffer[i * inChannels + inChannels - 1];
                data[offset + 2 * i] = LeftOn ? left : 0f;
                data[offset + 2 * i + 1] = RightOn ? right : 0f;
            }

            return readFrames * 2;
        }

        protected override double[] ComputeChannelRMS()
        {
            double[] input = InputRMS();
            return new double[]
            {
                LeftOn ? input[0] : 0.0,
                RightOn ? input[input.Length - 1] : 0.0
            };
        }

        public override IEnumerable<PresentationConstraints> GetPresentationConstraints()
        {
            PresentationConstraints[] input = stream.GetPresentationConstraints().ToArray();
            PresentationConstraints left = input.Length > 0 ? input[0] : null;
            PresentationConstraints right = input.Length > 0 ? input[input.Length - 1] : null;
            return new PresentationConstraints[] { LeftOn ? left : null, RightOn ? right : null };
        }
    }
}
