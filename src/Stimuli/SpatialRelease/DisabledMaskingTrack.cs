/*
 * Stands in for a masking track that is turned off. It reports itself disabled and answers every
 * talker, language, callsign, number and color query with the MAX value of that enum. The generate
 * methods ignore the tracks passed to them.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.Transforms;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Disabled")]
    public class DisabledMaskingTrack : StimulusPropertyGroup, IMaskingTrack, IMaskingPipesTrack
    {
        public bool GetEnabled()
        {
            return false;
        }

        public bool HasLevelRegulation()
        {
            return true;
        }

        public Talker GetTalker()
        {
            return Talker.MAX;
        }

        public Talker GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
        {
            return Talker.MAX;
        }

        public TalkerLanguage GetTalkerLanguage()
        {
            return TalkerLanguage.MAX;
        }

        public Callsign GetCallsign()
        {
            return Callsign.MAX;
        }

        public Callsign GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
        {
            return Callsign.MAX;
        }

        TransformCollection IMaskingPipesTrack.GetMaskerTransforms()
        {
            // A disabled masker has no transform collection, so callers receive null here.
            return null;
        }

        /// <summary>
        /// Passes the input stream through unchanged for both target and non-target buffers.
        /// </summary>
        public IBGCStream ApplyTransforms(IBGCStream inputStream, bool target)
        {
            return inputStream;
        }

        SelectionNumber IMaskingTrack.GetNumber()
        {
            return SelectionNumber.MAX;
        }

        SelectionNumber IMaskingTrack.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            return SelectionNumber.MAX;
        }

        SelectionColor IMaskingTrack.GetColor()
        {
            return SelectionColor.MAX;
        }

        SelectionColor IMaskingTrack.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            return SelectionColor.MAX;
        }
    }
}
