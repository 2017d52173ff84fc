/*
 * A stimulus level that stays at one stored dB HL value.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Audiometry
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Stimulus Level", DefaultLevel, -20.0, 120.0, "dB HL")]
    public class FixedAudiometricStimulusLevel : SimpleValueStore<double>, IAudiometricStimulusLevel
    {
        /// <summary>
        /// Used both as the field's default and by LevelRegulatorTransform's constructor.
        /// </summary>
        public const double DefaultLevel = 60.0;

        double IAudiometricStimulusLevel.GetStimulusLevel() => Value;
    }
}
