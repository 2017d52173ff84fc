/*
 * Builds each component's triangle wave through HarmonicSeries.Sum: odd harmonic k gets 8/(π²k²),
 * always positive (k=1: 0.811, k=3: 0.090, k=5: 0.032), and even harmonics get 0 and are skipped.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyChoiceTitle("Triangle")]
    [PropertyChoiceInfo("Each component is a band-limited triangle wave of the same peak amplitude.")]
    public class TriangleWaveform : StimulusPropertyGroup, IWaveform
    {
        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) => HarmonicSeries.Sum(components, k => k % 2 == 1 ? 8.0 / (System.Math.PI * System.Math.PI * k * k) : 0.0);

        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => HarmonicSeries.Sum(new[] { component }, k => k % 2 == 1 ? 8.0 / (System.Math.PI * System.Math.PI * k * k) : 0.0);
    }
}
