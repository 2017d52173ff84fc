/*
 * Splices two envelope streams. Reads pass through the first until the switch sample. After that,
 * the second stream, advanced once by switchSample plus the skip, fills the rest. position counts
 * output samples across calls, and afterPrimed makes that advance happen only once. Reset rewinds
 * both streams and clears both fields.
 */
using RALNOFEN.Audio.Envelopes;

namespace Stimuli.Transforms.AmplitudeModulation
{
    /// <summary>
    /// Follows one envelope up to a switch sample, then continues another copy of it advanced by a skip (half a
    /// modulation period inverts the modulation's phase).
    /// </summary>
    internal class InversionEnvelope : IBGCEnvelopeStream
    {
        private readonly IBGCEnvelopeStream before;
        private readonly IBGCEnvelopeStream after;
        private readonly int switchSample;
        private readonly int skipSamples;
        private long position;
        private bool afterPrimed;

        public InversionEnvelope(IBGCEnvelopeStream before, IBGCEnvelopeStream after, int switchSample, int skipSamples)
        {
            this.before = before;
            this.after = after;
            this.switchSample = switchSample;
            this.skipSamples = skipSamples;
        }

        public int Samples => before.Samples;

        public float SamplingRate => before.SamplingRate;

        public int Read(float[] data, int offset, int count)
        {
            int total = 0;
            if (position < switchSample)
            {
                // Caps the read at the switch sample, so a single call can cross the boundary and
                // finish from the second stream.
                int read = before.Read(data, offset, (int)System.Math.Min(count, switchSample - position));
                position += read;
                total += read;
                // An early end of the first stream ends the whole envelope.
                if (read == 0)
                {
                    return 0;
                }
            }

            if (total < count && position >= switchSample)
            {
                if (!afterPrimed)
                {
                    // Skip the second copy to where the first left off, plus the phase shift.
                    float[] skip = new float[1024];
                    // Discards switchSample + skipSamples values in 1024-sample chunks, stopping
                    // early if the second stream runs out; e.g. 8820 + 2205 gives 11025.
                    long remaining = switchSample + (long)skipSamples;
                    while (remaining > 0)
                    {
                        int read = after.Read(skip, 0, (int)System.Math.Min(skip.Length, remaining));
                        if (read == 0)
                        {
                            break;
                        }
                        remaining -= read;
                    }
                    afterPrimed = true;
                }

                // Output sample p now comes from the second stream's sample p + skipSamples.
                int readAfter = after.Read(data, offset + total, count - total);
                position += readAfter;
                total += readAfter;
            }
            return total;
        }

        public void Reset()
        {
            before.Reset();
            after.Reset();
            position = 0;
            afterPrimed = false;
        }
    }
}
