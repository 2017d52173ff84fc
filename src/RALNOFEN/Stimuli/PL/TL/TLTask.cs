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
using static RALNOFEN.Localization.UILocalizer;
using TaskAndCancellationToken = System.ValueTuple<System.Threading.Tasks.Task, System.Threading.CancellationToken>;

namespace Stimuli.PL.TL
{
    /// <summary>
    /// The parameters of the TL task.
    /// </summary>
    public interface ITLTask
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
        /// Gets the number of peripheral target locations to use.
        /// </summary>
        int PeripheralTargetLocations { get; }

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
        /// The duration of the presentation.
        /// </summary>
        double PresentationDuration { get; }

        /// <summary>
        /// Duration of the mask. PostMaskDuration is the interval that follows it.
        /// </summary>
        double MaskDuration { get; }

        /// <summary>
        /// The duration of the interval after the mask.
        /// </summary>
        double PostMaskDuration { get; }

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
        /// Gets the line thickness.
        /// </summary>
        /// <value>The line thickness.</value>
        double LineThickness { get; }

        /// <summary>
        /// Gets the t offset.
        /// </summary>
        /// <value>The offset from the center of the T shape.</value>
        double TOffset { get; }

        /// <summary>
        /// Gets if the distractors should be flipped (against the target) or the targets should always be correct
        /// When set to false the outward T is the correct answer when TOffset > 0.
        /// When set to true there is an equal number of both correct stimuli.
        /// </summary>
        bool RandomizedBias { get; }

        /// <summary>
        /// Gets the size of the peripheral box (full length).
        /// </summary>
        /// <returns>The peripheral box size.</returns>
        /// <param name="maxSize">Max size.</param>
        double GetPeripheralBoxSize(double maxSize);

        /// <summary>
        /// Gets the rotation of the stimulus.
        /// </summary>
        /// <returns>The relative angle.</returns>
        /// <param name="target"><c>true</c> if we are getting the rotation of the target, <c>false</c> otherwise.</param>
        double GetRotation(bool target);

        /// <summary>
        /// Gets if the distractors should be flipped (against the target) or the targets should always be correct.
        /// </summary>
        /// <value>Returns <c>true</c> if the distractors should be flipped (against the target), <c>false</c> otherwise.</value>
        bool DistractorsFlipped { get; }

        /// <summary>
        /// Gets whether the main stimulus is target.
        /// </summary>
        /// <returns><c>true</c>, if stimulus is target, <c>false</c> otherwise.</returns>
        bool GetResponse { get; }

        /// <summary>
        /// Masker layout for the trial, taken from the MaskerConfiguration enum. MAX is a count and
        /// not a layout.
        /// </summary>
        public MaskerConfiguration MaskerConfiguration { get; }

        /// <summary>
        /// Gets the algorithm of the task.
        /// </summary>
        /// <returns>The algorithm.</returns>
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    /// <summary>
    /// The T offset.
    /// </summary>
    [PropertyGroupTitle("T Offset")]
    public interface ITOffset : IPropertyGroup
    {
        /// <summary>
        /// Gets the t orientation offset.
        /// </summary>
        /// <returns>The offset.</returns>
        double GetOffset();

        /// <summary>
        /// Gets a value indicating whether the distractors have a T offset that is flipped or random.
        /// </summary>
        /// <value><c>true</c> if randomized bias; otherwise, <c>false</c>.</value>
        bool RandomizedBias { get;  }
    }

    /// <summary>
    /// The T rotation.
    /// </summary>
    [PropertyGroupTitle("T Rotation")]
    public interface ITRotation : IPropertyGroup
    {

        /// <summary>
        /// Gets a value indicating whether to flip the distractors.
        /// </summary>
        /// <value><c>true</c> if we will flip distractors against target; otherwise, <c>false</c>.</value>
        bool DistractorsFlipped { get; }

        /// <summary>
        /// Gets the rotation of the stimulus.
        /// </summary>
        /// <returns>The rotation.</returns>
        /// <param name="target"><c>true</c> if we are getting the rotation of the target, <c>false</c> otherwise.</param>
        double GetRotation(bool target);
    }

    /// <summary>
    /// Masker layouts for the TL task. With default numbering Box is 0, Overlayed 1 and None 2.
    /// </summary>
    public enum MaskerConfiguration
    {
        Box,
        Overlayed,
        None,
        /// <summary>
        /// Sentinel equal to the number of layouts (3). New layouts must go above it.
        /// </summary>
        MAX
    }
}
