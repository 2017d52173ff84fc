/*
 * Selects the narrowband calibration set at a stored center frequency, from 125 to 16000 Hz and
 * 1000 Hz by default.
 */
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Audiometry
{
    [PropertyChoiceTitle("Narrowband")]
    [PropertyChoiceInfo("Level set by the narrowband noise calibration at a center frequency.")]
    [DoubleFieldDisplay("Value", "Center Frequency", 1000.0, 125.0, 16000.0, "Hz")]
    public class NarrowbandCalibrationSource : SimpleValueStore<double>, ICalibrationSource
    {
        AudiometricCalibration.CalibrationSet ICalibrationSource.GetCalibrationSet() => AudiometricCalibration.CalibrationSet.Narrowband;
        /// <summary>
        /// The stored value becomes the frequency argument that LevelRegulatorTransform passes to
        /// AudiometricRegulate.
        /// </summary>
        double ICalibrationSource.GetFrequency() => Value;
    }
}
