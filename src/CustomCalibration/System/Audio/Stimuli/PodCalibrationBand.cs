/*
 * Holds the settings for a noise band rendered by PodCalibrationBandRenderer, which sizes its
 * spectral grid from Duration and scales the result to TargetRMS.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.CustomCalibration
{
    [PropertyChoiceTitle("Pod Calibration Band", "PodCalibrationBand", ChoiceRenderingModifier.None)]
    public class PodCalibrationBand : StimulusBase
    {
        public AudioChannel PresentationChannel { get; set; }

        public double TargetRMS { get; set; }

        public double LowerFrequency { get; set; }

        public double UpperFrequency { get; set; }

        /// <summary>
        /// Set this to NaN to have the renderer treat the band as broadband.
        /// </summary>
        public double CenterFrequency { get; set; }

        /// <summary>
        /// Defaults to 30 seconds, which gives lines about 0.021 Hz apart.
        /// </summary>
        public double Duration { get; set; } = 30.0;

        public override SoundBase ConstructSound() => new PodCalibrationBandRenderer(this);
        public override bool HasLevelRegulation() => true;

    }
}
