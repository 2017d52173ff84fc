/*
 * Turns each component straight into a SineWave without HarmonicSeries, so no Nyquist limit is
 * applied here, and the set overload wraps the waves in a StreamAdder even for a single component.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyChoiceTitle("Sine")]
    [PropertyChoiceInfo("A single sinusoid per component.")]
    public class SingleSineWaveform : StimulusPropertyGroup, IWaveform
    {
        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) =>
            new StreamAdder(components.Select(component => (IBGCStream)new SineWave(component)));

        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => new SineWave(component);
    }
}
