using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Extensions;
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
using static RALNOFEN.Localization.UILocalizer;
using TaskAndCancellationToken = System.ValueTuple<System.Threading.Tasks.Task, System.Threading.CancellationToken>;

namespace Stimuli.PL.YesNoTask
{
    /// <summary>
    /// Unlike the other enums in these files, this one has no MAX sentinel. Code that needs the
    /// member count cannot read it from the enum.
    /// </summary>
    public enum DeviationStyle
    {
        Coherent,
        Incoherent,
        Independent
    }

    /// <summary>
    /// The flanker contrast.
    /// </summary>
    [PropertyGroupTitle("Flanker Contrast")]
    public interface IFlankerContrast : IPropertyGroup
    {

        /// <summary>
        /// Gets the flanker contrast.
        /// </summary>
        /// <returns>The flanker contrast.</returns>
        /// <param name="targetOrientation">The target's orientation.</param>
        double GetContrast(double targetOrientation);
    }

    /// <summary>
    /// The flanker noise.
    /// </summary>
    [PropertyGroupTitle("Flanker Noise")]
    public interface IFlankerNoise : IPropertyGroup
    {

        /// <summary>
        /// Gets the flanker noise.
        /// </summary>
        /// <returns>The flanker noise.</returns>
        /// <param name="targetOrientation">The target's orientation.</param>
        double GetNoise(double targetOrientation);
    }

    /// <summary>
    /// The flanker orientation.
    /// </summary>
    [PropertyGroupTitle("Flanker Orientation")]
    public interface IFlankerOrientation : IPropertyGroup
    {

        /// <summary>
        /// Gets the flanker orientation.
        /// </summary>
        /// <returns>The flanker orientation.</returns>
        /// <param name="targetOrientation">The target's orientation.</param>
        (double Left, double Right) GetOrientation(double targetOrientation);
    }

    /// <summary>
    /// The flanker phase.
    /// </summary>
    [PropertyGroupTitle("Flanker Phase")]
    public interface IFlankerPhase : IPropertyGroup
    {

        /// <summary>
        /// Gets the flanker phase.
        /// </summary>
        /// <returns>The flanker phase.</returns>
        /// <param name="targetPhase">The target's phase.</param>
        (double Left, double Right) GetPhases(double targetPhase);
    }

    /// <summary>
    /// The flanker separation.
    /// </summary>
    [PropertyGroupTitle("Flanker Separation")]
    public interface IFlankerSeparation : IPropertyGroup
    {

        /// <summary>
        /// Gets the flanker separation.
        /// </summary>
        /// <returns>The flanker separation.</returns>
        double GetSeparation();
    }

    /// <summary>
    /// The flanker spatial frequency.
    /// </summary>
    [PropertyGroupTitle("Flanker Spatial Frequency")]
    public interface IFlankerSpatialFrequency : IPropertyGroup
    {

        /// <summary>
        /// Gets the flanker spatial frequency.
        /// </summary>
        /// <returns>The flanker spatial frequency.</returns>
        /// <param name="targetSpatialFrequency">The target's spatial frequency.</param>
        double GetSpatialFrequency(double targetSpatialFrequency);
    }

    /// <summary>
    /// The single flanker orientation.
    /// </summary>
    [PropertyGroupTitle("Flanker Orientation")]
    public interface ISingleFlankerOrientation : IPropertyGroup
    {

        /// <summary>
        /// Gets the flanker orientation.
        /// </summary>
        /// <returns>The flanker orientation.</returns>
        double GetOrientation();
    }

    /// <summary>
    /// The parameters of the YesNo task.
    /// </summary>
    public interface IYesNoTask
    {
        /// <summary>
        /// Gets the type of the fixation to display.
        /// </summary>
        FixationType FixationType { get; }

        /// <summary>
        /// Gets the type of response interface to use.
        /// </summary>
        YesNoResponseType ResponseType { get; }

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
        /// The duration of the fixation before the commencement of the trial.
        /// </summary>
        double FixationDuration { get; }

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
        /// Gets the orientation of the flanker.
        /// </summary>
        /// <returns>The flanker orientation.</returns>
        /// <param name="targetOrientation">The target's orientation.</param>
        (double Left, double Right) GetFlankerOrientation(double targetOrientation);
        /// <summary>
        /// Gets the contrast of the flanker.
        /// </summary>
        /// <returns>The flanker contrast.</returns>
        /// <param name="targetContrast">The target's contrast.</param>
        double GetFlankerContrast(double targetContrast);

        /// <summary>
        /// Gets the spatial frequency of the flanker.
        /// </summary>
        /// <returns>The flanker spatial frequency.</returns>
        /// <param name="targetSpatialFrequency">The target's spatial frequency.</param>
        double GetFlankerSpatialFrequency(double targetSpatialFrequency);

        /// <summary>
        /// Gets the phase of the flanker.
        /// </summary>
        /// <returns>The flanker phase.</returns>
        /// <param name="targetPhase">The target's phase.</param>
        (double Left, double Right) GetFlankerPhases(double targetPhase);

        /// <summary>
        /// Gets the separation of the flanker.
        /// </summary>
        /// <returns>The separation.</returns>
        double GetFlankerSeparation();

        /// <summary>
        /// Gets whether the main stimulus is target.
        /// </summary>
        /// <returns><c>true</c>, if stimulus is target, <c>false</c> otherwise.</returns>
        bool GetResponse { get; }

        /// <summary>
        /// Gets the algorithm of the task.
        /// </summary>
        /// <returns>The algorithm.</returns>
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    /// <summary>
    /// Response layout for the YesNo task, used by IYesNoTask in place of the shared ResponseType.
    /// YesNo is 0, PresentAbsent is 1, and MAX (2) is the count.
    /// </summary>
    public enum YesNoResponseType { YesNo, PresentAbsent, MAX };
}
