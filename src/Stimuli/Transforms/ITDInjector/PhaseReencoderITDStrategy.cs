/*
 * Injects an ITD by handing the stream, the delay in seconds and the leading ear to the chosen
 * phase reencoder, which is the whole-spectrum one by default.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    [PropertyChoiceTitle("Phase Reencoder")]
    [PropertyChoiceInfo("Produces the ITD by shifting the phase of the lagging ear's spectrum, without onset or offset cues.")]
    public class PhaseReencoderITDStrategy : StimulusPropertyGroup, IITDStrategy
    {
        [AppendSelection(typeof(FixedTimeDelay))]
        public ITimeDelay TimeDelay { get; set; }

        [AppendSelection(typeof(SpectralPhaseReencoder))]
        public IPhaseReencoderStrategy ReencoderStrategy { get; set; }

        IBGCStream IITDStrategy.ApplyITD(IBGCStream stream, AudioChannel leadingChannel)
        {
            // The 1e-6 factor turns microseconds into seconds, the unit SpectralPhaseReencoder
            // multiplies by frequency in hertz.
            return ReencoderStrategy.ApplyITD(stream, TimeDelay.GetDelay() * 1e-6, leadingChannel);
        }
    }
}
