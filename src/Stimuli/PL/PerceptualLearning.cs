using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Extensions;
using RALNOFEN.Localization;
using RALNOFEN.Mathematics;
using RALNOFEN.Mathematics.Bessel;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.UI;
using RALNOFEN.Utility;
using Cysharp.Threading.Tasks;
using System;
using System.Threading.Tasks;
using UnityEngine;
using TaskAndCancellationToken = System.ValueTuple<System.Threading.Tasks.Task, System.Threading.CancellationToken>;
using static RALNOFEN.Localization.UILocalizer;

namespace Stimuli.PL
{
    /// <summary>
    /// Defines different PL task types. Also corresponds to the index of each enum item in the dropdown list (so care must be taken not to inadvertently shift the list order).
    /// </summary>
    public enum PLTaskType { ABTask = 0, YesNoTask = 1, PeripheryTask = 2, TLTask = 3, LandoltCTask = 4, MAX };

    /// <summary>
    /// The type of response interface.
    /// </summary>
    public enum ResponseType { Gabor = 0, Line = 1, Text = 2, Stimulus = 3, Arrow = 4, LandoltC = 5, MAX };

    /// <summary>
    /// The type of visual feedback.
    /// </summary>
    public enum VisualFeedbackType { None = 0, Stimulus = 1, Color = 2, Emoticon = 3, MAX };

    /// <summary>
    /// The Gabor size.
    /// </summary>
    [PropertyGroupTitle("Gabor Size")]
    public interface IGaborSize : IPropertyGroup
    {

        /// <summary>
        /// Gets the gabor size.
        /// </summary>
        /// <returns>The gabor size.</returns>
        /// <param name="maxSize">Max size.</param>
        /// <param name="pixelsPerCycle">Pixels per cycle.</param>
        double GetGaborSize(double maxSize, double pixelsPerCycle);
    }

    /// <summary>
    /// The orientation center.
    /// </summary>
    [PropertyGroupTitle("Orientation Center")]
    public interface IOrientationCenter : IPropertyGroup
    {

        /// <summary>
        /// Gets the orientation.
        /// </summary>
        /// <returns>The orientation.</returns>
        double GetOrientation();
    }

    /// <summary>
    /// The orientation delta.
    /// </summary>
    [PropertyGroupTitle("Orientation Delta")]
    public interface IOrientationDelta : IPropertyGroup
    {

        /// <summary>
        /// Gets the orientation delta.
        /// </summary>
        /// <returns>The orientation delta.</returns>
        double GetOrientationDelta();
    }

    /// <summary>
    /// Gives the orientation center and delta from one group. IOrientationCenter and
    /// IOrientationDelta each expose one of them on its own.
    /// </summary>
    [PropertyGroupTitle("Orientations")]
    public interface IOrientations : IPropertyGroup
    {
        /// <summary>
        /// Same quantity that IOrientationCenter.GetOrientation returns, held here beside the
        /// delta.
        /// </summary>
        double GetOrientationCenter();
        /// <summary>
        /// Same quantity that IOrientationDelta.GetOrientationDelta returns, held here beside the
        /// center.
        /// </summary>
        double GetOrientationDelta();
    }

    /// <summary>
    /// The peripheral eccentricity.
    /// </summary>
    [PropertyGroupTitle("Peripheral Eccentricity")]
    public interface IPeripheralEccentricity : IPropertyGroup
    {

        /// <summary>
        /// Gets the region size.
        /// </summary>
        /// <returns>The region size.</returns>
        double GetRegionSize(double maxSize);
    }

    /// <summary>
    /// The task configuration.
    /// </summary>
    [PropertyGroupTitle("Task Configuration")]
    public interface IPLTaskConfiguration : IPropertyGroup
    {

        /// <summary>
        /// Gets the task type.
        /// </summary>
        /// <returns>The task type.</returns>
        PLTaskType GetTaskType();

        /// <summary>
        /// Gets the threshold algorithm.
        /// </summary>
        /// <returns>The algorithm.</returns>
        IAlgorithm GetAlgorithm();
    }

    /// <summary>
    /// The testing features options.
    /// </summary>
    [PropertyGroupTitle("Testing Features")]
    public interface IPLTestingFeatures : IPropertyGroup
    {

        /// <summary>
        /// Gets whether to display the task parameters.
        /// </summary>
        /// <returns>The display parameters.</returns>
        bool GetDisplayParameters();

        /// <summary>
        /// Gets whether to hide the incoming transition.
        /// </summary>
        bool GetHideIncomingTransition();
    }

    /// <summary>
    /// The presentation duration.
    /// </summary>
    [PropertyGroupTitle("Presentation Duration")]
    public interface IPresentationDuration : IPropertyGroup
    {

        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// <returns>The duration.</returns>
        double GetDuration();
    }

    /// <summary>
    /// Shares its "Response Scheme" title with IQuadResponseScheme, so the title alone does not
    /// tell them apart. This one returns a bool (target or not), the other an int gap position.
    /// </summary>
    [PropertyGroupTitle("Response Scheme")]
    public interface IResponseScheme : IPropertyGroup
    {

        /// <summary>
        /// Gets whether the main stimulus is target.
        /// </summary>
        /// <returns><c>true</c>, if stimulus is target, <c>false</c> otherwise.</returns>
        bool GetResponse();
    }

    /// <summary>
    /// The response window duration.
    /// </summary>
    [PropertyGroupTitle("Response Window Duration")]
    public interface IResponseWindowDuration : IPropertyGroup
    {

        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// <returns>The duration.</returns>
        double GetDuration();
    }

    /// <summary>
    /// The spatial frequency.
    /// </summary>
    [PropertyGroupTitle("Spatial Frequency")]
    public interface ISpatialFrequency : IPropertyGroup
    {

        /// <summary>
        /// Gets the spatial frequency.
        /// </summary>
        /// <returns>The spatial frequency.</returns>
        double GetSpatialFrequency();
    }

    /// <summary>
    /// The stimulus contrast.
    /// </summary>
    [PropertyGroupTitle("Stimulus Contrast")]
    public interface IStimulusContrast : IPropertyGroup
    {

        /// <summary>
        /// Gets the stimulus contrast.
        /// </summary>
        /// <returns>The stimulus contrast.</returns>
        double GetContrast();
    }

    /// <summary>
    /// The stimulus dithering (i.e., sub-pixel position adjustment).
    /// </summary>
    [PropertyGroupTitle("Gabor Sampling Probability")]
    public interface IStimulusDither : IPropertyGroup
    {

        /// <summary>
        /// Gets the dither.
        /// </summary>
        /// <returns>The dither.</returns>
        double GetDither();
    }

    /// <summary>
    /// The stimulus noise contrast.
    /// </summary>
    [PropertyGroupTitle("Noise Contrast")]
    public interface IStimulusNoiseContrast : IPropertyGroup
    {

        /// <summary>
        /// Gets the stimulus noise contrast.
        /// </summary>
        /// <returns>The stimulus noise contrast.</returns>
        double GetNoiseContrast();
    }
}
