/*
 * Each component becomes one sinusoid, because HarmonicSeries.Sum gets coefficient 1 for harmonic
 * 1 and 0 for all others, and a component at or above Nyquist yields nothing.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyChoiceTitle("Sine")]
    [PropertyChoiceInfo("Each component is a sinusoid.")]
    public class SineWaveform : StimulusPropertyGroup, IWaveform
    {
        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) => HarmonicSeries.Sum(components, k => k == 1 ? 1.0 : 0.0);

        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => HarmonicSeries.Sum(new[] { component }, k => k == 1 ? 1.0 : 0.0);
    }
}
