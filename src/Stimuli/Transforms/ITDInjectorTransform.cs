/*
 * Applies an interaural time difference to a stream, using a selectable ITD strategy and a
 * selectable leading ear.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// Provides an IStimulusTransform which produces an ITD over the underlying stimulus via some methodology.
    /// </summary>
    [PropertyChoiceTitle("ITD Injector")]
    [PropertyChoiceInfo("Applies an Interaural Time Difference to the underlying stimulus.")]
    public class ITDInjectorTransform : TransformBase
    {
        [AppendSelection(typeof(ITDInjector.SampleShiftITDStrategy), typeof(ITDInjector.TimeDelayITDStrategy), typeof(ITDInjector.PhaseReencoderITDStrategy))]
        public ITDInjector.IITDStrategy ITDStrategy { get; set; }

        /// <summary>
        /// The choices offered here are LeftLeadingEar, RightLeadingEar and RandomLeadingEar.
        /// </summary>
        [AppendSelection(typeof(LeftLeadingEar), typeof(RightLeadingEar), typeof(RandomLeadingEar))]
        public ILeadingEar LeadingEar { get; set; }

        protected override IBGCStream ApplyTransform(IBGCStream inputStream)
        {
            // The leading ear's Channel is asked once per ApplyTransform, and its result is passed
            // to the strategy.
            return ITDStrategy.ApplyITD(inputStream, LeadingEar.Channel());
        }
    }
}
