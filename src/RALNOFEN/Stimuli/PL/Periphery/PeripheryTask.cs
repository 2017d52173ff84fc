using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Extensions;
using RALNOFEN.IO;
using RALNOFEN.Localization;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.UI;
using RALNOFEN.Utility;
using Cysharp.Threading.Tasks;
using LSL;
using System.Threading.Tasks;
using UnityEngine;
using static RALNOFEN.IO.LocalRecordingUtility;
using static RALNOFEN.Localization.UILocalizer;
using TaskAndCancellationToken = System.ValueTuple<System.Threading.Tasks.Task, System.Threading.CancellationToken>;

namespace Stimuli.PL.Periphery
{
    /// <summary>
    /// Cue type for the auditory channel. Its first four members share names and values (0 to 3)
    /// with VisualCueType, so casting between the two maps them one to one. MAX is 4 here but 5 in
    /// VisualCueType.
    /// </summary>
    public enum AuditoryCueType
    {
        Congruent,
        Incongruent,
        Neutral,
        None,
        /// <summary>
        /// Sentinel equal to the number of real members (4). New members must go above it, or
        /// ranges bounded by MAX will leave them out.
        /// </summary>
        MAX
    }

    /// <summary>
    /// The auditory cue selection.
    /// </summary>
    [PropertyGroupTitle("Auditory Cue")]
    [PropertyGroupInfo("Customization of the Auditory Cue")]
    public interface IAuditoryCue : IPropertyGroup
    {
        /// <summary>
        /// The Auditory Cue.
        /// </summary>
        AuditoryCueType AuditoryCueType { get; }
    }

    /// <summary>
    /// The cue duration.
    /// </summary>
    [PropertyGroupTitle("Cue Duration")]
    public interface ICueDuration : IPropertyGroup
    {

        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// <returns>The duration.</returns>
        double GetDuration();
    }

    /// <summary>
    /// The cue properties.
    /// </summary>
    [PropertyGroupTitle("Cue")]
    [PropertyGroupInfo("Customization of the Visual and Auditory cues to the target location.")]
    public interface ICueProperties : IPropertyGroup
    {
        /// <summary>
        /// The Visual Cue.
        /// </summary>
        VisualCueType VisualCueType { get; }

        /// <summary>
        /// The Auditory cue.
        /// </summary>
        AuditoryCueType AuditoryCueType { get; }

        /// <summary>
        /// The cue duration.
        /// </summary>
        double CueDuration { get; }

        /// <summary>
        /// The post cue hidden duration.
        /// </summary>
        double PostCueHiddenDuration { get; }
    }

    /// <summary>
    /// The parameters of the Periphery task.
    /// </summary>
    public interface IPeripheryTask
    {
        /// <summary>
        /// Gets the type of the fixation to display.
        /// </summary>
        FixationType FixationType { get; }

        /// <summary>
        /// Gets the type of response interface to use.
        /// </summary>
        ResponseType ResponseType { get; }

        /// <summary>
        /// Gets the type of visual cue to use.
        /// </summary>
        VisualCueType VisualCueType { get; }

        /// <summary>
        /// Gets the type of auditory cue to use.
        /// </summary>
        AuditoryCueType AuditoryCueType { get; }

        /// <summary>
        /// Gets the type of feedback that should appear.
        /// </summary>
        VisualFeedbackType VisualFeedbackType { get; }

        /// <summary>
        /// Gets the type of audio feedback that should sound.
        /// </summary>
        AuditoryFeedbackType AuditoryFeedbackType { get; }

        /// <summary>
        /// Gets a value indicating whether response buttons are always visible.
        /// </summary>
        bool AlwaysShowResponseButtons { get; }

        /// <summary>
        /// Gets the number of peripheral target locations to use.
        /// </summary>
        int PeripheralTargetLocations { get; }

        /// <summary>
        /// Gets whether or not to use a foveal stimulus.
        /// </summary>
        bool IncludeFovealStimuli { get; }

        /// <summary>
        /// Gets whether or not to use peripheral stimulus circles.
        /// </summary>
        bool ShowStimulusCircles { get; }

        /// <summary>
        /// Gets the angle of the first stimulus slot.
        /// </summary>
        double FirstStimulusSlotAngle { get; }

        /// <summary>
        /// The duration of the fixation before the commencement of the trial.
        /// </summary>
        double InitialFixationDuration { get; }

        /// <summary>
        /// Duration of the cue phase. PostCueHiddenDuration follows it, after the last cue and
        /// before the stimulus position is chosen.
        /// </summary>
        double CueDuration { get; }

        /// <summary>
        /// The duration of the intertrial interval after the last cue (and before the selection of the stimulus position) of the trial.
        /// </summary>
        double PostCueHiddenDuration { get; }

