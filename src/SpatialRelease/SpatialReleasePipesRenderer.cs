/*
 * Renders a trial as a target clip mixed with up to two masker clips. Each BuildBuffer call first
 * runs GenerateNewTrialInfo. That refreshes the three track records from the stimulus settings:
 * talker, language, callsign, enabled state, and number and color unless SetTrialInfo pinned them.
 * It also records each track's level and spatial offset from its transforms. BuildBuffer then
 * loads each needed clip through SpatialReleaseLibrary, applies that track's transforms and sums
 * the results. The getters and VerifyTarget read these shared records, so they describe the most
 * recently built buffer.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Mathematics;
using Stimuli.Transforms;

namespace Stimuli.SpatialRelease
{
    public class SpatialReleasePipesRenderer : SoundBase
    {
        private SpatialReleasePipesStimulus Stimulus { get { return stimBase as SpatialReleasePipesStimulus; } }

        /// <summary>
        /// Current trial records, overwritten by each GenerateNewTrialInfo call.
        /// </summary>
        private SpatialReleaseTrackInfo targetTrack;
        private SpatialReleaseTrackInfo maskerATrack;
        private SpatialReleaseTrackInfo maskerBTrack;

        /// <summary>
        /// A flag is true when SetTrialInfo received a value below MAX for that field, and
        /// GenerateNewTrialInfo draws a fresh value only where the flag is false. All flags start
        /// false, so every number and color is drawn until SetTrialInfo is called.
        /// </summary>
        private bool targetTrackNumberRandom;
        private bool targetTrackColorRandom;
        private bool maskerATrackNumberRandom;
        private bool maskerATrackColorRandom;
        private bool maskerBTrackNumberRandom;
        private bool maskerBTrackColorRandom;

        /// <summary>
        /// Read from each track's transforms on the last GenerateNewTrialInfo call. A track without
        /// the matching transform keeps the previously stored value, which starts at zero.
        /// </summary>
        private double targetLevel;
        private double targetSpatialOffset;
        private double maskerALevel;
        private double maskerASpatialOffset;
        private double maskerBLevel;
        private double maskerBSpatialOffset;

        /// <summary>
        /// Compares a response with the current target's color and number only; the callsign is not
        /// compared.
        /// </summary>
        public bool VerifyTarget(SelectionColor color, SelectionNumber number)
        {
            return targetTrack.color == color && targetTrack.number == number;
        }

        /// <summary>
        /// The target starts with callsign Charlie and the maskers with MAX. GenerateNewTrialInfo
        /// overwrites all talkers, languages and callsigns, and any unpinned numbers and colors,
        /// before a clip is loaded.
        /// </summary>
        public SpatialReleasePipesRenderer(SpatialReleasePipesStimulus stimulus) : base(stimulus)
        {
            targetTrack = new SpatialReleaseTrackInfo() { callsign = Callsign.Charlie, number = SelectionNumber.MAX, color = SelectionColor.MAX, talker = Talker.MAX, language = TalkerLanguage.English, enabled = true };
            maskerATrack = new SpatialReleaseTrackInfo() { callsign = Callsign.MAX, number = SelectionNumber.MAX, color = SelectionColor.MAX, talker = Talker.MAX, language = TalkerLanguage.English, enabled = true };
            maskerBTrack = new SpatialReleaseTrackInfo() { callsign = Callsign.MAX, number = SelectionNumber.MAX, color = SelectionColor.MAX, talker = Talker.MAX, language = TalkerLanguage.English, enabled = true };
        }

        /// <summary>
        /// Regenerating on every call gives each buffer newly generated track values, which the
        /// getters then report. The target flag is forwarded to each track's transforms.
        /// </summary>
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            GenerateNewTrialInfo();

            IBGCStream targetClip = Stimulus.TargetProperties.ApplyTransforms(SpatialReleaseLibrary.GetSRClip(targetTrack), target);
            // The target clip is always mixed. Maskers are added only when their track is enabled.
            StreamAdder adder = new StreamAdder(new IBGCStream[] { targetClip });

            if (maskerATrack.enabled)
            {
                adder.AddStream(Stimulus.MaskingTrackA.ApplyTransforms(SpatialReleaseLibrary.GetSRClip(maskerATrack), target));
            }

            if (maskerBTrack.enabled)
            {
                adder.AddStream(Stimulus.MaskingTrackB.ApplyTransforms(SpatialReleaseLibrary.GetSRClip(maskerBTrack), target));
            }

            return adder;
        }

        /// <summary>
        /// These getters return values from the most recent GenerateNewTrialInfo call.
        /// </summary>
        public SelectionColor GetTargetColor()
        {
            return targetTrack.color;
        }

        public SelectionNumber GetTargetNumber()
        {
            return targetTrack.number;
        }

        public SelectionColor GetMaskerAColor()
        {
            return maskerATrack.color;
        }

        public SelectionNumber GetMaskerANumber()
        {
            return maskerATrack.number;
        }

        public SelectionColor GetMaskerBColor()
        {
            return maskerBTrack.color;
        }

        public SelectionNumber MaskerBNumber()
        {
            return maskerBTrack.number;
        }

        /// <summary>
        /// Levels and offsets are returned as read from the track transforms, with no conversion
        /// here.
        /// </summary>
        public double GetTargetLevels()
        {
            return targetLevel;
        }

        public double GetMaskerALevels()
        {
            return maskerALevel;
        }

        public double GetMaskerBLevels()
        {
            return maskerBLevel;
        }

        public double GetTargetSpatialOffset()
        {
            return targetSpatialOffset;
        }

        public double GetMaskerASpatialOffset()
        {
            return maskerASpatialOffset;
        }

        public double GetMaskerBSpatialOffset()
        {
            return maskerBSpatialOffset;
        }

        /// <summary>
        /// These return the current track records, which describe the last built buffer.
        /// </summary>
        public SpatialReleaseTrackInfo GetTargetTrackInfo()
        {
            return targetTrack;
        }

        public SpatialReleaseTrackInfo GetTargetMaskerAInfo()
        {
            return maskerATrack;
        }

        public SpatialReleaseTrackInfo GetTargetMaskerBInfo()
        {
            return maskerBTrack;
        }

        /// <summary>
        /// Pins number and color per track. A value below MAX is kept for every later trial, while
        /// MAX leaves that field to be drawn anew on each trial. The assigned values persist only
        /// because GenerateNewTrialInfo skips the draw for flagged fields.
        /// </summary>
        public void SetTrialInfo(SelectionNumber targetNumber, SelectionColor targetColor,
            SelectionNumber maskerANumber, SelectionColor maskerAColor, SelectionNumber maskerBNumber, SelectionColor maskerBColor)
        {
            targetTrack.number = targetNumber;
            targetTrack.color = targetColor;
            maskerATrack.number = maskerANumber;
            maskerATrack.color = maskerAColor;
            maskerBTrack.number = maskerBNumber;
            maskerBTrack.color = maskerBColor;
            targetTrackNumberRandom = targetNumber < SelectionNumber.MAX;
            targetTrackColorRandom = targetColor < SelectionColor.MAX;
            maskerATrackNumberRandom = maskerANumber < SelectionNumber.MAX;
            maskerATrackColorRandom = maskerAColor < SelectionColor.MAX;
            maskerBTrackNumberRandom = maskerBNumber < SelectionNumber.MAX;
            maskerBTrackColorRandom = maskerBColor < SelectionColor.MAX;
        }

        public void GenerateNewTrialInfo()
        {
            // The target's talker, language and callsign come straight from the target settings.
            targetTrack.talker = Stimulus.TargetProperties.GetTalker();
            targetTrack.language = Stimulus.TargetProperties.GetTalkerLanguage();
            targetTrack.callsign = Stimulus.TargetProperties.GetCallsign();

            // GetTargetTransforms must return a non-null object, whereas the masker calls tolerate
            // null through ?. A null list for any of the three tracks skips that track's scan.
            System.Collections.Generic.List<TransformBase> targetTransforms = Stimulus.TargetProperties.GetTargetTransforms().Transforms;
            System.Collections.Generic.List<TransformBase> maskerATransforms = Stimulus.MaskingTrackA.GetMaskerTransforms()?.Transforms;
            System.Collections.Generic.List<TransformBase> maskerBTransforms = Stimulus.MaskingTrackB.GetMaskerTransforms()?.Transforms;

            if (targetTransforms != null)
            {
                // If a list holds several transforms of one kind, the last one in the list sets
                // the stored value.
                for (int i = 0; i < targetTransforms.Count; i++)
                {
                    TransformBase t = targetTransforms[i];
                    if (t is LevelRegulatorTransform l)
                    {
                        targetLevel = l.StimulusLevel.GetStimulusLevel();
                    }
                    else if (t is SpatializationTransform s)
                    {
                        targetSpatialOffset = s.SpatialOffset.GetOffset();
                    }
                }
            }

            if (maskerATransforms != null)
            {
                for (int i = 0; i < maskerATransforms.Count; i++)
                {
                    TransformBase t = maskerATransforms[i];
                    if (t is LevelRegulatorTransform l)
                    {
                        maskerALevel = l.StimulusLevel.GetStimulusLevel();
                    }
                    else if (t is SpatializationTransform s)
                    {
                        maskerASpatialOffset = s.SpatialOffset.GetOffset();
                    }
                }
            }

            if (maskerBTransforms != null)
            {
                for (int i = 0; i < maskerBTransforms.Count; i++)
                {
                    TransformBase t = maskerBTransforms[i];
                    if (t is LevelRegulatorTransform l)
                    {
                        maskerBLevel = l.StimulusLevel.GetStimulusLevel();
                    }
                    else if (t is SpatializationTransform s)
                    {
                        maskerBSpatialOffset = s.SpatialOffset.GetOffset();
                    }
                }
            }

            // Masker fields are generated even when the track is disabled; a disabled track is
            // only left out of the mix.
            maskerATrack.enabled = Stimulus.MaskingTrackA.GetEnabled();
            // Each masker's talker and callsign generation receives the target settings and the
            // other masker's settings.
            maskerATrack.talker = Stimulus.MaskingTrackA.GenerateTalker(Stimulus.TargetProperties, Stimulus.MaskingTrackB);
            maskerATrack.language = Stimulus.MaskingTrackA.GetTalkerLanguage();
            maskerATrack.callsign = Stimulus.MaskingTrackA.GenerateCallsign(Stimulus.TargetProperties, Stimulus.MaskingTrackB);

            maskerBTrack.enabled = Stimulus.MaskingTrackB.GetEnabled();
            maskerBTrack.talker = Stimulus.MaskingTrackB.GenerateTalker(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
            maskerBTrack.language = Stimulus.MaskingTrackB.GetTalkerLanguage();
            maskerBTrack.callsign = Stimulus.MaskingTrackB.GenerateCallsign(Stimulus.TargetProperties, Stimulus.MaskingTrackA);

            // Any field not pinned by SetTrialInfo gets a new enum value from CustomRandom,
            // bounded by that enum's MAX.
            if (!targetTrackNumberRandom)
            {
                targetTrack.number = (SelectionNumber)CustomRandom.Next(0, (int)SelectionNumber.MAX);
            }
            if (!targetTrackColorRandom)
            {
                targetTrack.color = (SelectionColor)CustomRandom.Next(0, (int)SelectionColor.MAX);
            }
            if (!maskerATrackNumberRandom)
            {
                maskerATrack.number = (SelectionNumber)CustomRandom.Next(0, (int)SelectionNumber.MAX);
            }
            if (!maskerATrackColorRandom)
            {
                maskerATrack.color = (SelectionColor)CustomRandom.Next(0, (int)SelectionColor.MAX);
            }
            if (!maskerBTrackNumberRandom)
            {
                maskerBTrack.number = (SelectionNumber)CustomRandom.Next(0, (int)SelectionNumber.MAX);
            }
            if (!maskerBTrackColorRandom)
            {
                maskerBTrack.color = (SelectionColor)CustomRandom.Next(0, (int)SelectionColor.MAX);
            }
        }
    }
}
