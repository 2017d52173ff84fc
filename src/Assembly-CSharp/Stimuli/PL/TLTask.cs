/*
 * Holds the full configuration of the TL task. Display and feedback enums, the slot count, the
 * first slot angle, line thickness and masker choice are kept as plain values. Timing phases,
 * eccentricity, offset, rotation, response scheme and the thresholding algorithm are held as
 * selected objects behind interfaces. Class-level display attributes and DisplayInputField
 * attributes pair each plain value with an editor field by name, and the static choice methods at
 * the end feed the dropdowns. Consumers read the task through IPLTaskConfiguration and ITLTask,
 * whose explicit members forward to the stored values or call into the selected objects on every
 * read.
 */
namespace Stimuli.PL.TL
{
    using RALNOFEN.Parameters;
    using RALNOFEN.Parameters.Algorithms;
    using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
    using RALNOFEN.Parameters.Algorithms.BlockwiseStaircase;
    using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
    using RALNOFEN.Parameters.Algorithms.FixedPresentation;
    using RALNOFEN.Parameters.Algorithms.Progressive;
    using RALNOFEN.Parameters.Algorithms.Scripted;
    using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
    using RALNOFEN.Parameters.Algorithms.StagedStaircase;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Attribute arguments find properties and choice methods through nameof, so renaming a
    /// property or choice method keeps the link. The numeric limits set the editable ranges: 0 to 8
    /// slots, a first slot angle from -2 to 2 in units of π, and a line thickness from 0 to 1000
    /// pixels.
    /// </summary>
    [PropertyChoiceTitle("TL Task", "TLTask")]
    [EnumDropdownDisplay(nameof(FixationType), "Fixation Type", 1, nameof(FixationTypeChoices))]
    [EnumDropdownDisplay(nameof(ResponseType), "Response Type", 0, nameof(ResponseTypeChoices))]
    [EnumDropdownDisplay(nameof(VisualFeedbackType), "Visual Feedback", 1, nameof(VisualFeedbackTypeChoices))]
    [EnumDropdownDisplay(nameof(AuditoryFeedbackType), "Auditory Feedback", 1, nameof(AuditoryFeedbackTypeChoices))]
    [BoolDisplay(nameof(AlwaysShowResponseButtons), "Always Show Response Buttons", false)]
    [IntFieldDisplay(nameof(PeripheralTargetLocations), "Peripheral Target Locations", 8, 0, 8, "slots")]
    [BoolDisplay(nameof(ShowStimulusCircles), "Show Stimulus Circles", true)]
    [DoubleFieldDisplay(nameof(FirstSlotAngle), "First Slot Angle", 0, -2, 2, "π")]
    [DoubleFieldDisplay(nameof(LineThickness), "Line Thickness", 40.0, 0.0, 1000.0, "pixels")]
    [EnumDropdownDisplay(nameof(MaskerConfiguration), "Masker Configuration", 0, nameof(MaskerConfigurationChoices))]
    public class TLTask : StimulusPropertyGroup, IPLTaskConfiguration, ITLTask
    {
        [DisplayInputField(nameof(FixationType))]
        public FixationType FixationType { get; set; }

        [DisplayInputField(nameof(ResponseType))]
        public ResponseType ResponseType { get; set; }

        [DisplayInputField(nameof(VisualFeedbackType))]
        public VisualFeedbackType VisualFeedbackType { get; set; }

        [DisplayInputField(nameof(AuditoryFeedbackType))]
        public AuditoryFeedbackType AuditoryFeedbackType { get; set; }

        [DisplayInputField(nameof(AlwaysShowResponseButtons))]
        public bool AlwaysShowResponseButtons { get; set; }

        /// <summary>
        /// A count of peripheral slots, limited by the class attribute to 0 through 8.
        /// </summary>
        [DisplayInputField(nameof(PeripheralTargetLocations))]
        public int PeripheralTargetLocations { get; set; }

        [DisplayInputField(nameof(ShowStimulusCircles))]
        public bool ShowStimulusCircles { get; set; }

        #region Timing
        /// <summary>
        /// Each timing slot holds one selected implementation, and the listed types are the ones
        /// the attribute offers for it. Leaving a slot empty makes the matching ITLTask duration
        /// throw a NullReferenceException when read.
        /// </summary>
        [AppendSelection(new System.Type[] { typeof(FixedFixationDuration), typeof(RovingFixationDuration), typeof(ControlledFixationDuration) })]
        [PropertyGroupTitle("Initial Fixation Duration", "https://docs.example/RALNOFEN_Application/users/DeveloperInformation/Stimuli/PL/TL/PropertyFiles/InitialFixationDuration/c1_InitialFixationDuration.pdf")]
        public IFixationDuration InitialFixationDuration { get; set; }

