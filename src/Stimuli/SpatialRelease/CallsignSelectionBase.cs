/*
 * Provides masker callsign choices for spatial-release tracks: copy the target's callsign, draw
 * one from the target track's callsign set, or use a fixed value. The two generating choices cache
 * their result in a field where Callsign.MAX means nothing has been generated yet. InitiatePhase
 * clears that cache at phase boundaries, GenerateCallsign fills it from the target and masking
 * tracks, and GetCallsign only reports the cached value. GetCallsign therefore returns MAX until
 * GenerateCallsign has run in the current period.
 */
using RALNOFEN.Parameters; 
using System.Collections.Generic; 
using UnityEngine; 

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Match Target")]
    public class MatchTargetCallsign : StimulusPropertyGroup, IMaskerCallsignSelection
    {
        
        /// <summary>
        /// MAX marks that no callsign has been taken from the target in this trial.
        /// </summary>
        private Callsign _callsign = Callsign.MAX;

        public override void InitiatePhase(GenerationPhase phase)
        {
            // The start of the experiment leaves the cache alone, and each Trial clears it so the
            // next GenerateCallsign copies the new target callsign. Any other phase, such as
            // Block, is logged as unexpected.
            switch (phase)
            {
                case GenerationPhase.Experiment:
                    break;
                case GenerationPhase.Trial:
                    _callsign = Callsign.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        Callsign IMaskerCallsignSelection.GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
        {
            // Always overwrites the cache, even when it is already set, so the result follows the
            // target track on every call.
            _callsign = targetTrack.GetCallsign();
            return _callsign;
        }

        Callsign IMaskerCallsignSelection.GetCallsign()
        {
            return _callsign;
        }
    }
    
    [PropertyChoiceTitle("Draw From Target Set")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("EnforceExclusivity", "Enforce Callsign Exclusivity", true)]
    public class DrawFromTargetCallsign : RandomizingStimulusPropertyGroup, IMaskerCallsignSelection
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("EnforceExclusivity")]
        public bool EnforceExclusivity { get; set; }

        private Callsign _callsign = Callsign.MAX;
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Experiment:
                    _callsign = Callsign.MAX;
                    break;
                case GenerationPhase.Trial:
                case GenerationPhase.Block:
                    // The cache is cleared only at the phase chosen as GenerationFrequency. With
                    // Block chosen, Trial starts keep the cache and every trial in a block reuses
                    // one callsign. The start of the experiment always clears it.
                    if(phase == GenerationFrequency)
                        _callsign = Callsign.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        Callsign IMaskerCallsignSelection.GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
        {
            // A cached callsign wins, so repeated calls within one generation period return the
            // same value without drawing again.
            if (_callsign != Callsign.MAX)
            {
                return _callsign;
            }

            var options = targetTrack.GetCallsigns();
            // With exclusivity on, the target's callsign and the masking track's current callsign
            // are removed before drawing. For example, a set of four with both removed leaves two
            // to choose from.
            if (EnforceExclusivity)
            {
                options.Remove(targetTrack.GetCallsign());
                options.Remove(maskingTrack.GetCallsign());
            }

            // Picks from the remaining options with the group's Randomizer and caches the result.
            _callsign = options.GetRandomElement(Randomizer);
            return _callsign;
        }

        Callsign IMaskerCallsignSelection.GetCallsign()
        {
            return _callsign;
        }
    }

    [PropertyChoiceTitle("Fixed Callsign")]
    [EnumDropdownDisplay("Callsign", "Callsign", 0, "GetCallsignsList")]
    public class FixedMaskerCallsign : StimulusPropertyGroup, IMaskerCallsignSelection
    {
        [DisplayInputField("Callsign")]
        public Callsign Callsign { get; set; }

        Callsign IMaskerCallsignSelection.GetCallsign()
        {
            return Callsign;
        }
        Callsign IMaskerCallsignSelection.GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
        {
            return Callsign;
        }

        /// <summary>
        /// Builds the dropdown entries named in the class attribute: every callsign from Charlie up
        /// to but not including MAX, each paired with its integer value and its English display
        /// name.
        /// </summary>
        public static List<ValueNamePair> GetCallsignsList()
        {
            var list = new List<ValueNamePair>();
            for (var t = Callsign.Charlie; t < Callsign.MAX; t++)
            {
                list.Add(new ValueNamePair((int)t, t.ToCleanString(TalkerLanguage.English)));
            }
            return list;
        }
    }

}
