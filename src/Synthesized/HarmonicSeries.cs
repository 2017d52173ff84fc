using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Mathematics;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Builds band-limited periodic waveforms as sums of sinusoids: each component becomes its harmonics up to the
    /// Nyquist frequency, harmonic k getting coefficient(k) times the component's magnitude and k times its phase.
    /// </summary>
    internal static class HarmonicSeries
    {
        public static IBGCStream Sum(IEnumerable<ComplexCarrierTone> components, Func<int, double> coefficient)
        {
            List<IBGCStream> streams = components
                .SelectMany(component => Expand(component, coefficient))
                .Select(tone => (IBGCStream)new SineWave(tone))
                .ToList();

            if (streams.Count == 1)
            {
                return streams[0];
            }
            return new StreamAdder(streams);
        }

        private static IEnumerable<ComplexCarrierTone> Expand(ComplexCarrierTone component, Func<int, double> coefficient)
        {
            double magnitude = component.amplitude.Magnitude;
            double phase = Math.Atan2(component.amplitude.Imaginary, component.amplitude.Real);
            double nyquist = RALNOFENStream.DefaultSamplingRate / 2.0;

            for (int k = 1; k * component.frequency < nyquist; k++)
            {
                double c = coefficient(k);
                if (c != 0.0)
                {
                    yield return new ComplexCarrierTone(k * component.frequency, Complex64.FromPolarCoordinates(c * magnitude, k * phase));
                }
            }
        }
    }
}
