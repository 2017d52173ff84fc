/*
 * Holds the full parameter set for a yes/no Gabor trial and hands it to the running task through
 * two interfaces. Each settable property stores one of two things: a plain enum or flag, or a
 * property group picked from the concrete types listed in its AppendSelection attribute. The
 * class-level display attributes give the labels and defaults for the plain values, and name the
 * choice-list methods for them. The IYesNoTask members turn each stored group into a number on
 * demand by calling its getter. IPLTaskConfiguration only reports the task type and the algorithm.
 * The static choices methods at the end build the option lists that the dropdown attributes name.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.Progressive;
using RALNOFEN.Parameters.Algorithms.Scripted;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.StagedStaircase;

namespace Stimuli.PL.YesNoTask
{
    /// <summary>
    /// Each enum dropdown's default is the int value of one enum member that also appears in the
    /// matching choices list below: Cross, YesNo, Color and Counting. The last argument of each
    /// dropdown matches the name of one of the static choices methods. The bool display starts at
    /// false.
    /// </summary>
    [PropertyChoiceTitle("Yes/No Task", "YesNoTask")]
    [EnumDropdownDisplay("FixationType", "Fixation Type", (int)FixationType.Cross, "FixationTypeChoices")]
    [EnumDropdownDisplay("ResponseType", "Response Type", (int)YesNoResponseType.YesNo, "ResponseTypeChoices")]
    [EnumDropdownDisplay("VisualFeedbackType", "Visual Feedback", (int)VisualFeedbackType.Color, "VisualFeedbackTypeChoices")]
    [EnumDropdownDisplay("AuditoryFeedbackType", "Auditory Feedback", (int)AuditoryFeedbackType.Counting, "AuditoryFeedbackTypeChoices")]
    [BoolDisplay("AlwaysShowResponseButtons", "Always Show Response Buttons", false)]
    public class YesNoTask: StimulusPropertyGroup, IPLTaskConfiguration, IYesNoTask
    {
        /// <summary>
        /// The string given to DisplayInputField is the same field name used by the matching
        /// display attribute on the class, which pairs the property with its label and default.
        /// </summary>
        [DisplayInputField("FixationType")]
        public FixationType FixationType { get; set; }
        
        [DisplayInputField("ResponseType")]
        public YesNoResponseType ResponseType { get; set; }
        
        [DisplayInputField("VisualFeedbackType")]
        public VisualFeedbackType VisualFeedbackType { get; set; }
        
        [DisplayInputField("AuditoryFeedbackType")]
        public AuditoryFeedbackType AuditoryFeedbackType { get; set; }
        
        [DisplayInputField("AlwaysShowResponseButtons")]
        public bool AlwaysShowResponseButtons { get; set; }
        
        /// <summary>
        /// Only the types listed here are offered for this slot. The property is null until one is
        /// assigned, and reading IYesNoTask.FixationDuration before then throws a
        /// NullReferenceException.
        /// </summary>
        [AppendSelection(
            typeof(FixedFixationDuration),
            typeof(RovingFixationDuration),
            typeof(ControlledFixationDuration)
        )]
        public IFixationDuration FixationDuration { get; set; }
        
        /// <summary>
        /// The three blank slots offer the same four choice types, so PropertyGroupTitle is what
        /// tells them apart. Unlike the fixation, presentation and response window slots, each
        /// blank slot can be set to DisabledBlankDuration.
        /// </summary>
        [AppendSelection(
            typeof(FixedBlankDuration),
            typeof(DisabledBlankDuration),
            typeof(RovingBlankDuration),
            typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Fixation Blank")]
        public IBlankDuration PostFixationBlankDuration { get; set; }
        
        [AppendSelection(
            typeof(FixedPresentationDuration),
            typeof(RovingPresentationDuration),
            typeof(ControlledPresentationDuration)
        )]
        public IPresentationDuration PresentationDuration { get; set; }
        
        [AppendSelection(
            typeof(FixedBlankDuration),
            typeof(DisabledBlankDuration),
            typeof(RovingBlankDuration),
            typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Presentation Blank")]
        public IBlankDuration PostPresentationBlankDuration { get; set; }
        
        [AppendSelection(
            typeof(FixedResponseWindowDuration), 
            typeof(RovingResponseWindowDuration), 
            typeof(ControlledResponseWindowDuration)
        )]
        public IResponseWindowDuration ResponseWindowDuration { get; set; }
        
        [AppendSelection(
            typeof(FixedBlankDuration),
            typeof(DisabledBlankDuration),
            typeof(RovingBlankDuration),
            typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Response Blank")]
        public IBlankDuration PostResponseBlankDuration { get; set; }
        
        /// <summary>
        /// Feedback offers a disabled choice but no controlled one, and the intertrial interval
        /// below offers only fixed and roving.
        /// </summary>
        [AppendSelection(
            typeof(FixedFeedbackDuration),
            typeof(DisabledFeedbackDuration),
            typeof(RovingFeedbackDuration)
        )]
        public IFeedbackDuration FeedbackDuration { get; set; }
        
        [AppendSelection(
            typeof(FixedIntertrialInterval),
            typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }
        
        [AppendSelection(
            typeof(FixedSpatialFrequency), 
            typeof(RovingSpatialFrequency), 
            typeof(ControlledSpatialFrequency)
        )]
        public ISpatialFrequency SpatialFrequency { get; set; }
        
        [AppendSelection(
            typeof(FixedStimulusContrast), 
            typeof(RovingStimulusContrast), 
            typeof(ControlledStimulusContrast)
        )]
        public IStimulusContrast StimulusContrast { get; set; }
        
        [AppendSelection(
            typeof(FixedStimulusNoiseContrast), 
            typeof(RovingStimulusNoiseContrast), 
            typeof(ControlledStimulusNoiseContrast)
        )]
        public IStimulusNoiseContrast StimulusNoiseContrast { get; set; }
        
        [AppendSelection(
            typeof(FixedStimulusDither), 
            typeof(RovingStimulusDither), 
            typeof(ControlledStimulusDither)
        )]
        public IStimulusDither StimulusDither { get; set; }
        
        /// <summary>
        /// Phase is the only stimulus slot whose first offered choice is a random variant rather
        /// than a fixed one.
        /// </summary>
        [AppendSelection(
            typeof(RandomGaborPhase),
            typeof(FixedGaborPhase),
            typeof(RovingGaborPhase),
            typeof(ControlledGaborPhase)
        )]
        public IGaborPhase GaborPhase { get; set; }
        
        /// <summary>
        /// None of these choices yields a number by itself. The size is worked out only when
        /// GetGaborSize supplies the maximum size and pixels per cycle.
        /// </summary>
        [AppendSelection(
            typeof(MaximumGaborSize), 
            typeof(AngleGaborSize), 
            typeof(CycleGaborSize)
        )]
        public IGaborSize GaborSize { get; set; }
        
        [AppendSelection(
            typeof(StandardOrientations),
            typeof(CustomOrientations)
        )]
        public IOrientations Orientations { get; set; }
        
        /// <summary>
        /// The flanker groups are not read as standalone numbers. They are resolved against the
        /// target's own value through the GetFlanker methods further down.
        /// </summary>
        [AppendSelection(
            typeof(CoherentFlankerOrientation),
            typeof(IncoherentFlankerOrientation),
            typeof(CoupledFlankerOrientation),
            typeof(IndependentFlankerOrientation),
            typeof(DeviatedFlankerOrientation)
        )]
        public IFlankerOrientation FlankerOrientation { get; set; }
        
        [AppendSelection(
            typeof(FixedFlankerContrast), 
            typeof(MatchedFlankerContrast), 
            typeof(RovingFlankerContrast),
            typeof(ControlledFlankerContrast)
        )]
        public IFlankerContrast FlankerContrast { get; set; }
        
        /// <summary>
        /// Only one choice is listed, so this slot can hold nothing but the matched type.
        /// </summary>
        [AppendSelection(
            typeof(MatchedFlankerSpatialFrequency)
        )]
        public IFlankerSpatialFrequency FlankerSpatialFrequency { get; set; }
        
        [AppendSelection(
            typeof(MatchedFlankerPhase),
            typeof(IndependentFlankerPhase)
        )]
        public IFlankerPhase FlankerPhase { get; set; }
        
        /// <summary>
        /// As with flanker spatial frequency, separation offers a single fixed type.
        /// </summary>
        [AppendSelection(
            typeof(FixedFlankerSeparation)
        )]
        public IFlankerSeparation FlankerSeparation { get; set; }
        
        /// <summary>
        /// The chosen scheme is queried through IYesNoTask.GetResponse, not through a stored value.
        /// </summary>
        [AppendSelection(
            typeof(RandomResponseScheme),
            typeof(ControlledResponseScheme)
        )]
        public IResponseScheme ResponseScheme { get; set; }
        
        /// <summary>
        /// BlockwiseStaircaseAlgorithm is written with its full namespace because that namespace is
        /// not among the using directives at the top.
        /// </summary>
        [AppendSelection(
            typeof(FixedPresentationAlgorithm),
            typeof(SimpleStaircaseAlgorithm),
            typeof(StagedStaircaseAlgorithm),
            typeof(ProgressiveAlgorithm),
            typeof(ConstantStimulusAlgorithm),
            typeof(AdaptiveScanAlgorithm),
            typeof(ScriptedAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.BlockwiseStaircase.BlockwiseStaircaseAlgorithm),
            typeof(MultiParamScriptedAlgorithm)
        )]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        /// <summary>
        /// Because this is an explicit interface implementation, the task type can only be reached
        /// through an IPLTaskConfiguration reference, not through a YesNoTask variable.
        /// </summary>
        PLTaskType IPLTaskConfiguration.GetTaskType()
        {
            return PLTaskType.YesNoTask;
        }
        
        /// <summary>
        /// Returns the same object as IYesNoTask.GetAlgorithm, typed as IAlgorithm.
        /// </summary>
        IAlgorithm IPLTaskConfiguration.GetAlgorithm()
        {
            return this.Algorithm;
        }

        FixationType IYesNoTask.FixationType => this.FixationType;
        YesNoResponseType IYesNoTask.ResponseType => this.ResponseType;
        VisualFeedbackType IYesNoTask.VisualFeedbackType => this.VisualFeedbackType;
        AuditoryFeedbackType IYesNoTask.AuditoryFeedbackType => this.AuditoryFeedbackType;
        bool IYesNoTask.AlwaysShowResponseButtons => this.AlwaysShowResponseButtons;
        /// <summary>
        /// Every duration read calls GetDuration on whichever group is assigned at that moment.
        /// Nothing is cached here, so two reads make two calls into the group.
        /// </summary>
        double IYesNoTask.FixationDuration => this.FixationDuration.GetDuration();
        double IYesNoTask.PostFixationBlankDuration => this.PostFixationBlankDuration.GetDuration();
        double IYesNoTask.PresentationDuration => this.PresentationDuration.GetDuration();
        double IYesNoTask.PostPresentationBlankDuration => this.PostPresentationBlankDuration.GetDuration();
        double IYesNoTask.ResponseWindowDuration => this.ResponseWindowDuration.GetDuration();
        double IYesNoTask.PostResponseBlankDuration => this.PostResponseBlankDuration.GetDuration();
        double IYesNoTask.FeedbackDuration => this.FeedbackDuration.GetDuration();
        /// <summary>
        /// The interface spells InterTrialInterval with a capital T, while the stored property is
        /// IntertrialInterval; both refer to the same setting.
        /// </summary>
        double IYesNoTask.InterTrialInterval => this.IntertrialInterval.GetDuration();
        double IYesNoTask.SpatialFrequency => this.SpatialFrequency.GetSpatialFrequency();
        double IYesNoTask.StimulusContrast => this.StimulusContrast.GetContrast();
        double IYesNoTask.StimulusNoiseContrast => this.StimulusNoiseContrast.GetNoiseContrast();
        double IYesNoTask.StimulusDither => this.StimulusDither.GetDither();
        double IYesNoTask.GaborPhase => this.GaborPhase.GetPhase();
        /// <summary>
        /// Both arguments are passed through unchanged, and the selected size type decides which of
        /// them it uses.
        /// </summary>
        double IYesNoTask.GetGaborSize(double maxSize, double pixelsPerCycle) => this.GaborSize.GetGaborSize(maxSize, pixelsPerCycle);
        /// <summary>
        /// Centre and delta both come from the single Orientations group, so switching between
        /// standard and custom changes both together.
        /// </summary>
        double IYesNoTask.OrientationCenter => this.Orientations.GetOrientationCenter();
        double IYesNoTask.OrientationDelta => this.Orientations.GetOrientationDelta();

        (double Left, double Right) IYesNoTask.GetFlankerOrientation(double targetOrientation) =>
            this.FlankerOrientation.GetOrientation(targetOrientation);

        /// <summary>
        /// Each flanker getter takes the target's value and lets the selected flanker group derive
        /// the flanker value from it. Orientation and phase return separate Left and Right values,
        /// one per flanker.
        /// </summary>
        double IYesNoTask.GetFlankerContrast(double targetContrast) => this.FlankerContrast.GetContrast(targetContrast);

        double IYesNoTask.GetFlankerSpatialFrequency(double targetSpatialFrequency) =>
            this.FlankerSpatialFrequency.GetSpatialFrequency(targetSpatialFrequency);

        (double Left, double Right) IYesNoTask.GetFlankerPhases(double targetPhase) =>
            this.FlankerPhase.GetPhases(targetPhase);

        /// <summary>
        /// Separation is the one flanker value that does not take a target value.
        /// </summary>
        double IYesNoTask.GetFlankerSeparation() => this.FlankerSeparation.GetSeparation();
        /// <summary>
        /// Although named like a method, this is a property, and each read calls GetResponse on the
        /// assigned scheme.
        /// </summary>
        bool IYesNoTask.GetResponse => this.ResponseScheme.GetResponse();

        /// <summary>
        /// Returns the stored algorithm with its binary-outcome type, so callers of IYesNoTask need
        /// no cast.
        /// </summary>
        IBinaryOutcomeAlgorithm IYesNoTask.GetAlgorithm()
        {
            return this.Algorithm;
        }

        /// <summary>
        /// Builds a new list on each call. Each entry pairs the enum member's int value with its
        /// name, so renaming a member changes the text shown.
        /// </summary>
        public static List<ValueNamePair> FixationTypeChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)FixationType.None, FixationType.None.ToString()),
                new ValueNamePair((int)FixationType.Cross, FixationType.Cross.ToString()),
                new ValueNamePair((int)FixationType.Bullseye, FixationType.Bullseye.ToString()),
                new ValueNamePair((int)FixationType.Point, FixationType.Point.ToString()),
                new ValueNamePair((int)FixationType.Target, FixationType.Target.ToString()),
            };
        }
        
        /// <summary>
        /// These labels are written out by hand rather than taken from ToString, which lets them
        /// contain a slash.
        /// </summary>
        public static List<ValueNamePair> ResponseTypeChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)YesNoResponseType.YesNo, "Yes/No"),
                new ValueNamePair((int)YesNoResponseType.PresentAbsent, "Present/Absent"),
            };
        }
        
        /// <summary>
        /// Same pattern as the fixation list, using the member names as labels.
        /// </summary>
        public static List<ValueNamePair> VisualFeedbackTypeChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)VisualFeedbackType.None, VisualFeedbackType.None.ToString()),
                new ValueNamePair((int)VisualFeedbackType.Color, VisualFeedbackType.Color.ToString()),
                new ValueNamePair((int)VisualFeedbackType.Emoticon, VisualFeedbackType.Emoticon.ToString()),
            };
        }
        
        /// <summary>
        /// Same pattern, covering the three auditory feedback members.
        /// </summary>
        public static List<ValueNamePair> AuditoryFeedbackTypeChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)AuditoryFeedbackType.None, AuditoryFeedbackType.None.ToString()),
                new ValueNamePair((int)AuditoryFeedbackType.Counting, AuditoryFeedbackType.Counting.ToString()),
                new ValueNamePair((int)AuditoryFeedbackType.TwoTone, AuditoryFeedbackType.TwoTone.ToString()),
            };
        }
    }
}
