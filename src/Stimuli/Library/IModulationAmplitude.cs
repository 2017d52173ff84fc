/*
 * Property group that supplies the modulation amplitude as a double. It sits in the
 * AmplitudeModulation namespace beside the form and rate groups.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    /// <summary>
    /// The amplitude of modulation.
    /// </summary>
    [PropertyGroupTitle("Modulation Amplitude", "")]
    [PropertyGroupInfo("The amplitude of modulation.")]
    public interface IModulationAmplitude : IPropertyGroup
    {
        double GetAmplitude();
    }
}
