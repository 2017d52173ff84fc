using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Extensions;
using RALNOFEN.IO;
using RALNOFEN.Localization;
using RALNOFEN.Mathematics;
using RALNOFEN.Mathematics.Bessel;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.UI;
using RALNOFEN.Utility;
using Cysharp.Threading.Tasks;
using LSL;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using static RALNOFEN.Localization.UILocalizer;
using TaskAndCancellationToken = System.ValueTuple<System.Threading.Tasks.Task, System.Threading.CancellationToken>;

namespace Stimuli.PL.ABTask
{
    /// <summary>
    /// The parameters of the AB task.
    /// </summary>
    public interface IABTask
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
        /// Gets the size of the gabor.
        /// </summary>
        /// <returns>The gabor size.</returns>
        /// <param name="maxSize">Max size.</param>
        /// <param name="pixelsPerCycle">Pixels per cycle.</param>
        double GetGaborSize(double maxSize, double pixelsPerCycle);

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
}
