using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Parameters;
using RALNOFEN.Utility;
using System.Threading.Tasks;
using UnityEngine;

namespace Stimuli.Pod
{
    /// <summary>
    /// Defines an interface for Stimulus presentation types in the open-interval version of the contrast detection task utilizing the Pod Syringe
    /// </summary>
    [PropertyGroupTitle("Oscillator Presentation")]
    public interface IPodOscillatorPresentationType : IPropertyGroup
    {
        /// <summary>
        /// Presentation level of the oscillator stimulus.
        /// </summary>
        double PresentationLevel { get; }

        /// <summary>
        /// Stimulus duration, in milliseconds according to the name.
        /// </summary>
        double DurationMS { get; }

        /// <summary>
        /// Plays the stimulus through the given clip player. The returned Task is the way to wait
        /// for playback.
        /// </summary>
        Task PlayStimulusAsync(PodAwareClipPlayer clipPlayer);
    }
}
