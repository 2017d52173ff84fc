/*
 * Waveform that builds an IBGCStream from complex carrier tones. One GetStream overload takes a
 * sequence of components and the other takes a single component.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// The waveform of the components.
    /// </summary>
    [PropertyGroupTitle("Waveform", "")]
    [PropertyGroupInfo("The waveform of the components.")]
    public interface IWaveform : IPropertyGroup
    {
        IBGCStream GetStream(IEnumerable<ComplexCarrierTone> components);
        IBGCStream GetStream(ComplexCarrierTone component);
    }
}
