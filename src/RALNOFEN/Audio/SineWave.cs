/*
 * Generates an endless mono sinusoid at the default sampling rate by evaluating the tone at each
 * sample index, so every Read fills the whole request.
 */
using System;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// An endless mono sinusoid.
    /// </summary>
    public class SineWave : RALNOFENStream
    {
        private readonly ComplexCarrierTone tone;
        private readonly double angularStep;
        private long position;

        public SineWave(double amplitude, double frequency)
            : this(new ComplexCarrierTone(frequency, amplitude))
        {
        }

        public SineWave(ComplexCarrierTone tone)
        {
            this.tone = tone;
            // Phase advance per sample in radians; 1000 Hz gives 2π·1000/44100 ≈ 0.1425.
            angularStep = 2.0 * Math.PI * tone.frequency / DefaultSamplingRate;
        }

        public override int Channels => 1;

        public override int ChannelSamples => Infinite;

        public override int Read(float[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                data[offset + i] = (float)tone.amplitude.RealRotation(angularStep * position);
                position++;
            }

            return count;
        }

        public override void Reset() => position = 0;

        /// <summary>
        /// Uses the analytic RMS of a sinusoid, the amplitude's magnitude over √2, instead of
        /// measuring the first seconds of the stream.
        /// </summary>
        protected override double[] ComputeChannelRMS() => new double[] { tone.amplitude.Magnitude / Math.Sqrt(2.0) };
    }
}
