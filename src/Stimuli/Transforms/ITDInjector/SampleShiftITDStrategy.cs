/*
 * Injects an ITD of a whole number of samples through ITDRendering, with onset and offset both
 * extended so neither ear loses samples.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    [PropertyChoiceTitle("Sample Shift")]
    [PropertyChoiceInfo("Delays the lagging ear by a whole number of samples, onset and offset included.")]
    public class SampleShiftITDStrategy : StimulusPropertyGroup, IITDStrategy
    {
        [AppendSelection(typeof(FixedSampleShift))]
        public ISampleShift SampleShift { get; set; }

        IBGCStream IITDStrategy.ApplyITD(IBGCStream stream, AudioChannel leadingChannel)
        {
            // The int offset arrives as a double with no fraction, so Interpolate reads each of
            // the lagging ear's samples at a whole position and copies it exactly.
            return ITDRendering.Render(stream, leadingChannel, SampleShift.GetSampleOffset(),
                EnvelopeOffsetBehavior.Extend, EnvelopeOffsetBehavior.Extend);
        }
    }
}
