/*
 * Supplies a gain of 1 for every sample asked for, without end, so applying it leaves a stream
 * unchanged.
 */
using System;

namespace RALNOFEN.Audio.Envelopes
{
    /// <summary>
    /// An endless envelope of unit gain.
    /// </summary>
    public class ConstantEnvelope : IBGCEnvelopeStream
    {
        public int Samples => RALNOFENStream.Infinite;

        public float SamplingRate => RALNOFENStream.DefaultSamplingRate;

        public int Read(float[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                data[offset + i] = 1f;
            }

            // A negative count writes nothing and reports 0.
            return Math.Max(0, count);
        }

        public void Reset()
        {
        }
    }
}
