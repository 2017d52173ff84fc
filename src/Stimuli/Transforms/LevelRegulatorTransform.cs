using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.Transforms.Audiometry;

namespace Stimuli.Transforms
{
    /// <summary>
    /// Sets the level of the underlying stimulus in dB HL through the audiometric calibration of its stimulus set.
    /// </summary>
    [PropertyChoiceTitle("Level Regulation")]
    [PropertyChoiceInfo("Sets the presentation level of the underlying stimulus, in dB HL, by the audio calibration.")]
    public class LevelRegulatorTransform : TransformBase
    {
        [AppendSelection(typeof(FixedAudiometricStimulusLevel), typeof(RovingAudiometricStimulusLevel), typeof(ControlledAudiometricStimulusLevel))]
        public IAudiometricStimulusLevel StimulusLevel { get; set; }

        [AppendSelection(typeof(BroadbandCalibrationSource), typeof(PureToneCalibrationSource), typeof(NarrowbandCalibrationSource))]
        public ICalibrationSource CalibrationSource { get; set; }

        public LevelRegulatorTransform()
        {
            // Made in code (BatteryManager adds one to unregulated assessments): start from the defaults.
            StimulusLevel = new FixedAudiometricStimulusLevel { Value = FixedAudiometricStimulusLevel.DefaultLevel };
            CalibrationSource = new BroadbandCalibrationSource();
            ((IPropertyGroup)StimulusLevel).SetParent(this);
            ((IPropertyGroup)CalibrationSource).SetParent(this);
        }

        protected override IBGCStream ApplyTransform(IBGCStream inputStream)
        {
            return inputStream.AudiometricRegulate(
                StimulusLevel.GetStimulusLevel(),
                CalibrationSource.GetCalibrationSet(),
                CalibrationSource.GetFrequency(),
                true);
        }
    }
}
