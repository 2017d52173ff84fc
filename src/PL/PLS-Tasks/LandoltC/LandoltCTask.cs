/*
 * Configures one Landolt C perceptual-learning task. Enum settings come from dropdowns and a
 * checkbox, while each timing, stimulus and response property holds whichever option type the user
 * picks from its AppendSelection list. Consumers read the task through ILandoltCTask, whose
 * explicit members forward to the picked option at the moment of reading, so each read gets
 * whatever that option returns then. The chosen binary-outcome algorithm is handed out as the same
 * object through both IPLTaskConfiguration and ILandoltCTask. Static list methods, named by string
 * in the dropdown attributes, supply the choices those dropdowns show.
 */
namespace Stimuli.PL.LandoltC
{
    using System.Collections.Generic;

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

    /// <summary>
    /// Each EnumDropdownDisplay gives its default as an enum integer and names its choice list by
    /// one of the static methods at the end of the class.
    /// </summary>
    [PropertyChoiceTitle("Landolt C Task", "LandoltCTask")]
    [EnumDropdownDisplay("FixationType", "Fixation Type", 1, "FixationTypeChoices")]
    [EnumDropdownDisplay("ResponseType", "Response Type", 0, "ResponseTypeChoices")]
    [EnumDropdownDisplay("VisualFeedbackType", "Visual Feedback", 1, "VisualFeedbackTypeChoices")]
    [EnumDropdownDisplay("AuditoryFeedbackType", "Auditory Feedback", 1, "AuditoryFeedbackTypeChoices")]
    [BoolDisplay("AlwaysShowResponseButtons", "Always Show Response Buttons", isReadOnly: false)]
    public class LandoltCTask : StimulusPropertyGroup, IPLTaskConfiguration, ILandoltCTask
    {
        /// <summary>
        /// Gets the value describing the type of fixation.
        /// </summary>
        [DisplayInputField("FixationType")]
        public FixationType FixationType { get; set; }

        /// <summary>
        /// Gets the value describing the type of response input for the task.
        /// </summary>
        [DisplayInputField("ResponseType")]
        public ResponseType ResponseType { get; set; }

        /// <summary>
        /// Gets the value describing the visual feedback type.
        /// </summary>
        [DisplayInputField("VisualFeedbackType")]
        public VisualFeedbackType VisualFeedbackType { get; set; }

        /// <summary>
        /// Gets the value describing the type of auditory feedback for the task.
        /// </summary>
        [DisplayInputField("AuditoryFeedbackType")]
        public AuditoryFeedbackType AuditoryFeedbackType { get; set; }

        /// <summary>
        /// Gets a value indicating whether response buttons and/or text are always shown, or just during the response window.
        /// </summary>
        [DisplayInputField("AlwaysShowResponseButtons")]
        public bool AlwaysShowResponseButtons { get; set; }

        /// <summary>
        /// Fixation, presentation and response-window timings offer fixed, roving or controlled
        /// values, but unlike the three blank phases they have no disabled option.
        /// </summary>
        [AppendSelection(typeof(FixedFixationDuration), typeof(RovingFixationDuration), typeof(ControlledFixationDuration))]
        public IFixationDuration FixationDuration { get; set; }