        [AppendSelection(new System.Type[] { typeof(FixedPresentationDuration), typeof(RovingPresentationDuration), typeof(ControlledPresentationDuration) })]
        public IPresentationDuration PresentationDuration { get; set; }

        /// <summary>
        /// The post-presentation, mask, post-mask and post-response slots all accept the same four
        /// blank-duration types, including DisabledBlankDuration. Each slot is its own instance, so
        /// each phase is set on its own.
        /// </summary>
        [AppendSelection(new System.Type[] { typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration) })]
        [PropertyGroupTitle("Post-Presentation Blank", "https://docs.example/RALNOFEN_Application/users/DeveloperInformation/Stimuli/PL/TL/PropertyFiles/PostPresentationBlankDuration/c1_PostPresentationBlankDuration.pdf")]
        public IBlankDuration PostPresentationBlankDuration { get; set; }

        [AppendSelection(new System.Type[] { typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration) })]
        [PropertyGroupTitle("Mask Duration", "https://docs.example/RALNOFEN_Application/users/DeveloperInformation/Stimuli/PL/TL/PropertyFiles/MaskDuration/c1_MaskDuration.pdf")]
        public IBlankDuration MaskDuration { get; set; }

        [AppendSelection(new System.Type[] { typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration) })]
        [PropertyGroupTitle("Post-Mask Blank", "https://docs.example/RALNOFEN_Application/users/DeveloperInformation/Stimuli/PL/TL/PropertyFiles/PostMaskBlankDuration/c1_PostMaskBlankDuration.pdf")]
        public IBlankDuration PostMaskBlankDuration { get; set; }

        [AppendSelection(new System.Type[] { typeof(FixedResponseWindowDuration), typeof(RovingResponseWindowDuration), typeof(ControlledResponseWindowDuration) })]
        public IResponseWindowDuration ResponseWindowDuration { get; set; }

        [AppendSelection(new System.Type[] { typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration) })]
        [PropertyGroupTitle("Post-Response Blank", "https://docs.example/RALNOFEN_Application/users/DeveloperInformation/Stimuli/PL/TL/PropertyFiles/PostResponseBlankDuration/c1_PostResponseBlankDuration.pdf")]
        public IBlankDuration PostResponseBlankDuration { get; set; }

        /// <summary>
        /// Feedback offers a disabled type but no controlled one, and the intertrial interval below
        /// offers only fixed and roving types.
        /// </summary>
        [AppendSelection(new System.Type[] { typeof(FixedFeedbackDuration), typeof(DisabledFeedbackDuration), typeof(RovingFeedbackDuration) })]
        public IFeedbackDuration FeedbackDuration { get; set; }

        [AppendSelection(new Type[]{ typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval) })]
        public IIntertrialInterval IntertrialInterval { get; set; }
        #endregion // timing properties

        #region Stimulus Design
 
        [AppendSelection(new Type[]{ typeof(AnglePeripheralEccentricity), typeof(MaximumPeripheralEccentricity) })]
        public IPeripheralEccentricity PeripheralEccentricity { get; set; }

        [DisplayInputField(nameof(LineThickness))]
        public double LineThickness { get; set; }

        /// <summary>
        /// The offset can be fixed, roving or controlled. The same instance also answers
        /// RandomizedBias further down.
        /// </summary>
        [AppendSelection(new Type[]{ typeof(FixedTOffset), typeof(RovingTOffset), typeof(ControlledTOffset) })]
        public ITOffset TOffset { get; set; }

        [AppendSelection(new Type[]{ typeof(FixedRotationExtent), typeof(NoRotation) })]
        public ITRotation TRotation { get; set; }

        /// <summary>
        /// Chooses between a random and a controlled response scheme, and ITLTask.GetResponse reads
        /// it on every access.
        /// </summary>
        [AppendSelection(new Type[]{ typeof(RandomResponseScheme), typeof(ControlledResponseScheme) })]
        public IResponseScheme ResponseScheme { get; set; }

        /// <summary>
        /// Stored in multiples of π as the attribute's unit shows, within -2 to 2, and passed on
        /// unchanged as FirstStimulusSlotAngle.
        /// </summary>
        [DisplayInputField(nameof(FirstSlotAngle))]
        public double FirstSlotAngle { get; set; }

        [DisplayInputField(nameof(MaskerConfiguration))]
        public MaskerConfiguration MaskerConfiguration { get; set; }
        #endregion // stimulus design properties

        #region threshold properties

        /// <summary>
        /// A selection of algorithm approaches to use in determining the adaptive value this task will use.
        /// </summary>
        [AppendSelection(new System.Type[] 
        { 
            typeof(FixedPresentationAlgorithm), 
            typeof(SimpleStaircaseAlgorithm),
            typeof(StagedStaircaseAlgorithm),
            typeof(ProgressiveAlgorithm),
            typeof(ConstantStimulusAlgorithm),
            typeof(AdaptiveScanAlgorithm),
            typeof(ScriptedAlgorithm),
            typeof(BlockwiseStaircaseAlgorithm),
            typeof(MultiParamScriptedAlgorithm),
        })]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }
        #endregion // threshold properties
        #region public methods

        /// <summary>
        /// Identifies this configuration as the TL task to code that holds only an
        /// IPLTaskConfiguration.
        /// </summary>
        PLTaskType IPLTaskConfiguration.GetTaskType()
        {
            return PLTaskType.TLTask;
        }

        /// <summary>
        /// Returns the same Algorithm instance as ITLTask.GetAlgorithm, typed here as IAlgorithm.
        /// </summary>
        IAlgorithm IPLTaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        #endregion // public methods

        #region TL Task Properties

        /// <summary>
        /// Explicit members keep ITLTask's plain values apart from the class's public properties of
        /// the same names. Several of those public properties are interface-typed selections rather
        /// than numbers.
        /// </summary>
        FixationType ITLTask.FixationType => FixationType;

        ResponseType ITLTask.ResponseType => ResponseType;

        VisualFeedbackType ITLTask.VisualFeedbackType => VisualFeedbackType;

        AuditoryFeedbackType ITLTask.AuditoryFeedbackType => AuditoryFeedbackType;

        bool ITLTask.AlwaysShowResponseButtons => AlwaysShowResponseButtons;

        int ITLTask.PeripheralTargetLocations => PeripheralTargetLocations;

        bool ITLTask.ShowStimulusCircles => ShowStimulusCircles;

        /// <summary>
        /// The interface name differs from the stored property: FirstStimulusSlotAngle reads
        /// FirstSlotAngle with no conversion, so it stays in units of π.
        /// </summary>
        double ITLTask.FirstStimulusSlotAngle => this.FirstSlotAngle;

        /// <summary>
        /// Each duration member calls GetDuration on its selected object at every read and does not
        /// store the result.
        /// </summary>
        double ITLTask.InitialFixationDuration => this.InitialFixationDuration.GetDuration();

        double ITLTask.PresentationDuration => this.PresentationDuration.GetDuration();

        double ITLTask.PostPresentationBlankDuration => this.PostPresentationBlankDuration.GetDuration();

        double ITLTask.MaskDuration => this.MaskDuration.GetDuration();

        /// <summary>
        /// PostMaskDuration is served by the PostMaskBlankDuration slot.
        /// </summary>
        double ITLTask.PostMaskDuration => this.PostMaskBlankDuration.GetDuration();

        double ITLTask.ResponseWindowDuration => this.ResponseWindowDuration.GetDuration();

        double ITLTask.PostResponseBlankDuration => this.PostResponseBlankDuration.GetDuration();
        double ITLTask.FeedbackDuration => this.FeedbackDuration.GetDuration();
        /// <summary>
        /// InterTrialInterval is served by the IntertrialInterval property, whose name differs only
        /// in capitalization.
        /// </summary>
        double ITLTask.InterTrialInterval => this.IntertrialInterval.GetDuration();

        double ITLTask.LineThickness => this.LineThickness;
        /// <summary>
        /// Passes maxSize straight to the selected eccentricity object, which computes the
        /// peripheral region size from it.
        /// </summary>
        double ITLTask.GetPeripheralBoxSize(double maxSize) => PeripheralEccentricity.GetRegionSize(maxSize);

        /// <summary>
        /// GetOffset is evaluated on every read, and RandomizedBias below is read from the same
        /// TOffset instance.
        /// </summary>
        double ITLTask.TOffset => TOffset.GetOffset();

        bool ITLTask.RandomizedBias => TOffset.RandomizedBias;

        /// <summary>
        /// Forwards the target flag to the selected rotation, so one selection answers for both the
        /// target and the other items. DistractorsFlipped also comes from that instance.
        /// </summary>
        double ITLTask.GetRotation(bool target) => TRotation.GetRotation(target);

        bool ITLTask.DistractorsFlipped => TRotation.DistractorsFlipped;

        /// <summary>
        /// A property that calls ResponseScheme.GetResponse() on each read rather than returning a
        /// stored value.
        /// </summary>
        bool ITLTask.GetResponse => ResponseScheme.GetResponse();

        MaskerConfiguration ITLTask.MaskerConfiguration => this.MaskerConfiguration;

        #endregion // TL Task Properties

        #region threshold properties
        /// <summary>
        /// Same Algorithm instance as IPLTaskConfiguration.GetAlgorithm, typed here as
        /// IBinaryOutcomeAlgorithm.
        /// </summary>
        IBinaryOutcomeAlgorithm ITLTask.GetAlgorithm()
        {
            return Algorithm;
        }
        #endregion // threshold properties

        /// <summary>
        /// Choice lists pair each enum member's integer with a display name, and the class
        /// attributes find them by nameof.
        /// </summary>
        public static List<ValueNamePair> FixationTypeChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)Stimuli.PL.FixationType.None, Stimuli.PL.FixationType.None.ToString()),
                new ValueNamePair((int)Stimuli.PL.FixationType.Cross, Stimuli.PL.FixationType.Cross.ToString()),
                new ValueNamePair((int)Stimuli.PL.FixationType.Bullseye, Stimuli.PL.FixationType.Bullseye.ToString()),
                new ValueNamePair((int)Stimuli.PL.FixationType.Point, Stimuli.PL.FixationType.Point.ToString()),
                new ValueNamePair((int)Stimuli.PL.FixationType.Target, Stimuli.PL.FixationType.Target.ToString()),
            };
        }

        public static List<ValueNamePair> ResponseTypeChoices()
        {
            // Stimulus and Arrow use literal labels while Text uses ToString. All three labels
            // equal their member names.
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)Stimuli.PL.ResponseType.Stimulus, "Stimulus"),
                new ValueNamePair((int)Stimuli.PL.ResponseType.Text, Stimuli.PL.ResponseType.Text.ToString()),
                new ValueNamePair((int)Stimuli.PL.ResponseType.Arrow, "Arrow"),
            };
        }

        public static List<ValueNamePair> VisualFeedbackTypeChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)Stimuli.PL.VisualFeedbackType.None, Stimuli.PL.VisualFeedbackType.None.ToString()),
                new ValueNamePair((int)Stimuli.PL.VisualFeedbackType.Stimulus, Stimuli.PL.VisualFeedbackType.Stimulus.ToString()),
                new ValueNamePair((int)Stimuli.PL.VisualFeedbackType.Color, Stimuli.PL.VisualFeedbackType.Color.ToString()),
                new ValueNamePair((int)Stimuli.PL.VisualFeedbackType.Emoticon, Stimuli.PL.VisualFeedbackType.Emoticon.ToString()),
            };
        }

        /// <summary>
        /// Offers three auditory feedback options: None, Counting and TwoTone.
        /// </summary>
        public static List<ValueNamePair> AuditoryFeedbackTypeChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)Stimuli.PL.AuditoryFeedbackType.None, Stimuli.PL.AuditoryFeedbackType.None.ToString()),
                new ValueNamePair((int)Stimuli.PL.AuditoryFeedbackType.Counting, Stimuli.PL.AuditoryFeedbackType.Counting.ToString()),
                new ValueNamePair((int)Stimuli.PL.AuditoryFeedbackType.TwoTone, Stimuli.PL.AuditoryFeedbackType.TwoTone.ToString()),
            };
        }
        /// <summary>
        /// Offers Box, Overlayed and None for the masker dropdown, each built from the enum
        /// member's integer and name.
        /// </summary>
        public static List<ValueNamePair> MaskerConfigurationChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)Stimuli.PL.TL.MaskerConfiguration.Box, Stimuli.PL.TL.MaskerConfiguration.Box.ToString()),
                new ValueNamePair((int)Stimuli.PL.TL.MaskerConfiguration.Overlayed, Stimuli.PL.TL.MaskerConfiguration.Overlayed.ToString()),
                new ValueNamePair((int)Stimuli.PL.TL.MaskerConfiguration.None, Stimuli.PL.TL.MaskerConfiguration.None.ToString()),
            };
        }
    }
}
