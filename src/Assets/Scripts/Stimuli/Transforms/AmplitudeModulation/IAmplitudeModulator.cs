/*
 * Modulation form contract. GetEnvelope supplies the envelope stream, and TimeToCycleCount maps an
 * integer count of cycles to a double time value.
 */
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    /// <summary>
    /// The base form of the modulation.
    /// </summary>
    [PropertyGroupTitle("Modulation Form", "")]
    [PropertyGroupInfo("The base form of the modulation.")]
    public interface IAmplitudeModulator : IPropertyGroup
    {
        IBGCEnvelopeStream GetEnvelope();
        double TimeToCycleCount(int cycles);
    }
}
