/*
 * Wraps a gain function of time as an endless envelope stream that fills each request by
 * evaluating the function sample by sample.
 */
using System;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;

namespace Stimuli.Transforms.AmplitudeModulation
{
    /// <summary>
    /// An endless envelope whose gain at time t (seconds) is given by a function.
    /// </summary>
    internal class ModulationEnvelope : IBGCEnvelopeStream
    {
        private readonly Func<double, double> gain;
        private long position;

        public ModulationEnvelope(Func<double, double> gain)
        {
            this.gain = gain;
        }

        public int Samples => RALNOFENStream.Infinite;

        public float SamplingRate => RALNOFENStream.DefaultSamplingRate;

        public int Read(float[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Time is the running sample index divided by this envelope's own SamplingRate,
                // and it carries over between reads until Reset.
                data[offset + i] = (float)gain(position / (double)SamplingRate);
                position++;
            }
            // Always returns count, so a reader never sees an end.
            return count;
        }

        public void Reset() => position = 0;
    }
}
