/*
 * Holds the settings for a verification stimulus rendered by VerificationRenderer, which regulates
 * its level to StimulusLevel.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Parameters;

namespace Stimuli.CustomCalibration
{
    [PropertyChoiceTitle("Verification Stimulus", "Verification")]
    public class VerificationStimulus : StimulusBase
    {
        /// <summary>
        /// Chooses the regulation path: when true the renderer uses AudiometricRegulate, otherwise
        /// a NormalizerFilter built with CalibrationSource.
        /// </summary>
        public bool UsePod { get; set; }

        public double StimulusLevel { get; set; }

        public AudiometricCalibration.CalibrationSet StimulusType { get; set; }

        public Calibration.Tone StimulusFrequency { get; set; }

        public AudioChannel PresentationChannel { get; set; }

        /// <summary>
        /// The renderer reads this only when UsePod is false.
        /// </summary>
        public Calibration.Source CalibrationSource { get; set; }

        public override SoundBase ConstructSound() => new VerificationRenderer(this);
        public override bool HasLevelRegulation() => true;

    }
}