        /// <summary>
        /// The duration of the intertrial interval after the fixation before the commencement of the trial.
        /// </summary>
        double PostFixationBlankDuration { get; }

        /// <summary>
        /// The duration of the presentation.
        /// </summary>
        double PresentationDuration { get; }

        /// <summary>
        /// The duration of the intertrial interval after the presentation before the commencement of the response.
        /// </summary>
        double PostPresentationBlankDuration { get; }

        /// <summary>
        /// The duration that the response window should stay open.
        /// </summary>
        double ResponseWindowDuration { get; }

        /// <summary>
        /// The duration of the intertrial interval after the response before the feedback.
        /// </summary>
        double PostResponseBlankDuration { get; }

        /// <summary>
        /// The duration that the feedback should be displayed to the participant.
        /// </summary>
        double FeedbackDuration { get; }

        /// <summary>
        /// The duration of the trans-trial interval between trials.
        /// </summary>
        double InterTrialInterval { get; }

        /// <summary>
        /// The spatial frequency.
        /// </summary>
        double SpatialFrequency { get; }

        /// <summary>
        /// Gets the contrast of the stimulus.
        /// </summary>
        /// <value>The contrast.</value>
        double StimulusContrast { get; }

        /// <summary>
        /// Gets the noise contrast of the stimulus.
        /// </summary>
        /// <value>The contrast.</value>
        double StimulusNoiseContrast { get; }

        /// <summary>
        /// Gets the noise dither of the stimulus.
        /// </summary>
        /// <value>The dither.</value>
        double StimulusDither { get; }

        /// <summary>
        /// Gets the gabor phase.
        /// </summary>
        /// <value>The phase.</value>
        double GaborPhase { get; }

        /// <summary>
        /// Gets the orientation.
        /// </summary>
        /// <value>The orientation.</value>
        double OrientationCenter { get; }

        /// <summary>
        /// Gets the orientation delta.
        /// </summary>
        /// <value>The orientation delta.</value>
        double OrientationDelta { get; }

        /// <summary>
        /// Gets the size of the gabor.
        /// </summary>
        /// <returns>The gabor size.</returns>
        /// <param name="maxSize">Max size.</param>
        /// <param name="pixelsPerCycle">Pixels per cycle.</param>
        double GetGaborSize(double maxSize, double pixelsPerCycle);

        /// <summary>
        /// Gets the size of the peripheral box (full length).
        /// </summary>
        /// <returns>The peripheral box size.</returns>
        /// <param name="maxSize">Max size.</param>
        double GetPeripheralBoxSize(double maxSize);

        /// <summary>
        /// Gets whether the main stimulus is target.
        /// </summary>
        /// <returns><c>true</c>, if stimulus is target, <c>false</c> otherwise.</returns>
        bool GetResponse { get; }

        /// <summary>
        /// Gets the stimulus position.
        /// </summary>
        /// <returns>the stimulus position.</returns>
        /// <param name="lowerBound">lower bound.</param>
        /// <param name="upperBound">upper bound.</param>
        int GetStimulusPosition (int lowerBound, int upperBound);

        /// <summary>
        /// Gets the algorithm of the task.
        /// </summary>
        /// <returns>The algorithm.</returns>
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    /// <summary>
    /// The stimulus position.
    /// </summary>
    [PropertyGroupTitle("Stimulus Position")]
    [PropertyGroupInfo("Control the placement of the stimulus")]
    public interface IStimulusPosition : IPropertyGroup
    {
        /// <summary>
        /// Gets the stimulus position.
        /// </summary>
        /// <returns>The position.</returns>
        int GetPosition(int lowerBound, int upperBound);
    }

    
    /// <summary>
    /// The visual cue type.
    /// </summary>
    [PropertyGroupTitle("Visual Cue")]
    [PropertyGroupInfo("Customization of the Visual Cue")]
    public interface IVisualCue : IPropertyGroup
    {
        /// <summary>
        /// The visual cue.
        /// </summary>
        VisualCueType VisualCueType { get; }

    }
    /// <summary>
    /// Cue type for the visual channel. Letters has no auditory counterpart, so casting
    /// VisualCueType.Letters (4) to AuditoryCueType gives AuditoryCueType.MAX rather than a real
    /// cue.
    /// </summary>
    public enum VisualCueType
    {
        Congruent,
        Incongruent,
        Neutral,
        None,
        /// <summary>
        /// Letters is the one member that AuditoryCueType lacks.
        /// </summary>
        Letters,
        /// <summary>
        /// Sentinel equal to the number of real members (5). Keep it last so ranges bounded by MAX
        /// still cover Letters.
        /// </summary>
        MAX
    }
}
