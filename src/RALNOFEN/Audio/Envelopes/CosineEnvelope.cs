using System;

namespace RALNOFEN.Audio.Envelopes
{
    /// <summary>
    /// A raised-cosine ramp of fixed length.
    /// </summary>
    public class CosineEnvelope : IBGCEnvelopeStream
    {
        private readonly float[] gains;
        private int position;

        private CosineEnvelope(float[] gains)
        {
            this.gains = gains;
        }

        /// <summary>
        /// Half a Hamming window lasting duration seconds: the rising half when open is true (a fade in),
        /// the falling half otherwise (a fade out).
        /// </summary>
        public static CosineEnvelope HammingWindow(double duration, bool open)
        {
            int length = Math.Max(1, (int)Math.Round(duration * RALNOFENStream.DefaultSamplingRate));
            float[] gains = new float[length];
            for (int i = 0; i < length; i++)
            {
                double t = open ? i / (double)length : 1.0 - (i + 1) / (double)length;
                gains[i] = (float)(0.54 - 0.46 * Math.Cos(Math.PI * t));
            }

            return new CosineEnvelope(gains);
        }

        public int Samples => gains.Length;

        public float SamplingRate => RALNOFENStream.DefaultSamplingRate;

        public int Read(float[] data, int offset, int count)
        {
            int copy = Math.Min(count, gains.Length - position);
            if (copy <= 0)
            {
                return 0;
            }

            Array.Copy(gains, position, data, offset, copy);
            position += copy;
            return copy;
        }

        public void Reset() => position = 0;
    }
}
