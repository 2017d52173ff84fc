/*
 * Filters each channel of an interleaved stream with a second-order recursive filter whose
 * coefficients are worked out once in the constructor from the kind, critical frequency and Q,
 * then divided by a0. Read pulls samples from the input and runs them through the difference
 * equation in place, keeping the last two inputs and outputs of each channel; Reset clears that
 * memory along with rewinding the input. The reported RMS is either passed on from the input or
 * measured from the filtered output, as the chosen RMS behavior says.
 */
using System;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// A second-order IIR filter (the audio-EQ-cookbook biquads), applied to each channel.
    /// </summary>
    public class BiQuadFilter : SimpleFilter
    {
        public enum Kind
        {
            Lowpass,
            Highpass,
            Bandpass,
            Notch
        }

        /// <summary>
        /// The coefficients are already divided by a0, so the difference equation needs no division
        /// per sample.
        /// </summary>
        private readonly double b0, b1, b2, a1, a2;
        private readonly TransformRMSBehavior rmsBehavior;
        /// <summary>
        /// Per-channel memory: the previous one and two inputs (x1, x2) and outputs (y1, y2).
        /// </summary>
        private readonly double[] x1, x2, y1, y2;

        public BiQuadFilter(IBGCStream stream, Kind kind, double criticalFrequency, double qFactor, TransformRMSBehavior rmsBehavior)
            : base(stream)
        {
            // The frequency must lie strictly between 0 and half the sampling rate; for a 44100 Hz
            // stream anything from 22050 Hz up is refused.
            if (criticalFrequency <= 0.0 || criticalFrequency >= stream.SamplingRate / 2.0)
            {
                throw new ArgumentOutOfRangeException(nameof(criticalFrequency), $"The critical frequency must lie between 0 and {stream.SamplingRate / 2.0} Hz.");
            }

            if (qFactor <= 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(qFactor), "The quality factor must be positive.");
            }

            this.rmsBehavior = rmsBehavior;
            double w0 = 2.0 * Math.PI * criticalFrequency / stream.SamplingRate;
            double cos = Math.Cos(w0);
            // alpha sets the bandwidth: a larger Q gives a smaller alpha and so a narrower
            // response.
            double alpha = Math.Sin(w0) / (2.0 * qFactor);
            double nb0, nb1, nb2;
            switch (kind)
            {
                case Kind.Lowpass:
                    nb0 = (1.0 - cos) / 2.0;
                    nb1 = 1.0 - cos;
                    nb2 = (1.0 - cos) / 2.0;
                    break;
                case Kind.Highpass:
                    nb0 = (1.0 + cos) / 2.0;
                    nb1 = -(1.0 + cos);
                    nb2 = (1.0 + cos) / 2.0;
                    break;
                case Kind.Bandpass:
                    nb0 = alpha;
                    nb1 = 0.0;
                    nb2 = -alpha;
                    break;
                case Kind.Notch:
                    nb0 = 1.0;
                    nb1 = -2.0 * cos;
                    nb2 = 1.0;
                    break;
                default:
                    throw new ArgumentException($"Unexpected filter kind: {kind}", nameof(kind));
            }

            double a0 = 1.0 + alpha;
            b0 = nb0 / a0;
            b1 = nb1 / a0;
            b2 = nb2 / a0;
            a1 = -2.0 * cos / a0;
            a2 = (1.0 - alpha) / a0;

            int channels = stream.Channels;
            x1 = new double[channels];
            x2 = new double[channels];
            y1 = new double[channels];
            y2 = new double[channels];
        }

        public override int Read(float[] data, int offset, int count)
        {
            int read = stream.Read(data, offset, count);
            int channels = Channels;
            for (int i = 0; i < read; i++)
            {
                // Samples are interleaved, so sample i belongs to channel i modulo the channel
                // count, and each channel keeps its own history.
                int c = i % channels;
                double x = data[offset + i];
                double y = b0 * x + b1 * x1[c] + b2 * x2[c] - a1 * y1[c] - a2 * y2[c];
                x2[c] = x1[c];
                x1[c] = x;
                y2[c] = y1[c];
                y1[c] = y;
                data[offset + i] = (float)y;
            }

            return read;
        }

        public override void Reset()
        {
            stream.Reset();
            Array.Clear(x1, 0, x1.Length);
            Array.Clear(x2, 0, x2.Length);
            Array.Clear(y1, 0, y1.Length);
            Array.Clear(y2, 0, y2.Length);
        }

        protected override double[] ComputeChannelRMS() =>
            rmsBehavior == TransformRMSBehavior.BlockToRMS ? InputRMS() : MeasureChannelRMS(this);
    }
}
