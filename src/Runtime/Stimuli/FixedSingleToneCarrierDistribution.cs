/*
 * Gives one carrier tone at the fixed frequency Value for both target and standard, reported under
 * the Tone scheme.
 */
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli
{
	[DoubleFieldDisplay("Value", "Frequency", 250, min: 0, max: 100000, "Hz")]
	[PropertyChoiceTitle("Pure Tone (Fixed)")]
	public class FixedSingleToneCarrierDistribution : SimpleValueStore<double>, ICarrierDistribution
	{
		public ComplexCarrierTone GetCarrierTone(bool target)
		{
			return new ComplexCarrierTone(Value);
		}

		/// <summary>
		/// A one-element sequence built from GetCarrierTone.
		/// </summary>
		System.Collections.Generic.IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target)
		{
			yield return GetCarrierTone(target);
		}

		CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.Tone;
	}
}
