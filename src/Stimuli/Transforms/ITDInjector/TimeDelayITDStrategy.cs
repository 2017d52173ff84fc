/*
 * Injects a fractional-sample ITD through ITDRendering. The microsecond delay is converted to
 * samples, and the chosen opening and closing behaviors decide where the output starts and ends.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    [PropertyChoiceTitle("Time Delay")]
    [PropertyChoiceInfo("Delays the lagging ear by a time in microseconds, to a fraction of a sample, with a chosen handling of the onset and offset.")]
    public class TimeDelayITDStrategy : StimulusPropertyGroup, IITDStrategy
    {
        [AppendSelection(typeof(FixedTimeDelay))]
        public ITimeDelay TimeDelay { get; set; }

        [AppendSelection(typeof(ExtendITDOpening), typeof(CutITDOpening))]
        public IITDOpeningBehavior OpeningBehavior { get; set; }

        [AppendSelection(typeof(ExtendITDClosing), typeof(CutITDClosing))]
        public IITDClosingBehavior ClosingBehavior { get; set; }

        IBGCStream IITDStrategy.ApplyITD(IBGCStream stream, AudioChannel leadingChannel)
        {
            // For example, 500 µs at 44100 Hz gives 22.05 samples; Render rounds this to 22 for a
            // Cut opening and up to 23 for an Extend closing.
            double delaySamples = TimeDelay.GetDelay() * 1e-6 * stream.SamplingRate;
            return ITDRendering.Render(stream, leadingChannel, delaySamples,
                OpeningBehavior.GetBehavior(), ClosingBehavior.GetBehavior());
        }
    }
}
