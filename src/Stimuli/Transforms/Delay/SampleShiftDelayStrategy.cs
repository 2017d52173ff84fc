/*
 * Delays a stream by the chosen whole number of samples, taken from the selected sample shift and
 * FixedSampleShift by default.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Delay
{
    [PropertyChoiceTitle("Sample Shift")]
    [PropertyChoiceInfo("Delays the stimulus by a whole number of samples of silence.")]
    public class SampleShiftDelayStrategy : StimulusPropertyGroup, IDelayStrategy
    {
        [AppendSelection(typeof(FixedSampleShift))]
        public ISampleShift SampleShift { get; set; }

        IBGCStream IDelayStrategy.ApplyDelay(IBGCStream stream)
        {
            // The offset goes first and 0 second, the same Center call TimeShiftDelayStrategy uses
            // for whole-sample delays.
            return stream.Center(SampleShift.GetSampleOffset(), 0);
        }
    }
}
