/*
 * Scales every channel of an interleaved stream, frame by frame, by gains read from an envelope,
 * so the output stops as soon as either the envelope or the input runs out.
 */
using System;
using RALNOFEN.Audio.Envelopes;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Multiplies every channel of its input by an envelope; ends with the shorter of the two.
    /// </summary>
    public class EnvelopeFilter : SimpleFilter
    {
        private readonly IBGCEnvelopeStream envelope;
        private readonly TransformRMSBehavior rmsBehavior;
        private float[] envelopeBuffer = new float[0];

        public EnvelopeFilter(IBGCStream stream, IBGCEnvelopeStream envelope, TransformRMSBehavior rmsBehavior)
            : base(stream)
        {
            this.envelope = envelope ?? throw new ArgumentNullException(nameof(envelope));
            this.rmsBehavior = rmsBehavior;
        }

        public override int ChannelSamples => Math.Min(stream.ChannelSamples, envelope.Samples);

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int frames = count / channels;
            if (envelopeBuffer.Length < frames)
            {
                envelopeBuffer = new float[frames];
            }

            // The envelope is read first, and only as many input frames as it supplied are
            // requested, so the input never moves past the envelope's end.
            int envelopeFrames = envelope.Read(envelopeBuffer, 0, frames);
            int read = stream.Read(data, offset, envelopeFrames * channels);
            int readFrames = read / channels;
            for (int i = 0; i < readFrames; i++)
            {
                for (int c = 0; c < channels; c++)
                {
                    // One gain per frame applies to all channels of that frame.
                    data[offset + i * channels + c] *= envelopeBuffer[i];
                }
            }

            return readFrames * channels;
        }

        public override void Reset()
        {
            // Both are rewound together so gains and samples stay aligned on the next play.
            stream.Reset();
            envelope.Reset();
        }

        protected override double[] ComputeChannelRMS() =>
            rmsBehavior == TransformRMSBehavior.BlockToRMS ? InputRMS() : MeasureChannelRMS(this);
    }
}
