/*
 * Builds the tones of a harmonic complex on a roving fundamental, the base class's DoubleValue.
 * GetCarrierTones yields its multiples from the first one at or above FilterLowerBound, stopping
 * at the first above FilterUpperBound. Each tone gets a random phase and an amplitude from a
 * frequency-dependent factor times a randomly drawn distribution factor.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>
    /// A harmonic complex whose fundamental roves, with the harmonics and amplitudes of FixedHarmonicComplexCarrierDistribution.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Base Frequency Lower Bound", 200.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Base Frequency Upper Bound", 300.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Base Frequency Central Value", 250.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Base Frequency Roving Radius", 50.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Base Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("FilterLowerBound", "Filter Lower Bound", 200, min: 0, max: 100000, "Hz")]
    [DoubleFieldDisplay("FilterUpperBound", "Filter Upper Bound", 100000, min: 0, max: 100000, "Hz")]
    [IntFieldDisplay("HarmonicCount", "Harmonic Count", 10, min: 0, max: 10000, "tones")]
    [EnumDropdownDisplay("AmplitudeDistribution", "Amplitude Distribution", 0, "AmplitudeDistributionChoices")]
    [EnumDropdownDisplay("AmplitudeFactor", "Amplitude Factor", 2, "AmplitudeFactorChoices")]
    [PropertyChoiceTitle("Harmonic Complex (Roving)")]
    public class RovingHarmonicComplexCarrierDistribution : RandomizingDoubleProperty, ICarrierDistribution
    {
        [DisplayInputField("FilterLowerBound")]
        public double FilterLowerBound { get; set; }

        [DisplayInputField("FilterUpperBound")]
        public double FilterUpperBound { get; set; }

        [DisplayInputField("HarmonicCount")]
        public int HarmonicCount { get; set; }

        [DisplayInputField("AmplitudeDistribution")]
        public AmplitudeDistribution AmplitudeDistribution { get; set; }

        [DisplayInputField("AmplitudeFactor")]
        public AmplitudeFactor AmplitudeFactor { get; set; }

        CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.ToneCollection;

        /// <summary>
        /// The scheme reported above is ToneCollection, so this single-tone entry point refuses and
        /// callers must use GetCarrierTones.
        /// </summary>
        ComplexCarrierTone ICarrierDistribution.GetCarrierTone(bool target)
        {
            throw new NotSupportedException("A harmonic complex has several tones: use GetCarrierTones.");
        }

        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target)
        {
            // Read once so every tone of this call is a multiple of the same fundamental.
            double fundamentalFreq = DoubleValue;
            int firstIndex = 1;
            int upperbound = HarmonicCount + 1;
            // Below the filter, indexing starts at the first multiple at or above FilterLowerBound
            // and HarmonicCount tones are tried; otherwise HarmonicCount + 1 are tried, starting
            // at the fundamental. Example: fundamental 150 with lower bound 200 gives firstIndex
            // ceil(1.33) = 2 and tones 300 to 1650 Hz; fundamental 250 gives 250 to 2750 Hz.
            if (fundamentalFreq < FilterLowerBound)
            {
                firstIndex = (int)Math.Ceiling(FilterLowerBound / fundamentalFreq);
                upperbound = HarmonicCount;
            }

            for (int i = 0; i < upperbound; i++)
            {
                double freq = fundamentalFreq * (i + firstIndex);
                // With a positive fundamental the frequencies rise with i, so once one passes
                // FilterUpperBound none after it could fit, and the sequence ends.
                if (freq > FilterUpperBound)
                {
                    yield break;
                }

                // Each tone draws its own phase and distribution factor, so two calls with the
                // same fundamental give different complexes.
                yield return new ComplexCarrierTone(
                    freq,
                    Complex64.FromPolarCoordinates(
                        AmplitudeFactor.GetFactor(freq) * AmplitudeDistribution.GetFactor(Randomizer),
                        Math.PI * 2 * Randomizer.NextDouble()));
            }
        }
    }
}
