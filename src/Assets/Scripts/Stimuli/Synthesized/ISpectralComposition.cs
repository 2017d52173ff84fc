/*
 * Property group whose GetFrequencies yields the component frequencies as doubles. Because it
 * returns an IEnumerable, the sequence may be computed again on each enumeration.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Stipulates how frequencies are selected
    /// </summary>
    [PropertyGroupTitle("Spectral Composition", "")]
    [PropertyGroupInfo("Stipulates how frequencies are selected")]
    public interface ISpectralComposition : IPropertyGroup
    {
        IEnumerable<double> GetFrequencies();
    }
}
