/*
 * Holds the settings for a periphery trial: fixation and feedback kinds, the phase durations,
 * Gabor stimulus values, peripheral layout, response scheme and the staircase-style algorithm.
 * Each interface-typed property holds one implementation picked from the types listed in its
 * AppendSelection attribute. The explicit IPeripheryTask and IPLTaskConfiguration members expose
 * these settings to the task code. Each duration or stimulus value is fetched from the chosen
 * implementation on every read, with nothing cached here. The static Choices methods build the
 * labelled value lists behind the enum dropdowns.
 */
using RALNOFEN.Parameters;
using System;
using System.Collections.Generic;
using RALNOFEN.Parameters.Algorithms;

namespace Stimuli.PL.Periphery
{
    /// <summary>
    /// The first argument of each display attribute is a key that reappears in a DisplayInputField
    /// on a property. For the enum dropdowns, the last argument matches the name of one of the
    /// static Choices methods, so a rename must change both. PropertyChoiceTitleAttribute is the
    /// same attribute that ABTask writes as PropertyChoiceTitle; C# allows the suffix to be
    /// dropped.
    /// </summary>
    [PropertyChoiceTitleAttribute("Periphery Task", "PeripheryTask")]
    [EnumDropdownDisplay("FixationType", "Fixation Type", FixationType.Cross, "FixationTypeChoices")]
    [EnumDropdownDisplay("ResponseType", "Response Type", ResponseType.Gabor, "ResponseTypeChoices")]
    [EnumDropdownDisplay("VisualFeedbackType", "Visual Feedback", VisualFeedbackType.Stimulus, "VisualFeedbackTypeChoices")]
    [EnumDropdownDisplay("AuditoryFeedbackType", "Auditory Feedback", AuditoryFeedbackType.Counting, "AuditoryFeedbackTypeChoices")]
    [BoolDisplay("AlwaysShowResponseButtons", "Always Show Response Buttons", false)]
    [IntFieldDisplay("PeripheralTargetLocations", "Peripheral Target Locations", 8, 0, 8, "slots")]
    [BoolDisplay("IncludeFovealStimuli", "Include Foveal Stimuli", false)]
    [BoolDisplay("ShowStimulusCircles", "Show Stimulus Circles", true)]
    [DoubleFieldDisplay("FirstSlotAngle", "First Slot Angle", 0, -2, 2, "π")]
    public class PeripheryTask :  StimulusPropertyGroup, IPLTaskConfiguration, IPeripheryTask
    {
        /// <summary>
        /// The key string links this property to the dropdown declared by the matching class
        /// attribute.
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
        
        [DisplayInputField("PeripheralTargetLocations")]
        public int PeripheralTargetLocations { get; set; }
        
        [DisplayInputField("IncludeFovealStimuli")]
        public bool IncludeFovealStimuli { get; set; }
        
        [DisplayInputField("ShowStimulusCircles")]
        public bool ShowStimulusCircles { get; set; }
        
        /// <summary>
        /// Only the listed implementation types are offered for this slot. The same pattern applies
        /// to every AppendSelection property below.
        /// </summary>
        [AppendSelection(typeof(FixedFixationDuration), typeof(RovingFixationDuration), typeof(ControlledFixationDuration))]
        [PropertyGroupTitle("Initial Fixation Duration", "")]
        public IFixationDuration InitialFixationDuration { get; set; }
        
        /// <summary>
        /// One selection supplies four interface members: the visual and auditory cue types, the
        /// cue duration and the hidden time after the cue.
        /// </summary>
        [AppendSelection(typeof(DisabledCue), typeof(EnabledCue), typeof(ControllableCue))]
        public ICueProperties CueProperties { get; set; }
        
        /// <summary>
        /// The three blank periods share one set of four implementation types. Only the
        /// PropertyGroupTitle tells them apart.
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

        [AppendSelection(typeof(RandomGaborPhase), typeof(FixedGaborPhase), typeof(RovingGaborPhase), typeof(ControlledGaborPhase))]
        public IGaborPhase GaborPhase { get; set; }
        
        [AppendSelection(typeof(AngleGaborSize), typeof(MaximumGaborSize), typeof(CycleGaborSize))]
        public IGaborSize GaborSize { get; set; }
        
        [AppendSelection(typeof(AnglePeripheralEccentricity), typeof(MaximumPeripheralEccentricity))]
        public IPeripheralEccentricity PeripheralEccentricity { get; set; }

        [AppendSelection(typeof(StandardOrientations), typeof(CustomOrientations))]
        public IOrientations Orientations { get; set; }

        [AppendSelection(typeof(RandomResponseScheme), typeof(ControlledResponseScheme))]
        public IResponseScheme ResponseScheme { get; set; }

        [AppendSelection(typeof(RandomStimulusPosition), typeof(ControlledStimulusPosition))]
        public IStimulusPosition StimulusPosition { get; set; }
        
        /// <summary>
        /// Entered through the FirstSlotAngle field declared on the class. It is exposed to the
        /// task under the different name FirstStimulusSlotAngle.
        /// </summary>
        [DisplayInputField("FirstSlotAngle")]
        public double FirstSlotAngle { get; set; }

        /// <summary>
        /// Offers the same nine algorithm types as ABTask. Each of them must implement
        /// IBinaryOutcomeAlgorithm to be assignable here.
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

        PLTaskType IPLTaskConfiguration.GetTaskType() => PLTaskType.PeripheryTask;
        /// <summary>
        /// Returns the same object as IPeripheryTask.GetAlgorithm, typed as the wider IAlgorithm.
        /// </summary>
        IAlgorithm IPLTaskConfiguration.GetAlgorithm() => Algorithm;

