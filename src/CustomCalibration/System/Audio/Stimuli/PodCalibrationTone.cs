/*
 * Holds the settings for one calibration tone at Frequency with RMS TargetRMS on
 * PresentationChannel, rendered by PodCalibrationToneRenderer.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.CustomCalibration
{
    [PropertyChoiceTitle("Pod Calibration Tone", "PodCalibrationTone", ChoiceRenderingModifier.None)]
    public class PodCalibrationTone : StimulusBase
    {
        public AudioChannel PresentationChannel { get; set; }

        public double TargetRMS { get; set; }

        public double Frequency { get; set; }

        public override SoundBase ConstructSound() => new PodCalibrationToneRenderer(this);
        public override bool HasLevelRegulation() => true;

    }
}
