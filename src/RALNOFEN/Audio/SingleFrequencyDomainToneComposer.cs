using System;
using System.Collections.Generic;
using System.Numerics;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// Synthesizes a sum of carrier tones at once by an inverse FFT over the next power of two of the duration's samples
    /// (tones fall in the nearest bin of 44100 / length Hz), and plays duration seconds of it. Mono.
    /// </summary>
    public class SingleFrequencyDomainToneComposer : RALNOFENStream
    {
        private readonly float[] samples;
        private readonly TransformRMSBehavior rmsBehavior;
        private readonly double unitRMS;
        private int position;

        public SingleFrequencyDomainToneComposer(IEnumerable<ComplexCarrierTone> carrierTones, double duration, TransformRMSBehavior rmsBehavior)
        {
            int playedSamples = (int)Math.Ceiling(duration * DefaultSamplingRate);
            int length = Mathematics.GeneralMath.CeilingToPowerOfTwo(Math.Max(2, playedSamples));
            Complex[] spectrum = new Complex[length];
            foreach (ComplexCarrierTone tone in carrierTones)
            {
                int bin = (int)Math.Round(FrequencyDomain.GetComplexFrequencySample(length, tone.frequency));
                if (bin <= 0 || bin >= length / 2)
                {
                    continue;
                }

                // A real tone a·cos(ωt + φ) puts a/2·e^(iφ) in its bin and the conjugate in the mirrored bin; the inverse transform divides by N.
                Complex half = new Complex(tone.amplitude.Real, tone.amplitude.Imaginary) * (length / 2.0);
                spectrum[bin] += half;
                spectrum[length - bin] += Complex.Conjugate(half);
            }

            FrequencyDomain.Transform(spectrum, inverse: true);

            samples = new float[playedSamples];
            double sum = 0.0;
            for (int i = 0; i < length; i++)
            {
                sum += spectrum[i].Real * spectrum[i].Real;
                if (i < playedSamples)
                {
                    samples[i] = (float)spectrum[i].Real;
                }
            }

            unitRMS = Math.Sqrt(sum / length);
            this.rmsBehavior = rmsBehavior;
        }

        public override int Channels => 1;

        public override int ChannelSamples => samples.Length;

        public override int Read(float[] data, int offset, int count)
        {
            int copy = Math.Min(count, samples.Length - position);
            if (copy <= 0)
            {
                return 0;
            }

            Array.Copy(samples, position, data, offset, copy);
            position += copy;
            return copy;
        }

        public override void Reset() => position = 0;

        // BlockToRMS reports the RMS of the whole synthesized period rather than of the played part.
        protected override double[] ComputeChannelRMS() =>
            rmsBehavior == TransformRMSBehavior.BlockToRMS ? new double[] { unitRMS } : MeasureChannelRMS(this);
    }
}
