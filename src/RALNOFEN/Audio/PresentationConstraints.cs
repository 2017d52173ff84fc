using RALNOFEN.Audio.Audiometry;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// What a channel's content asks of the presentation hardware: the calibration set (tone, band, broadband) and its frequency.
    /// </summary>
    public class PresentationConstraints
    {
        public readonly AudiometricCalibration.CalibrationSet calibrationSet;
        public readonly double frequency;

        /// <summary>True when the constraints were merged from channels that asked for different things.</summary>
        public readonly bool compromise;

        public PresentationConstraints(AudiometricCalibration.CalibrationSet calibrationSet, double frequency, bool compromise = false)
        {
            this.calibrationSet = calibrationSet;
            this.frequency = frequency;
            this.compromise = compromise;
        }

        /// <summary>
        /// Merges the constraints of two mixed signals: equal ones stay, null gives way to the other,
        /// and differing ones become a broadband compromise.
        /// </summary>
        public static PresentationConstraints Combine(PresentationConstraints a, PresentationConstraints b)
        {
            if (a == null)
            {
                return b;
            }

            if (b == null)
            {
                return a;
            }

            if (a.calibrationSet == b.calibrationSet &&
                (a.frequency == b.frequency || (double.IsNaN(a.frequency) && double.IsNaN(b.frequency))))
            {
                return (a.compromise || !b.compromise) ? a : b;
            }

            return new PresentationConstraints(AudiometricCalibration.CalibrationSet.Broadband, double.NaN, true);
        }
    }
}
