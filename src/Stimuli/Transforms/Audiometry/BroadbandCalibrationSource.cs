/*
 * Selects the broadband calibration set for level regulation and stores no settings of its own.
 */
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Audiometry
{
    [PropertyChoiceTitle("Broadband")]
    [PropertyChoiceInfo("Level set by the broadband noise calibration.")]
    public class BroadbandCalibrationSource : StimulusPropertyGroup, ICalibrationSource
    {
        AudiometricCalibration.CalibrationSet ICalibrationSource.GetCalibrationSet() => AudiometricCalibration.CalibrationSet.Broadband;
        /// <summary>
        /// NaN stands in for the frequency; LevelRegulatorTransform passes it on to
        /// AudiometricRegulate as its frequency argument.
        /// </summary>
        double ICalibrationSource.GetFrequency() => double.NaN;
    }
}
