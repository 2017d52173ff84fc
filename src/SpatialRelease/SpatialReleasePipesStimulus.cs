/*
 * Configures the spatial-release pipes stimulus as one target track and two masking tracks, each
 * selectable among the listed types. It creates the SpatialReleasePipesRenderer that reads these
 * tracks while building sound, and reports whether talker folders exist for the languages the
 * tracks use.
 */
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("CRM Spatial Release Pipes", "CRMSpatialReleasePipes")]
    public class SpatialReleasePipesStimulus : StimulusBase, ISpatialReleaseLanguageUser
    {
        [AppendSelection(typeof(TargetCRMPipesTrack))]
        public ITargetPipesTrack TargetProperties { get; set; }

        [AppendSelection(typeof(MaskingPipesTrack), typeof(DisabledMaskingTrack)), PropertyGroupTitle("Masking Track 1")]
        public IMaskingPipesTrack MaskingTrackA { get; set; }

        [AppendSelection(typeof(MaskingPipesTrack), typeof(DisabledMaskingTrack)), PropertyGroupTitle("Masking Track 2")]
        public IMaskingPipesTrack MaskingTrackB { get; set; }

        public override SoundBase ConstructSound()
        {
            return new SpatialReleasePipesRenderer(this);
        }

        /// <summary>
        /// A language counts only if some track uses it. Every talker of that language must then be
        /// present, not only the talkers the tracks pick.
        /// </summary>
        public override bool GetHasRequiredModules()
        {
            for (TalkerLanguage talkerLanguage = TalkerLanguage.English; talkerLanguage < TalkerLanguage.MAX; talkerLanguage++)
            {
                if (GetUsesLanguage(talkerLanguage) && !SpatialReleaseLibrary.GetCRMAvailable(talkerLanguage))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike GetUsesLanguage, this expects all three track properties to be set.
        /// </summary>
        public override bool HasLevelRegulation()
        {
            return base.HasLevelRegulation() || ((TargetProperties.HasLevelRegulation() && MaskingTrackA.HasLevelRegulation()) && MaskingTrackB.HasLevelRegulation());
        }

        public bool GetUsesLanguage(TalkerLanguage language)
        {
            return (TargetProperties != null && TargetProperties.GetTalkerLanguage() == language) ||
                    (MaskingTrackA != null && MaskingTrackA.GetTalkerLanguage() == language) ||
                    (MaskingTrackB != null && MaskingTrackB.GetTalkerLanguage() == language);
        }
    }
}
