/*
 * Calibration source that pairs an AudiometricCalibration calibration set with a frequency, each
 * read through its own getter.
 */
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Audiometry
{
    [PropertyGroupTitle("Calibration Source", "")]
    public interface ICalibrationSource : IPropertyGroup
    {
        AudiometricCalibration.CalibrationSet GetCalibrationSet();
        double GetFrequency();
    }
}
