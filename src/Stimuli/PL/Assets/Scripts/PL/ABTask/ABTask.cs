/*
 * Holds the settings for an AB trial: fixation and feedback kinds, a chain of phase durations,
 * Gabor stimulus values, orientations, the response scheme and the outcome algorithm. Its members
 * mirror PeripheryTask, but it has no cue, peripheral layout, stimulus position or slot-angle
 * settings, and its fixation phase is named FixationDuration. Interface-typed properties hold one
 * implementation chosen from the AppendSelection lists. The explicit IABTask and
 * IPLTaskConfiguration members forward each value by calling the chosen implementation on every
 * read. The static Choices methods supply the entries for the enum dropdowns.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

namespace Stimuli.PL.ABTask
{
    /// <summary>
    /// Each display attribute's first argument pairs with a DisplayInputField key below. The last
    /// argument of each dropdown matches a static Choices method name in this class.
    /// </summary>
    [PropertyChoiceTitle("AB Task", "ABTask")]
    [EnumDropdownDisplay("FixationType", "Fixation Type", FixationType.Cross, "FixationTypeChoices")]
    [EnumDropdownDisplay("ResponseType", "Response Type", ResponseType.Gabor, "ResponseTypeChoices")]
    [EnumDropdownDisplay("VisualFeedbackType", "Visual Feedback", VisualFeedbackType.Stimulus, "VisualFeedbackTypeChoices")]
    [EnumDropdownDisplay("AuditoryFeedbackType", "Auditory Feedback", AuditoryFeedbackType.Counting, "AuditoryFeedbackTypeChoices")]
    [BoolDisplay("AlwaysShowResponseButtons", "Always Show Response Buttons", false)]
    public class ABTask : StimulusPropertyGroup, IPLTaskConfiguration, IABTask
    {
        /// <summary>
        /// The key ties this property to the FixationType dropdown declared on the class.
        /// </summary>
        [DisplayInputField("FixationType")]
        public FixationType FixationType { get; set; }
        
        [DisplayInputField("ResponseType")]
        public ResponseType ResponseType { get; set; }
        
        [DisplayInputField("VisualFeedbackType")]
        public VisualFeedbackType VisualFeedbackType { get; set; }
        
        [DisplayInputField("AuditoryFeedbackType")]
        public AuditoryFeedbackType AuditoryFeedbackType { get; set; }
        
        [DisplayInputField("AlwaysShowResponseButtons")]
        public bool AlwaysShowResponseButtons { get; set; }
        
        /// <summary>
        /// Offers the same three fixation-duration types as PeripheryTask's
        /// InitialFixationDuration, but without a group title.
        /// </summary>
        [AppendSelection(typeof(FixedFixationDuration), typeof(RovingFixationDuration), typeof(ControlledFixationDuration))]
        public IFixationDuration FixationDuration { get; set; }
        
        /// <summary>
        /// The post-fixation, post-presentation and post-response blanks share one type list. Their
        /// titles keep them apart.
        /// </summary>
        [AppendSelection(typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Fixation Blank", "")]
        public IBlankDuration PostFixationBlankDuration { get; set; }
        
        [AppendSelection(typeof(FixedPresentationDuration), typeof(RovingPresentationDuration), typeof(ControlledPresentationDuration))]
        public IPresentationDuration PresentationDuration { get; set; }
        
        [AppendSelection(typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Presentation Blank", "")]
        public IBlankDuration PostPresentationBlankDuration { get; set; }
        
        [AppendSelection(typeof(FixedResponseWindowDuration), typeof(RovingResponseWindowDuration), typeof(ControlledResponseWindowDuration))]
        public IResponseWindowDuration ResponseWindowDuration { get; set; }
        
        [AppendSelection(typeof(FixedBlankDuration), typeof(DisabledBlankDuration), typeof(RovingBlankDuration), typeof(ControlledBlankDuration))]
        [PropertyGroupTitle("Post-Response Blank", "")]
        public IBlankDuration PostResponseBlankDuration { get; set; }
        
        [AppendSelection(typeof(FixedFeedbackDuration), typeof(DisabledFeedbackDuration), typeof(RovingFeedbackDuration))]
        public IFeedbackDuration FeedbackDuration { get; set; }
        
        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }
        
        [AppendSelection(typeof(FixedSpatialFrequency), typeof(RovingSpatialFrequency), typeof(ControlledSpatialFrequency))]
        public ISpatialFrequency SpatialFrequency { get; set; }

        [AppendSelection(typeof(FixedStimulusContrast), typeof(RovingStimulusContrast), typeof(ControlledStimulusContrast))]
        public IStimulusContrast StimulusContrast { get; set; }

        [AppendSelection(typeof(FixedStimulusNoiseContrast), typeof(RovingStimulusNoiseContrast), typeof(ControlledStimulusNoiseContrast))]
        public IStimulusNoiseContrast StimulusNoiseContrast { get; set; }

        [AppendSelection(typeof(FixedStimulusDither), typeof(RovingStimulusDither), typeof(ControlledStimulusDither))]
        public IStimulusDither StimulusDither { get; set; }

        [AppendSelection(typeof(AngleGaborSize), typeof(MaximumGaborSize), typeof(CycleGaborSize))]
        public IGaborSize GaborSize { get; set; }

        [AppendSelection(typeof(RandomGaborPhase), typeof(FixedGaborPhase), typeof(RovingGaborPhase), typeof(ControlledGaborPhase))]
        public IGaborPhase GaborPhase { get; set; }

        [AppendSelection(typeof(StandardOrientations), typeof(CustomOrientations))]
        public IOrientations Orientations { get; set; }

        [AppendSelection(typeof(RandomResponseScheme), typeof(ControlledResponseScheme))]
        public IResponseScheme ResponseScheme { get; set; }

        /// <summary>
        /// Offers the same nine algorithm types as PeripheryTask, each usable as an
        /// IBinaryOutcomeAlgorithm.
        /// </summary>
        [AppendSelection(
            typeof(RALNOFEN.Parameters.Algorithms.FixedPresentation.FixedPresentationAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.SimpleStaircase.SimpleStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.StagedStaircase.StagedStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.Progressive.ProgressiveAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.ConstantStimulus.ConstantStimulusAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.AdaptiveScan.AdaptiveScanAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.Scripted.ScriptedAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.BlockwiseStaircase.BlockwiseStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.Scripted.MultiParamScriptedAlgorithm)
        )]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        /// <summary>
        /// This value lets configuration code tell an AB task from a periphery task when it holds
        /// only IPLTaskConfiguration.
        /// </summary>
        PLTaskType IPLTaskConfiguration.GetTaskType() => PLTaskType.ABTask;
        /// <summary>
        /// Returns the same instance as IABTask.GetAlgorithm, widened to IAlgorithm.
        /// </summary>
        IAlgorithm IPLTaskConfiguration.GetAlgorithm() => Algorithm;

        /// <summary>
        /// These members forward the settings unchanged. A null selection on any interface-typed
        /// property makes its forwarding member throw when read.
        /// </summary>
        FixationType IABTask.FixationType => this.FixationType;
        ResponseType IABTask.ResponseType => this.ResponseType;
        VisualFeedbackType IABTask.VisualFeedbackType => this.VisualFeedbackType;
        AuditoryFeedbackType IABTask.AuditoryFeedbackType => this.AuditoryFeedbackType;
        bool IABTask.AlwaysShowResponseButtons => AlwaysShowResponseButtons;
        
        /// <summary>
        /// Each duration is fetched from the chosen implementation on every read, so repeated reads
        /// may differ unless that implementation is fixed.
        /// </summary>
        double IABTask.FixationDuration => FixationDuration.GetDuration();
        double IABTask.PostFixationBlankDuration => PostFixationBlankDuration.GetDuration();
        double IABTask.PresentationDuration => PresentationDuration.GetDuration();
        double IABTask.PostPresentationBlankDuration => PostPresentationBlankDuration.GetDuration();
        double IABTask.ResponseWindowDuration => ResponseWindowDuration.GetDuration();
        double IABTask.PostResponseBlankDuration => PostResponseBlankDuration.GetDuration();
        double IABTask.FeedbackDuration => FeedbackDuration.GetDuration();
        /// <summary>
        /// The interface spells it InterTrialInterval, while the property is IntertrialInterval.
        /// </summary>
        double IABTask.InterTrialInterval => IntertrialInterval.GetDuration();
        
        /// <summary>
        /// The stimulus values are re-queried on each access, in the same way as the durations.
        /// </summary>
        double IABTask.SpatialFrequency => SpatialFrequency.GetSpatialFrequency();
        double IABTask.StimulusContrast => StimulusContrast.GetContrast();
        double IABTask.StimulusNoiseContrast => StimulusNoiseContrast.GetNoiseContrast();
        double IABTask.StimulusDither => StimulusDither.GetDither();
        double IABTask.GaborPhase => GaborPhase.GetPhase();
        /// <summary>
        /// Passes both sizing inputs through unchanged. Unlike PeripheryTask, there is no
        /// peripheral box size to compute.
        /// </summary>
        double IABTask.GetGaborSize(double maxSize, double pixelsPerCycle) => GaborSize.GetGaborSize(maxSize, pixelsPerCycle);
        
        double IABTask.OrientationCenter => Orientations.GetOrientationCenter();
        double IABTask.OrientationDelta => Orientations.GetOrientationDelta();

        /// <summary>
        /// This is a property, but every read calls ResponseScheme.GetResponse again.
        /// </summary>
        bool IABTask.GetResponse => ResponseScheme.GetResponse();
        
        IBinaryOutcomeAlgorithm IABTask.GetAlgorithm() => Algorithm;
        
        /// <summary>
        /// Builds a new list on each call. The numbers are literals rather than enum casts, so any
        /// change to the FixationType members needs a matching edit here.
        /// </summary>
        public static List<ValueNamePair> FixationTypeChoices()
            => new()
            {
                new(0, FixationType.None.ToString()),
                new(1, FixationType.Cross.ToString()),
                new(2, FixationType.Bullseye.ToString()),
                new(3, FixationType.Point.ToString()),
                new(4, FixationType.Target.ToString())
            };
        
        /// <summary>
        /// Lists Gabor, Line and Text as 0, 1 and 2.
        /// </summary>
        public static List<ValueNamePair> ResponseTypeChoices()
            => new()
            {
                new(0, ResponseType.Gabor.ToString()),
                new(1, ResponseType.Line.ToString()),
                new(2, ResponseType.Text.ToString())
            };
        
        /// <summary>
        /// Lists the four visual feedback kinds, numbered 0 to 3.
        /// </summary>
        public static List<ValueNamePair> VisualFeedbackTypeChoices()
            => new()
            {
                new(0, VisualFeedbackType.None.ToString()),
                new(1, VisualFeedbackType.Stimulus.ToString()),
                new(2, VisualFeedbackType.Color.ToString()),
                new(3, VisualFeedbackType.Emoticon.ToString())
            };
        
        /// <summary>
        /// Lists the three auditory feedback kinds, numbered 0 to 2, in the same order as
        /// PeripheryTask.
        /// </summary>
        public static List<ValueNamePair> AuditoryFeedbackTypeChoices()
            => new()
            {
                new(0, AuditoryFeedbackType.None.ToString()),
                new(1, AuditoryFeedbackType.Counting.ToString()),
				new(2, AuditoryFeedbackType.TwoTone.ToString())
            };
    }
}
