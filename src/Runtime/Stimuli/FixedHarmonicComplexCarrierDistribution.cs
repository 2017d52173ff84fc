/*
 * Lists a harmonic complex as carrier tones: multiples of the base frequency Value that lie within
 * the filter band. Each tone gets an amplitude from AmplitudeFactor and AmplitudeDistribution and
 * a random phase. Tones are produced lazily and draw from a Random supplier that must first be set
 * through IRandomizer. The target flag has no effect on the result.
 */
using System;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli
{
	[DoubleFieldDisplay("Value", "Base Frequency", 250, min: 0, max: 100000, "Hz")]
	[DoubleFieldDisplay("FilterLowerBound", "Filter Lower Bound", 200, min: 0, max: 100000, "Hz")]
	[DoubleFieldDisplay("FilterUpperBound", "Filter Upper Bound", 100000, min: 0, max: 100000, "Hz")]
	[IntFieldDisplay("HarmonicCount", "Harmonic Count", 10, min: 0, max: 10000, "tones")]
	[EnumDropdownDisplay("AmplitudeDistribution", "Amplitude Distribution", 0, "AmplitudeDistributionChoices")]
	[EnumDropdownDisplay("AmplitudeFactor", "Amplitude Factor", 2, "AmplitudeFactorChoices")]
	[PropertyChoiceTitle("Harmonic Complex (Fixed)")]
	public class FixedHarmonicComplexCarrierDistribution : SimpleValueStore<double>, ICarrierDistribution, IRandomizer
	{
		private Func<Random> randomizerGetter;
		[DisplayInputField("FilterLowerBound")]
		public double FilterLowerBound { get; set; }
		[DisplayInputField("FilterUpperBound")]
		public double FilterUpperBound { get; set; }

		[DisplayInputField("HarmonicCount")]
		public int HarmonicCount { get; set; }
		[DisplayInputFieldKey("FilterLowerBound")]
		public string FilterLowerBoundKey { get; set; }
		[DisplayInputFieldKey("FilterUpperBound")]
		public string FilterUpperBoundKey { get; set; }
		[DisplayInputFieldKey("HarmonicCount")]
		public string HarmonicCountKey { get; set; }
		[DisplayInputField("AmplitudeDistribution")]
		public AmplitudeDistribution AmplitudeDistribution { get; set; }
		[DisplayInputField("AmplitudeFactor")]
		public AmplitudeFactor AmplitudeFactor { get; set; }


		CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.ToneCollection;

		ComplexCarrierTone ICarrierDistribution.GetCarrierTone(bool target)
		{
			throw new NotSupportedException();
		}

		public System.Collections.Generic.IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target)
		{
			var fundamentalFreq = Value;
			var firstIndex = 1;
			// With the default 250 Hz base, 200 Hz lower bound and HarmonicCount 10, the loop
			// yields 11 multiples, 250 Hz up to 2750 Hz.
			var upperbound = HarmonicCount + 1;
			if (fundamentalFreq < FilterLowerBound)
			{
				//adjust the first component to be fundamentalFreq >= FilterLowerBound
				firstIndex = (int)Math.Ceiling(FilterLowerBound / fundamentalFreq);
				// Example: a 100 Hz base with a 200 Hz lower bound starts at multiple 2, and
				// HarmonicCount 10 then yields multiples 2 to 11, from 200 Hz to 1100 Hz.
				upperbound = HarmonicCount;
			}
			for (int i = 0; i < upperbound; i++)
			{
				// Multiples rise with i for a positive base, so the first one above
				// FilterUpperBound ends the whole sequence.
				var freq = fundamentalFreq * (i + firstIndex);
				//exclude components with higher freq than FilterUpperBound
				if (freq > FilterUpperBound)
					yield break;
				yield return new ComplexCarrierTone(
					freq,
					Complex64.FromPolarCoordinates(
						AmplitudeFactor.GetFactor(freq) *
						AmplitudeDistribution.GetFactor(Randomizer),
						Math.PI * 2 * Randomizer.NextDouble()));
			}
		}
		/// <summary>
		/// The supplier is invoked per use and must be assigned before enumeration.
		/// </summary>
		protected Random Randomizer => randomizerGetter.Invoke();

		void IRandomizer.AssignRandomizer(Func<Random> randomizerGetter) => this.randomizerGetter = randomizerGetter;
	}
}
