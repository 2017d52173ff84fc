using System;

namespace RALNOFEN.Audio.Windowing
{
    public static class FunctionExtensions
    {
        /// <summary>
        /// The gain of a rising ramp of rampLength samples at sample index (0 at the start, rising towards 1).
        /// The ramp is the first half of the window of length 2·rampLength.
        /// </summary>
        public static double RampGain(this Function function, int index, int rampLength)
        {
            if (rampLength <= 0 || index >= rampLength)
            {
                return 1.0;
            }

            if (index < 0)
            {
                return 0.0;
            }

            double t = index / (double)rampLength;
            switch (function)
            {
                case Function.Hann:
                case Function.Hanning:
                    return 0.5 * (1.0 - Math.Cos(Math.PI * t));
                case Function.BlackmanHarris:
                    return 0.35875
                        - 0.48829 * Math.Cos(Math.PI * t)
                        + 0.14128 * Math.Cos(2.0 * Math.PI * t)
                        - 0.01168 * Math.Cos(3.0 * Math.PI * t);
                case Function.Exponential:
                    // Rises 60 dB over the ramp, from silence at its first sample.
                    return t == 0.0 ? 0.0 : Math.Pow(10.0, -3.0 * (1.0 - t));
                case Function.HALF_COSINE:
                    return Math.Sin(0.5 * Math.PI * t);
                default:
                    throw new ArgumentException($"Unexpected windowing function: {function}", nameof(function));
            }
        }
    }
}