        /// <summary>
        /// These explicit implementations only forward values. Several interface names differ from
        /// the property names, such as InterTrialInterval from IntertrialInterval and
        /// FirstStimulusSlotAngle from FirstSlotAngle.
        /// </summary>
        FixationType IPeripheryTask.FixationType => this.FixationType;
        ResponseType IPeripheryTask.ResponseType => this.ResponseType;
        /// <summary>
        /// Reads through CueProperties, so a null cue selection makes this and the other three cue
        /// members throw.
        /// </summary>
        VisualCueType IPeripheryTask.VisualCueType => CueProperties.VisualCueType;
        AuditoryCueType IPeripheryTask.AuditoryCueType => CueProperties.AuditoryCueType;
        VisualFeedbackType IPeripheryTask.VisualFeedbackType => this.VisualFeedbackType;
        AuditoryFeedbackType IPeripheryTask.AuditoryFeedbackType => this.AuditoryFeedbackType;
        bool IPeripheryTask.AlwaysShowResponseButtons => AlwaysShowResponseButtons;
        
        int IPeripheryTask.PeripheralTargetLocations => PeripheralTargetLocations;
        bool IPeripheryTask.IncludeFovealStimuli => IncludeFovealStimuli;
        bool IPeripheryTask.ShowStimulusCircles => ShowStimulusCircles;
        double IPeripheryTask.FirstStimulusSlotAngle => FirstSlotAngle;
        
        /// <summary>
        /// Each read calls GetDuration on the chosen implementation again. Two reads within one
        /// trial therefore need not agree unless that implementation returns a fixed value.
        /// </summary>
        double IPeripheryTask.InitialFixationDuration => InitialFixationDuration.GetDuration();
        double IPeripheryTask.CueDuration => CueProperties.CueDuration;
        double IPeripheryTask.PostCueHiddenDuration => CueProperties.PostCueHiddenDuration;
        double IPeripheryTask.PostFixationBlankDuration => PostFixationBlankDuration.GetDuration();
        double IPeripheryTask.PresentationDuration => PresentationDuration.GetDuration();
        double IPeripheryTask.PostPresentationBlankDuration => PostPresentationBlankDuration.GetDuration();
        double IPeripheryTask.ResponseWindowDuration => ResponseWindowDuration.GetDuration();
        double IPeripheryTask.PostResponseBlankDuration => PostResponseBlankDuration.GetDuration();
        double IPeripheryTask.FeedbackDuration => FeedbackDuration.GetDuration();
        double IPeripheryTask.InterTrialInterval => IntertrialInterval.GetDuration();
        
        /// <summary>
        /// Like the durations, these stimulus values are re-queried on every access rather than
        /// stored.
        /// </summary>
        double IPeripheryTask.SpatialFrequency => SpatialFrequency.GetSpatialFrequency();
        double IPeripheryTask.StimulusContrast => StimulusContrast.GetContrast();
        double IPeripheryTask.StimulusNoiseContrast => StimulusNoiseContrast.GetNoiseContrast();
        double IPeripheryTask.StimulusDither => StimulusDither.GetDither();
        double IPeripheryTask.GaborPhase => GaborPhase.GetPhase();
        /// <summary>
        /// Passes both sizing inputs straight to the selected IGaborSize. Which input matters
        /// depends on the chosen type, such as a maximum-based or cycle-based size.
        /// </summary>
        double IPeripheryTask.GetGaborSize(double maxSize, double pixelsPerCycle) => GaborSize.GetGaborSize(maxSize, pixelsPerCycle);
        /// <summary>
        /// The peripheral box size comes from the eccentricity selection's GetRegionSize, given the
        /// same maximum size the caller supplies.
        /// </summary>
        double IPeripheryTask.GetPeripheralBoxSize(double maxSize) => PeripheralEccentricity.GetRegionSize(maxSize);
        
        double IPeripheryTask.OrientationCenter => Orientations.GetOrientationCenter();
        double IPeripheryTask.OrientationDelta => Orientations.GetOrientationDelta();

        /// <summary>
        /// Although it is a property, each read calls ResponseScheme.GetResponse anew.
        /// </summary>
        bool IPeripheryTask.GetResponse => ResponseScheme.GetResponse();
        /// <summary>
        /// Forwards the caller's bounds unchanged to the selected position scheme.
        /// </summary>
        int IPeripheryTask.GetStimulusPosition(int lowerBound, int upperBound) => StimulusPosition.GetPosition(lowerBound, upperBound);
        
        IBinaryOutcomeAlgorithm IPeripheryTask.GetAlgorithm() => Algorithm;
        
        /// <summary>
        /// Each call builds a new list. The numbers are written out rather than cast from the enum,
        /// so adding or reordering FixationType members needs a matching edit here. The same holds
        /// for the three Choices methods below.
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
        /// Lists the three response types, with literal values 0 to 2 beside their enum names.
        /// </summary>
        public static List<ValueNamePair> ResponseTypeChoices()
            => new()
            {
                new(0, ResponseType.Gabor.ToString()),
                new(1, ResponseType.Line.ToString()),
                new(2, ResponseType.Text.ToString())
            };
        
        /// <summary>
        /// Lists the four visual feedback kinds, numbered 0 to 3, with None at 0.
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
        /// Lists the three auditory feedback kinds. It matches the list in ABTask entry for entry.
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
