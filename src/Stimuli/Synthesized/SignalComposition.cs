using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Allows the composition technique to be specified.
    /// </summary>
    [PropertyGroupTitle("Compositional Technique"), PropertyGroupInfo("How the sine components are combined to generate the signal.")]
    public interface ICompositionalTechnique : IPropertyGroup
    {
        /// <summary>
        /// Builds one stream from several components. The overload below handles a single
        /// component.
        /// </summary>
        IBGCStream GetStream(IEnumerable<ComplexCarrierTone> components);
        IBGCStream GetStream(ComplexCarrierTone component);
    }

    /// <summary>
    /// The cycle count.
    /// </summary>
    [PropertyGroupTitle("Cycle Count")]
    public interface ICycleCount : IPropertyGroup
    {
        /// <summary>
        /// Cycle count for the signal. GetCyclesBounded says whether this count is a bound.
        /// </summary>
        int GetCycleCount();

        /// <summary>
        /// Returns whether in the case of TSC the cycle count is bounded.
        /// </summary>
        /// <returns><c>true</c> if cycle count is bounded, <c>false</c> otherwise.</returns>
        bool GetCyclesBounded();

    }

    /// <summary>
    /// The duty cycle.
    /// </summary>
    [PropertyGroupTitle("Duty Cycle")]
    public interface IDutyCycle : IPropertyGroup
    {
        /// <summary>
        /// Duty cycle of the signal.
        /// </summary>
        double GetDutyCycle();
    }

    /// <summary>
    /// The frequency.
    /// </summary>
    [PropertyGroupTitle("Frequency")]
    public interface IFrequency : IPropertyGroup
    {
        /// <summary>
        /// Frequency of the signal.
        /// </summary>
        double GetFrequency();
    }
}
