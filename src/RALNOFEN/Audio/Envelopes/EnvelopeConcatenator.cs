/*
 * Plays a list of envelopes back to back as one envelope: Read drains the current envelope and
 * moves to the next when it returns 0, and Samples adds up their lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Audio.Envelopes
{
    /// <summary>
    /// Plays envelopes one after the other.
    /// </summary>
    public class EnvelopeConcatenator : IBGCEnvelopeStream
    {
        private readonly List<IBGCEnvelopeStream> envelopes;
        /// <summary>
        /// Index of the envelope now being read; it only grows until Reset.
        /// </summary>
        private int current;

        public EnvelopeConcatenator(params IBGCEnvelopeStream[] envelopes)
        {
            this.envelopes = envelopes.ToList();
        }

        public int Samples
        {
            get
            {
                long total = 0;
                foreach (IBGCEnvelopeStream envelope in envelopes)
                {
                    // A single endless envelope makes the whole sequence endless.
                    if (envelope.Samples == RALNOFENStream.Infinite)
                    {
                        return RALNOFENStream.Infinite;
                    }

                    total += envelope.Samples;
                }

                // The sum is kept in a long so the addition cannot overflow an int, then capped at
                // one less than Infinite so a finite total never equals that marker.
                return (int)Math.Min(total, RALNOFENStream.Infinite - 1);
            }
        }

        public float SamplingRate => envelopes.Count > 0 ? envelopes[0].SamplingRate : RALNOFENStream.DefaultSamplingRate;

        public int Read(float[] data, int offset, int count)
        {
            int written = 0;
            while (written < count && current < envelopes.Count)
            {
                int read = envelopes[current].Read(data, offset + written, count - written);
                written += read;
                // A zero read marks the end of that envelope; the loop then asks the next one for
                // the rest, so one call can span several envelopes.
                if (read == 0)
                {
                    current++;
                }
            }

            return written;
        }

        public void Reset()
        {
            foreach (IBGCEnvelopeStream envelope in envelopes)
            {
                envelope.Reset();
            }

            // Every envelope is restarted, not only those already read, and reading begins again
            // at the first.
            current = 0;
        }
    }
}
