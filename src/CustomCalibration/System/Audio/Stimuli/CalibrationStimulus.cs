/*
 * Holds the settings for a calibration stimulus: an RMS target, an output channel, a calibration
 * set and a frequency, which CalibrationRenderer reads each time it builds a buffer.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Parameters;

namespace Stimuli.CustomCalibration
{
    [PropertyChoiceTitle("Calibration Stimulus", "Calibration")]
    public class CalibrationStimulus : StimulusBase
    {
        public double StimulusRMS { get; set; }

        public AudioChannel PresentationChannel { get; set; }

        public AudiometricCalibration.CalibrationSet StimulusType { get; set; }

        public Calibration.Tone StimulusFrequency { get; set; }
        
        /// <summary>
        /// Each call creates a new renderer bound to this instance.
        /// </summary>
        public override SoundBase ConstructSound() => new CalibrationRenderer(this);
        public override bool HasLevelRegulation() => true;

    }
}
