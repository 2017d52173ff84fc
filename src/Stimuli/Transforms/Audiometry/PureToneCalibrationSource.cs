/*
 * Selects the pure tone calibration set at a stored frequency, from 125 to 16000 Hz and 1000 Hz by
 * default.
 */
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Audiometry
{
    [PropertyChoiceTitle("Pure Tone")]
    [PropertyChoiceInfo("Level set by the pure tone calibration at a frequency.")]
    [DoubleFieldDisplay("Value", "Calibration Frequency", 1000.0, 125.0, 16000.0, "Hz")]
    public class PureToneCalibrationSource : SimpleValueStore<double>, ICalibrationSource
    {
        AudiometricCalibration.CalibrationSet ICalibrationSource.GetCalibrationSet() => AudiometricCalibration.CalibrationSet.PureTone;
        /// <summary>
        /// The stored value becomes the frequency argument that LevelRegulatorTransform passes to
        /// AudiometricRegulate.
        /// </summary>
        double ICalibrationSource.GetFrequency() => Value;
    }
}