        /// <summary>
        /// The three blank properties share one option list that includes DisabledBlankDuration,
        /// and the editor tells them apart only by their group titles.
        /// </summary>
        [AppendSelection(typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Fixation Blank")]
        public IBlankDuration PostFixationBlankDuration { get; set; }

        [AppendSelection(typeof(FixedPresentationDuration), typeof(RovingPresentationDuration), typeof(ControlledPresentationDuration))]
        public IPresentationDuration PresentationDuration { get; set; }

        [AppendSelection(typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Presentation Blank")]
        public IBlankDuration PostPresentationBlankDuration { get; set; }

        [AppendSelection(typeof(FixedResponseWindowDuration), typeof(RovingResponseWindowDuration), typeof(ControlledResponseWindowDuration))]
        public IResponseWindowDuration ResponseWindowDuration { get; set; }

        [AppendSelection(typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Response Blank")]
        public IBlankDuration PostResponseBlankDuration { get; set; }

        /// <summary>
        /// Feedback can be disabled but has no controlled option, and the intertrial interval below
        /// offers only fixed or roving.
        /// </summary>
        [AppendSelection(typeof(FixedFeedbackDuration), typeof(DisabledFeedbackDuration), typeof(RovingFeedbackDuration))]
        public IFeedbackDuration FeedbackDuration { get; set; }

        /// <summary>
        /// ILandoltCTask exposes this as InterTrialInterval, with a capital T that differs from
        /// this property's name.
        /// </summary>
        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        /// <summary>
        /// Size and contrast accept controlled options, which the color and orientation-delta
        /// selections below do not offer.
        /// </summary>
        [AppendSelection(typeof(FixedStimulusSize), typeof(RovingStimulusSize), typeof(ControlledStimulusSize))]
        public IStimulusSize StimulusSize { get; set; }

        /// <summary>
        /// GetContrast is called again each time ILandoltCTask.StimulusContrast is accessed.
        /// </summary>
        [AppendSelection(typeof(FixedStimulusContrast), typeof(RovingStimulusContrast), typeof(ControlledStimulusContrast))]
        public IStimulusContrast StimulusContrast { get; set; }

        /// <summary>
        /// FixedStimulusColor and RandomizedStimulusColor both report light as 1.0 and dark as
        /// -1.0.
        /// </summary>
        [AppendSelection(typeof(FixedStimulusColor), typeof(RandomizedStimulusColor))]
        public IStimulusColor StimulusColor { get; set; }

        /// <summary>
        /// Offers either no change or a roving change, and ILandoltCTask reads it through
        /// GetOrientationDelta.
        /// </summary>
        [AppendSelection(typeof(NoOrientationDelta), typeof(RovingOrientationDelta))]
        public IOrientationDelta OrientationDelta { get; set; }

        /// <summary>
        /// Random returns one of four responses, 0 to 3, on each call, and Controlled returns the
        /// controlled integer, which its fields bound to the same range.
        /// </summary>
        [AppendSelection(typeof(RandomQuadResponseScheme), typeof(ControlledQuadResponseScheme))]
        public IQuadResponseScheme QuadResponseScheme { get; set; }

        /// <summary>
        /// Nine algorithm types are offered, and each must implement IBinaryOutcomeAlgorithm for
        /// this property to hold it.
        /// </summary>
        [AppendSelection(typeof(FixedPresentationAlgorithm), typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(ProgressiveAlgorithm),
                         typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm), typeof(BlockwiseStaircaseAlgorithm),
                         typeof(MultiParamScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        /// <inheritdoc />
        PLTaskType IPLTaskConfiguration.GetTaskType()
        {
            // Identifies this configuration as the Landolt C task to callers that hold only
            // IPLTaskConfiguration.
            return PLTaskType.LandoltCTask;
        }

        /// <inheritdoc />
        IAlgorithm IPLTaskConfiguration.GetAlgorithm()
        {
            // Returns the same object as ILandoltCTask.GetAlgorithm, typed here as the broader
            // IAlgorithm.
            return Algorithm;
        }

        /// <inheritdoc />
        FixationType ILandoltCTask.FixationType => FixationType;

        /// <inheritdoc />
        ResponseType ILandoltCTask.ResponseType => ResponseType;

        /// <inheritdoc />
        VisualFeedbackType ILandoltCTask.VisualFeedbackType => VisualFeedbackType;

        /// <inheritdoc />
        AuditoryFeedbackType ILandoltCTask.AuditoryFeedbackType => AuditoryFeedbackType;

        /// <inheritdoc />
        bool ILandoltCTask.AlwaysShowResponseButtons => AlwaysShowResponseButtons;

        /// <inheritdoc />
        double ILandoltCTask.FixationDuration => FixationDuration.GetDuration();

        /// <inheritdoc />
        double ILandoltCTask.PostFixationBlankDuration => PostFixationBlankDuration.GetDuration();

        /// <inheritdoc />
        double ILandoltCTask.PresentationDuration => PresentationDuration.GetDuration();

        /// <inheritdoc />
        double ILandoltCTask.PostPresentationBlankDuration => PostPresentationBlankDuration.GetDuration();

        /// <inheritdoc />
        double ILandoltCTask.ResponseWindowDuration => ResponseWindowDuration.GetDuration();

        /// <inheritdoc />
        double ILandoltCTask.PostResponseBlankDuration => PostResponseBlankDuration.GetDuration();

        /// <inheritdoc />
        double ILandoltCTask.FeedbackDuration => FeedbackDuration.GetDuration();

        /// <inheritdoc />
        double ILandoltCTask.InterTrialInterval => IntertrialInterval.GetDuration();

        /// <inheritdoc />
        double ILandoltCTask.StimulusSize => StimulusSize.GetStimulusSize();

        /// <inheritdoc />
        double ILandoltCTask.StimulusContrast => StimulusContrast.GetContrast();

        /// <inheritdoc />
        double ILandoltCTask.StimulusColor => StimulusColor.GetColor();

        /// <inheritdoc />
        double ILandoltCTask.OrientationDelta => OrientationDelta.GetOrientationDelta();

        /// <inheritdoc />
        int ILandoltCTask.GetResponse => QuadResponseScheme.GetResponse();

        /// <inheritdoc />
        IBinaryOutcomeAlgorithm ILandoltCTask.GetAlgorithm()
        {
            // Returns the selection typed as IBinaryOutcomeAlgorithm, so callers of ILandoltCTask
            // need no cast.
            return Algorithm;
        }

        /// <summary>
        /// The FixationType dropdown attribute refers to this method by name, so renaming it means
        /// changing that string too. Each entry pairs the enum's integer value with the enum name
        /// as its label.
        /// </summary>
        public static List<ValueNamePair> FixationTypeChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int) FixationType.None, PL.FixationType.None.ToString()),
                new ValueNamePair((int) FixationType.Cross, PL.FixationType.Cross.ToString()),
                new ValueNamePair((int) FixationType.Bullseye, PL.FixationType.Bullseye.ToString()),
                new ValueNamePair((int) FixationType.Point, PL.FixationType.Point.ToString()),
                new ValueNamePair((int) FixationType.Target, PL.FixationType.Target.ToString()),
            };
        }

        /// <summary>
        /// Supplies the ResponseType dropdown choices. The first label is written out as Landolt C
        /// instead of coming from the enum name, and the other two use ToString.
        /// </summary>
        public static List<ValueNamePair> ResponseTypeChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int) ResponseType.LandoltC, "Landolt C"),
                new ValueNamePair((int) ResponseType.Line, PL.ResponseType.Line.ToString()),
                new ValueNamePair((int) ResponseType.Text, PL.ResponseType.Text.ToString()),
            };
        }

