/*
 * Declares the parameter groups that shape a synthesized carrier and its modulation: component
 * distribution, lowest frequency, modulation depth or envelope, ripple direction, and spectral and
 * temporal modulation rates. Most getters take a bool target, so one group can return different
 * values for the target stimulus and the other stimuli in a trial. IExponentialModulator is an
 * IModulationEnvelope that also exposes a DoubleBesselCache. IModulationDepth and
 * IModulationEnvelope declare the same two methods with the same signatures, so one class can
 * implement both with a single pair of members.
 */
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
using static RALNOFEN.Localization.UILocalizer;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using static RALNOFEN.Audio.Synthesis.ChiSTMAudioClip;
using static RALNOFEN.Experiments.STMBlocks;
using TaskAndCancellationToken = System.ValueTuple<System.Threading.Tasks.Task, System.Threading.CancellationToken>;

namespace Stimuli.STM
{
    /// <summary>
    /// Specifies the component distribution to use.
    /// </summary>
    [PropertyGroupTitle("Component Distribution")]
    public interface IComponentDistribution : IPropertyGroup
    {
        /// <summary>
        /// The spacing mode is returned alongside the numeric frequency spacing and bandwidth from
        /// the same group.
        /// </summary>
        ComponentSpacing GetComponentSpacing();

        double GetFrequencySpacing();

        double GetBandwidth();
    }

    /// <summary>
    /// The exponential modulator.
    /// </summary>
    public interface IExponentialModulator : IModulationEnvelope, IPropertyGroup
    {
        /// <summary>
        /// Exposed on top of the envelope members, so holders of this type can reach the cache
        /// directly.
        /// </summary>
        DoubleBesselCache BesselCache { get; }
    }

    /// <summary>
    /// The lowest frequency to use in the TM, SM, or TMSM carriers.
    /// </summary>
    [PropertyGroupTitle("Lowest Frequency")]
    public interface ILowestFrequency : IPropertyGroup
    {
        /// <summary>
        /// Passing true gets the target's lowest frequency and false gets the value for the other
        /// stimuli.
        /// </summary>
        double GetLowestFrequency(bool target);
    }

    /// <summary>
    /// Generates a ModulationDepth on every trial via ModulationDepth.GetModulationDepth().
    /// </summary>
    [PropertyGroupTitle("Modulation Depth")]
    public interface IModulationDepth : IPropertyGroup
    {
        /// <summary>
        /// The depth returned here is the value a caller can pass as modulationDepth to
        /// GetSideBands.
        /// </summary>
        double GetModulationDepth(bool target);

        /// <summary>
        /// sideBandCache is a Dictionary keyed by int that the caller supplies, so its contents
        /// live beyond a single call.
        /// </summary>
        IEnumerable<ComplexCarrierTone> GetSideBands(double modulationDepth, ComplexCarrierTone tone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase);
    }

    /// <summary>
    /// The modulation envelope.
    /// </summary>
    [PropertyGroupTitle("Modulation Envelope")]
    public interface IModulationEnvelope : IPropertyGroup
    {
        double GetModulationDepth(bool target);

        IEnumerable<ComplexCarrierTone> GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase);
    }

    /// <summary>
    /// The ripple direction.
    /// </summary>
    [PropertyGroupTitle("Ripple Direction")]
    public interface IRippleDirection : IPropertyGroup
    {
        /// <summary>
        /// The target flag picks the direction per stimulus, letting target and non-target ripples
        /// differ.
        /// </summary>
        RippleDirection GetRippleDirection(bool target);
    }

    /// <summary>
    /// The spectral modulation rate.
    /// </summary>
    [PropertyGroupTitle("Spectral Modulation Rate")]
    public interface ISpectralModulationRate : IPropertyGroup
    {
        double GetSpectralModulationRate(bool target);
    }

    /// <summary>
    /// The temporal modulation rate.
    /// </summary>
    [PropertyGroupTitle("Temporal Modulation Rate")]
    public interface ITemporalModulationRate : IPropertyGroup
    {
        double GetTemporalModulationRate(bool target);
    }

    /// <summary>
    /// MAX comes last, so its value, 2, is the count of real directions.
    /// </summary>
    public enum RippleDirection { Up, Down, MAX }
}
