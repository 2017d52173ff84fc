/*
 * Property group that returns the modulation rate as a double.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyGroupTitle("Modulation Rate", "")]
    public interface IModulationRate : IPropertyGroup
    {
        double GetRate();
    }
}
