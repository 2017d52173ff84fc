/*
 * Property group that exposes an integer harmonic count through GetCount.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Harmonic Count", "")]
    public interface IHarmonicCount : IPropertyGroup
    {
        int GetCount();
    }
}
