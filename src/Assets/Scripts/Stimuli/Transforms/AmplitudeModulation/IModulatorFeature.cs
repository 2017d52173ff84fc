/*
 * Optional modulation feature. ApplyModulator takes an input stream together with the
 * IAmplitudeModulator modulation form and returns the resulting stream.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    /// <summary>
    /// Optional modulation features.
    /// </summary>
    [PropertyGroupTitle("Modulator Feature", "")]
    [PropertyGroupInfo("Optional modulation features.")]
    public interface IModulatorFeature : IPropertyGroup
    {
        IBGCStream ApplyModulator(IBGCStream inputStream, IAmplitudeModulator modulator);
    }
}
