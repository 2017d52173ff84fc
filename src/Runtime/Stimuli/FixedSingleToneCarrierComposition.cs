/*
 * Describes a single pure tone at the fixed frequency Value, ignoring the target flag, and renders
 * it through the selected waveform.
 */
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli
{
	[DoubleFieldDisplay("Value", "Frequency", 250, min: 0, max: 100000, "Hz")]
	[PropertyChoiceTitle("Pure Tone (Fixed)")]
	public class FixedSingleToneCarrierComposition : SimpleValueStore<double>, ICarrierComposition
	{
		[AppendSelection(typeof(Stimuli.Synthesized.SingleSineWaveform), typeof(Stimuli.Synthesized.SquareWaveform), typeof(Stimuli.Synthesized.TriangleWaveform))]
		public Stimuli.Synthesized.IWaveform Waveform { get; set; }

        public ComplexCarrierTone GetCarrierTone(bool target)
		{
			return new ComplexCarrierTone(Value);
		}

		/// <summary>
		/// Wraps the one tone so that callers asking for a collection still get a sequence of one.
		/// </summary>
		System.Collections.Generic.IEnumerable<ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target)
		{
			yield return GetCarrierTone(target);
		}

		CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.Tone;

		IBGCStream ICarrierComposition.GetCarrierStream(bool target)
		{
			// Uses the waveform's single-tone stream overload, matching the Tone scheme reported
			// above.
			return Waveform.GetStream(GetCarrierTone(target));
		}

		Stimuli.Synthesized.IWaveform ICarrierComposition.GetWaveform()
		{
			return Waveform;
		}
	}
}
