/*
 * Gives a leading ear drawn at random, with GenerationFrequency choosing when it is drawn again.
 * With Immediate, every call to Channel draws a new value. With Initialization, PreSequence or
 * TTPresentation, Channel returns the value stored by InitiatePhase. That value is drawn at
 * Initialization and drawn again only at the phase that matches GenerationFrequency.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli
{
    /// <summary>
    /// Provides a random leading ear which can be re-randomized at selected generation intervals.
    /// Contrast this to the original RandomLeadingEar which is always re-randomized on each call to Channel.
    /// </summary>
    [PropertyChoiceTitle("Random")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    public class ReducedRandomLeadingEar : RandomizingStimulusPropertyGroup, ILeadingEar
    {
        private AudioChannel _audioChannel;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <summary>
        /// Example: with PreSequence chosen, Initialization draws a channel, each PreSequence phase
        /// draws again, TTPresentation leaves it alone, and Channel returns the stored value in
        /// between. Any value outside the four listed cases logs an error and returns the stored
        /// channel.
        /// </summary>
        private AudioChannel AudioChannel => GenerationFrequency switch
        {
            GenerationPhase.Immediate => GetRandomValue(),
            GenerationPhase.Initialization or GenerationPhase.PreSequence or GenerationPhase.TTPresentation => _audioChannel,
            _ => LogInvalidAndReturnCurrentAudioChannel()
        };

        private AudioChannel GetRandomValue()
        {
            // Next(0, 2) yields 0 or 1, which is cast straight to AudioChannel.
            return (AudioChannel) Randomizer.Next(0, 2);
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Initialization:
                    // Initialization always draws, whatever GenerationFrequency is, so the stored
                    // channel is set before the first Channel call of the non-Immediate modes.
                    _audioChannel = GetRandomValue();
                    break;
                case GenerationPhase.PreSequence:
                case GenerationPhase.TTPresentation:
                    // A later phase draws again only when it matches the chosen frequency.
                    if (phase == GenerationFrequency)
                    {
                        _audioChannel = GetRandomValue();
                    }
                    break;
                case GenerationPhase.Immediate:
                    // Left intentionally empty
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase: {phase}");
                    break;
            }
        }

        private AudioChannel LogInvalidAndReturnCurrentAudioChannel()
        {
            Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
            return _audioChannel;
        }

        AudioChannel ILeadingEar.Channel()
        {
            return AudioChannel;
        }
    }
}
