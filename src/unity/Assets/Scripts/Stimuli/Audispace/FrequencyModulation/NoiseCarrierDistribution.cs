/*
 * Generates a noise band's carrier tones lazily, so each enumeration draws fresh frequencies,
 * magnitudes and phases and two passes over one result differ. CenterFrequency places the band's
 * middle for target or standard, Bandwidth sets its width in octaves, and CarrierCount sets how
 * many tones are drawn. The single-tone method throws, in line with the ToneCollection scheme
 * reported.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>
    /// A band of noise as a set of carrier tones: frequencies drawn uniformly (in Hz) across the band,
    /// Rayleigh magnitudes and random phases, so the tones add up to Gaussian noise whose colour the
    /// amplitude factor sets.
    /// </summary>
    [DoubleFieldDisplay("Bandwidth", "Carrier Bandwidth", 1, min: 0, max: 100000, "octaves")]
    [IntFieldDisplay("CarrierCount", "Carrier Tone Count", 1000, 1, 100000, "tones")]
    [EnumDropdownDisplay("AmplitudeFactor", "Noise Color", 2, "AmplitudeFactorChoices")]
    [PropertyChoiceTitle("Noise")]
    public class NoiseCarrierDistribution : StimulusPropertyGroup, ICarrierDistribution, IRandomizer
    {
        /// <summary>
        /// This is set through AssignRandomizer; until then any use of Randomizer throws a
        /// NullReferenceException, so it must be assigned before the tones are enumerated.
        /// </summary>
        private Func<Random> randomizerGetter;

        [AppendSelection(typeof(FixedCenterFrequency), typeof(RovingCenterFrequency))]
        public ICenterFrequency CenterFrequency { get; set; }

        [DisplayInputField("Bandwidth")]
        public double Bandwidth { get; set; }

        [DisplayInputField("CarrierCount")]
        public int CarrierCount { get; set; }

        [DisplayInputField("AmplitudeFactor")]
        public AmplitudeFactor AmplitudeFactor { get; set; }

        CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.ToneCollection;

        ComplexCarrierTone ICarrierDistribution.GetCarrierTone(bool target)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target)
        {
            double frequencyCenter = CenterFrequency.GetCenterFrequency(target);
            // The band edges sit half the bandwidth to each side in octaves: a 1000 Hz centre with
            // 1 octave gives 1000·2^−0.5 ≈ 707 Hz up to 1000·2^0.5 ≈ 1414 Hz, and 0 octaves puts
            // both edges on the centre.
            double freqLowerBound = frequencyCenter * Math.Pow(2D, -Bandwidth / 2D);
            double freqUpperBound = frequencyCenter * Math.Pow(2D, Bandwidth / 2D);
            for (int carrierTone = 0; carrierTone < CarrierCount; carrierTone++)
            {
                double freq = Randomizer.NextDouble(freqLowerBound, freqUpperBound);
                // The magnitude is the colour factor at this frequency times a Rayleigh draw, and
                // the phase is uniform over 0 to 2π.
                yield return new ComplexCarrierTone(
                    freq,
                    Complex64.FromPolarCoordinates(
                        AmplitudeFactor.GetFactor(freq) *
                        AmplitudeDistribution.Rayleigh.GetFactor(Randomizer),
                        Math.PI * 2 * Randomizer.NextDouble()));
            }
        }

        /// <summary>
        /// The getter is invoked on every access, three times per tone, so the generator it returns
        /// fixes the whole random sequence.
        /// </summary>
        protected Random Randomizer => randomizerGetter.Invoke();
        void IRandomizer.AssignRandomizer(Func<Random> randomizerGetter) => this.randomizerGetter = randomizerGetter;
    }
}
