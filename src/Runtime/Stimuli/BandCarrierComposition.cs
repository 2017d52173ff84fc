/*
 * Builds a band of carrier tones spread around a center frequency and passes them to a selectable
 * waveform to make an audio stream. GetCarrierTones picks linear or exponential spacing. Each
 * spacing reads the center frequency for target or standard and spans Bandwidth octaves, split
 * evenly above and below that center. Each tone gets an amplitude from AmplitudeFactor and
 * AmplitudeDistribution and a random phase. The Random comes from a supplier injected through
 * IRandomizer, and that supplier has to be assigned before any tones are enumerated.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using Debug = UnityEngine.Debug;

namespace Stimuli
{
	[EnumDropdownDisplay("FrequencyDistribution", "Frequency Distribution", 0, "FrequencyDistributionChoices")]
	[DoubleFieldDisplay("Bandwidth", "Carrier Bandwidth", 1, min: 0, max: 100000, "octaves")]
	[IntFieldDisplay("CarrierCount", "Carrier Tone Count", 10000, min: 0, max: 100000, "tones")]
	[EnumDropdownDisplay("AmplitudeDistribution", "Amplitude Distribution", 2, "AmplitudeDistributionChoices")]
	[EnumDropdownDisplay("AmplitudeFactor", "Amplitude Factor", 2, "AmplitudeFactorChoices")]
	[PropertyChoiceTitle("Band")]
	public class BandCarrierComposition : StimulusPropertyGroup, ICarrierComposition, IRandomizer
	{
		/// <summary>
		/// Supplier of the Random; it is null until AssignRandomizer runs, and Randomizer invokes
		/// it again on every access.
		/// </summary>
		private Func<Random> randomizerGetter;
		[DisplayInputField("FrequencyDistribution")]
		public FrequencyDistribution FrequencyDistribution { get; set; }
		[AppendSelection(typeof(FixedCenterFrequency), typeof(RovingCenterFrequency))]
		public ICenterFrequency CenterFrequency { get; set; }
		[DisplayInputField("Bandwidth")]
		public double Bandwidth { get; set; }
		[DisplayInputField("CarrierCount")]
		public int CarrierCount { get; set; }
		[DisplayInputFieldKey("Bandwidth")]
		public string BandwidthKey { get; set; }
		[DisplayInputFieldKey("CarrierCount")]
		public string CarrierCountKey { get; set; }
		[DisplayInputField("AmplitudeDistribution")]
		public AmplitudeDistribution AmplitudeDistribution { get; set; }
		[DisplayInputField("AmplitudeFactor")]
		public AmplitudeFactor AmplitudeFactor { get; set; }
		[AppendSelection(typeof(Stimuli.Synthesized.SineWaveform), typeof(Stimuli.Synthesized.SquareWaveform), typeof(Stimuli.Synthesized.TriangleWaveform))]
		public Stimuli.Synthesized.IWaveform Waveform { get; set; }


		/// <summary>
		/// Reports a tone collection, so callers should use GetCarrierTones or GetCarrierStream,
		/// because the single-tone GetCarrierTone below throws.
		/// </summary>
		CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.ToneCollection;

		IBGCStream ICarrierComposition.GetCarrierStream(bool target)
		{
			// The tone sequence is lazy, so the waveform's enumeration is what reads the center
			// frequency and produces the random amplitudes and phases.
			return Waveform.GetStream(GetCarrierTones(target));
		}

		ComplexCarrierTone ICarrierComposition.GetCarrierTone(bool target)
		{
			throw new NotSupportedException();
		}

		Stimuli.Synthesized.IWaveform ICarrierComposition.GetWaveform()
		{
			return Waveform;
		}
		
		/// <summary>
		/// This is an iterator, so nothing runs until it is enumerated. Each new enumeration reads
		/// the center frequency again and draws new random values, so two passes over one result
		/// can differ. An unrecognised FrequencyDistribution logs an error and yields no tones.
		/// </summary>
		public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target)
		{
			switch (FrequencyDistribution)
			{
				case FrequencyDistribution.Exponential:
					foreach (var item in ExponentialDistribution(target))
						yield return item;
					break;
				case FrequencyDistribution.Linear:
					foreach (var item in LinearDistribution(target))
						yield return item;
					break;
				default:
					Debug.LogError($"Unexpected FrequencyDistribution: {FrequencyDistribution}");
					break;
			}
		}

		private IEnumerable<ComplexCarrierTone> LinearDistribution(bool target)
		{
			var frequencyCenter = CenterFrequency.GetCenterFrequency(target);
			// Bandwidth is in octaves, split evenly around the center: a 1000 Hz center with
			// Bandwidth 1 gives bounds of about 707.1 Hz and 1414.2 Hz.
			var freqLowerBound = frequencyCenter * Math.Pow(2D, -Bandwidth / 2D);
			var freqUpperBound = frequencyCenter * Math.Pow(2D, Bandwidth / 2D);
			// Equal steps in Hz let the last tone land on the upper bound. With 3 carriers in that
			// example the step is about 353.6 Hz, giving 707.1, 1060.7 and 1414.2 Hz.
			var freqDiff = (freqUpperBound - freqLowerBound) / (CarrierCount - 1);
			double freq = freqLowerBound;
			for (int carrierTone = 0; carrierTone < CarrierCount; carrierTone++)
			{
				// Arguments are evaluated left to right, so each tone computes its amplitude
				// (AmplitudeDistribution is handed the randomizer) before it draws a phase uniform
				// over [0, 2π).
				yield return new ComplexCarrierTone(
					freq,
					Complex64.FromPolarCoordinates(
						AmplitudeFactor.GetFactor(freq) *
						AmplitudeDistribution.GetFactor(Randomizer),
						Math.PI * 2 * Randomizer.NextDouble()));
				freq += freqDiff;
			}
		}

		private IEnumerable<ComplexCarrierTone> ExponentialDistribution(bool target)
		{
			var frequencyCenter = CenterFrequency.GetCenterFrequency(target);
			var freqLowerBound = frequencyCenter * Math.Pow(2D, -Bandwidth / 2D);
			var freqUpperBound = frequencyCenter * Math.Pow(2D, Bandwidth / 2D);
			// A constant ratio between neighbours spaces the tones evenly in octaves. The same
			// example gives a ratio of about 1.414 and tones at 707.1, 1000 and 1414.2 Hz.
			var freqRatio = Math.Pow(freqUpperBound / freqLowerBound, 1D / (CarrierCount - 1));
			// With one carrier the exponent 1/0 is infinite, which can make the ratio infinite.
			// Forcing it to 1 keeps freq finite, and that lone tone sits at the lower bound.
			if (double.IsNaN(freqRatio) || double.IsInfinity(freqRatio))
				freqRatio = 1D;
			double freq = freqLowerBound;
			for (int carrierTone = 0; carrierTone < CarrierCount; carrierTone++)
			{
				yield return new ComplexCarrierTone(
					freq,
					Complex64.FromPolarCoordinates(
						AmplitudeFactor.GetFactor(freq) *
						AmplitudeDistribution.GetFactor(Randomizer),
						Math.PI * 2 * Randomizer.NextDouble()));
				freq *= freqRatio;
			}
		}

		/// <summary>
		/// Invokes the injected supplier on each use, so the tone loop fetches the Random twice per
		/// tone.
		/// </summary>
		protected Random Randomizer => randomizerGetter.Invoke();
		void IRandomizer.AssignRandomizer(Func<Random> randomizerGetter) => this.randomizerGetter = randomizerGetter;
	}
}
