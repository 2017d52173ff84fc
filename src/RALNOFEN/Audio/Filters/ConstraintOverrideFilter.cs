/*
 * Passes its input through untouched with the same RMS, but replaces the presentation constraints
 * of every channel with ones built from the calibration set and frequency given to the
 * constructor.
 */
using System.Collections.Generic;
using RALNOFEN.Audio.Audiometry;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Passes its input through, declaring for every channel the given calibration set and frequency.
    /// </summary>
    public class ConstraintOverrideFilter : SimpleFilter
    {
        private readonly AudiometricCalibration.CalibrationSet calibrationSet;
        private readonly double frequency;

        public ConstraintOverrideFilter(IBGCStream stream, AudiometricCalibration.CalibrationSet calibrationSet, double frequency)
            : base(stream)
        {
            this.calibrationSet = calibrationSet;
            this.frequency = frequency;
        }

        public override int Read(float[] data, int offset, int count) => stream.Read(data, offset, count);

        protected override double[] ComputeChannelRMS() => InputRMS();

        public override IEnumerable<PresentationConstraints> GetPresentationConstraints()
        {
            // A new array is built on each call, one entry per channel, whatever the input itself
            // reported.
            PresentationConstraints[] constraints = new PresentationConstraints[Channels];
            for (int c = 0; c < constraints.Length; c++)
            {
                constraints[c] = new PresentationConstraints(calibrationSet, frequency);
            }

            return constraints;
        }
    }
}
