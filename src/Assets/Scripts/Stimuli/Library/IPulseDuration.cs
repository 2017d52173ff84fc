/*
 * Property group that supplies one pulse duration as a double.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Pulse Duration", "")]
    public interface IPulseDuration : IPropertyGroup
    {
        double GetPulseDuration();
    }
}
