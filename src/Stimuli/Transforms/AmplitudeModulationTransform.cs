/*
 * Amplitude-modulates a stream by pairing a chosen modulator with a chosen modulator feature, each
 * picked from a fixed list of types.
 */
using UnityEngine;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// Provides an IStimulusTransform which modulates the amplitude of the underlying signal
    /// given a certain AmplitudeModulator and ModulatorFeature.
    /// </summary>
    [PropertyChoiceTitle("Amplitude Modulation")]
    [PropertyChoiceInfo("Applies amplitude modulation to the underlying signal.")]
    public class AmplitudeModulationTransform : TransformBase
    {
        [AppendSelection(typeof(AmplitudeModulation.NegativeCosineModulator), typeof(AmplitudeModulation.SineModulator), typeof(AmplitudeModulation.SineModulatedEnvelopeModulator))]
        public AmplitudeModulation.IAmplitudeModulator AmplitudeModulator { get; set; }

        [AppendSelection(typeof(AmplitudeModulation.StandardModulator), typeof(AmplitudeModulation.InterauralInversionModulator))]
        public AmplitudeModulation.IModulatorFeature ModulatorFeature { get; set; }

        protected override IBGCStream ApplyTransform(IBGCStream inputStream)
        {
            // The feature receives both the stream and the modulator and returns the result, so
            // how the modulation is applied is up to the feature.
            return ModulatorFeature.ApplyModulator(inputStream, AmplitudeModulator);
        }
    }
}
