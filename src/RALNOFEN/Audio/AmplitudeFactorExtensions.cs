using System;

namespace RALNOFEN.Audio
{
    public static class AmplitudeFactorExtensions
    {
        /// <summary>The frequency at which every slope gives a factor of 1.</summary>
        private const double ReferenceFrequency = 1000.0;

        /// <summary>
        /// The amplitude factor of a tone at <paramref name="frequency"/> Hz: (frequency / 1 kHz) raised to
        /// the slope's power (-1, -1/2, 0, 1/2 or 1).
        /// </summary>
        public static double GetFactor(this AmplitudeFactor factor, double frequency)
        {
            switch (factor)
            {
                case AmplitudeFactor.Brown: return ReferenceFrequency / frequency;
                case AmplitudeFactor.Pink: return Math.Sqrt(ReferenceFrequency / frequency);
                case AmplitudeFactor.White: return 1.0;
                case AmplitudeFactor.Blue: return Math.Sqrt(frequency / ReferenceFrequency);
                case AmplitudeFactor.Violet: return frequency / ReferenceFrequency;
                default: throw new ArgumentException($"Unexpected AmplitudeFactor: {factor}", nameof(factor));
            }
        }
    }
}
