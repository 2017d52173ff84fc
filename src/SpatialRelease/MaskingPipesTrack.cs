/*
 * Exposes a masker track's three settings (talker choice, callsign choice, transforms) through the
 * common masking-track interface and the pipes-specific one. Each interface member forwards to one
 * of these properties. GetEnabled always returns true.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.Transforms;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// A sounding masker track of the pipes task: a CRM sentence whose talker and callsign are chosen for
    /// each trial, played through the track's own transforms.
    /// </summary>
    [PropertyChoiceTitle("Enabled")]
    public class MaskingPipesTrack : StimulusPropertyGroup, IMaskingPipesTrack
    {
        [AppendSelection(typeof(CustomRandomTalker), typeof(RandomTalker), typeof(FixedTalker))]
        public ITalkerSelection TalkerSelection { get; set; }

        [AppendSelection(typeof(DrawFromTargetCallsign), typeof(MatchTargetCallsign), typeof(FixedMaskerCallsign))]
        public IMaskerCallsignSelection CallsignSelection { get; set; }

        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection MaskerTransforms { get; set; }

        bool ICommonMaskingTrack.GetEnabled() => true;

        bool ICommonMaskingTrack.HasLevelRegulation() => MaskerTransforms.HasLevelRegulation();

        Talker ICommonMaskingTrack.GetTalker() => TalkerSelection.GetTalker();

        /// <summary>
        /// Both track arguments are ignored, so this returns the same as GetTalker.
        /// </summary>
        Talker ICommonMaskingTrack.GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack) => TalkerSelection.GetTalker();

        TalkerLanguage ICommonMaskingTrack.GetTalkerLanguage() => TalkerSelection.GetTalkerLanguage();

        Callsign ICommonMaskingTrack.GetCallsign() => CallsignSelection.GetCallsign();

        /// <summary>
        /// Unlike the talker, the callsign choice is handed both tracks, so a selection can base
        /// the masker's callsign on the target track.
        /// </summary>
        Callsign ICommonMaskingTrack.GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack) =>
            CallsignSelection.GenerateCallsign(targetTrack, maskingTrack);

        TransformCollection IMaskingPipesTrack.GetMaskerTransforms() => MaskerTransforms;

        /// <summary>
        /// The target flag is passed unchanged to the transform collection.
        /// </summary>
        IBGCStream ICommonMaskingTrack.ApplyTransforms(IBGCStream inputStream, bool target) => MaskerTransforms.ApplyTransforms(inputStream, target);
    }
}