        /// <summary>
        /// Feeds the VisualFeedbackType dropdown; the attribute's default of 1 is an enum integer,
        /// not a position in this list.
        /// </summary>
        public static List<ValueNamePair> VisualFeedbackTypeChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int) VisualFeedbackType.None, PL.VisualFeedbackType.None.ToString()),
                new ValueNamePair((int) VisualFeedbackType.Stimulus, PL.VisualFeedbackType.Stimulus.ToString()),
                new ValueNamePair((int) VisualFeedbackType.Color, PL.VisualFeedbackType.Color.ToString()),
                new ValueNamePair((int) VisualFeedbackType.Emoticon, PL.VisualFeedbackType.Emoticon.ToString()),
            };
        }

        /// <summary>
        /// Feeds the AuditoryFeedbackType dropdown with three entries, each pairing an enum integer
        /// with the member name.
        /// </summary>
        public static List<ValueNamePair> AuditoryFeedbackTypeChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int) AuditoryFeedbackType.None, PL.AuditoryFeedbackType.None.ToString()),
                new ValueNamePair((int) AuditoryFeedbackType.Counting, PL.AuditoryFeedbackType.Counting.ToString()),
                new ValueNamePair((int) AuditoryFeedbackType.TwoTone, PL.AuditoryFeedbackType.TwoTone.ToString()),
            };
        }
    }
}
