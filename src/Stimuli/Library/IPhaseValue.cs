/*
 * Property group that supplies a single phase value as a double.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Phase", "")]
    public interface IPhaseValue : IPropertyGroup
    {
        double GetPhase();
    }
}
