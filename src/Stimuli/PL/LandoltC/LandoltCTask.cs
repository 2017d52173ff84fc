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
using static RALNOFEN.Localization.UILocalizer;
using TaskAndCancellationToken = System.ValueTuple<System.Threading.Tasks.Task, System.Threading.CancellationToken>;

namespace Stimuli.PL.LandoltC
{
    /// <summary>
    /// The parameters of the Landolt C task.
    /// </summary>
    public interface ILandoltCTask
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
        /// Gets the stimulus size.
        /// </summary>
        /// <value>The size.</value>
        double StimulusSize { get; }

        /// <summary>
        /// Gets the contrast of the stimulus.
        /// </summary>
        /// <value>The contrast.</value>
        double StimulusContrast { get; }

        /// <summary>
        /// Gets the color of the stimulus (1 is white and 0 is black).
        /// </summary>
        /// <value>The color.</value>
        double StimulusColor { get; }

        /// <summary>
        /// Gets the orientation of the target.
        /// </summary>
        /// <value>The orientation of the target.</value>
        double OrientationDelta { get; }

        /// <summary>
        /// Gets the target response.
        /// </summary>
        int GetResponse { get; }

        /// <summary>
        /// Gets the algorithm of the task.
        /// </summary>
        /// <returns>The algorithm.</returns>
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    /// <summary>
    /// The response scheme.
    /// </summary>
    [PropertyGroupTitle("Response Scheme")]
    public interface IQuadResponseScheme : IPropertyGroup
    {
        /// <summary>
        /// Gets the gap position of the target.
        /// </summary>
        /// <returns>The gap position.</returns>
        int GetResponse();
    }

    /// <summary>
    /// The stimulus color.
    /// </summary>
    [PropertyGroupTitle("Stimulus Color")]
    public interface IStimulusColor : IPropertyGroup
    {
        /// <summary>
        /// Gets the stimulus color.
        /// </summary>
        /// <returns>The color.</returns>
        double GetColor();
    }

    /// <summary>
    /// The stimulus size.
    /// </summary>
    [PropertyGroupTitle("Stimulus Size")]
    public interface IStimulusSize : IPropertyGroup
    {

        /// <summary>
        /// Gets the stimulus size.
        /// </summary>
        /// <returns>The size.</returns>
        double GetStimulusSize();
    }
}
