/*
 * Applies the modulator's envelope to the input stream as a whole, with no per-channel handling,
 * so every channel gets the same modulation.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyChoiceTitle("Standard")]
    [PropertyChoiceInfo("The same modulation in every channel.")]
    public class StandardModulator : StimulusPropertyGroup, IModulatorFeature
    {
        IBGCStream IModulatorFeature.ApplyModulator(IBGCStream inputStream, IAmplitudeModulator modulator)
        {
            return inputStream.ApplyEnvelope(modulator.GetEnvelope());
        }
    }
}
