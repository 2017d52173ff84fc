/*
 * Builds each component's square wave through HarmonicSeries.Sum: odd harmonic k gets 4/(πk) with
 * alternating sign (k=1: +1.273, k=3: −0.424, k=5: +0.255), and even harmonics get 0 and are
 * skipped.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyChoiceTitle("Square")]
    [PropertyChoiceInfo("Each component is a band-limited square wave of the same peak amplitude.")]
    public class SquareWaveform : StimulusPropertyGroup, IWaveform
    {
        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) => HarmonicSeries.Sum(components, k => k % 2 == 1 ? (k % 4 == 1 ? 4.0 : -4.0) / (System.Math.PI * k) : 0.0);

        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => HarmonicSeries.Sum(new[] { component }, k => k % 2 == 1 ? (k % 4 == 1 ? 4.0 : -4.0) / (System.Math.PI * k) : 0.0);
    }
}
