/*
 * Builds each interval as one CRM sentence clip, asking the stimulus's talker, callsign, colour
 * and number selections for each part.
 */
using RALNOFEN.Audio;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Renders one CRM sentence: the talker, callsign, colour and number each drawn from the stimulus's selections.
    /// </summary>
    public class RandomCRMRenderer : SoundBase
    {
        private CRMSentenceStimulus Stimulus => stimBase as CRMSentenceStimulus;

        public RandomCRMRenderer(CRMSentenceStimulus stimulus) : base(stimulus)
        {
        }

        /// <summary>
        /// The target and index arguments are not used, so target and non-target intervals are
        /// built the same way, each with a new call to the selections.
        /// </summary>
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            return SpatialReleaseLibrary.GetSRClip(new SpatialReleaseTrackInfo()
            {
                enabled = true,
                talker = Stimulus.TalkerSelection.GetTalker(),
                language = Stimulus.TalkerSelection.GetTalkerLanguage(),
                callsign = Stimulus.CallsignSelection.GetCallsign(),
                color = Stimulus.ColorSelection.GetSelectionColor(),
                number = Stimulus.NumberSelection.GetSelectionNumber()
            });
        }
    }
}
