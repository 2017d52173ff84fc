/*
 * Offers three ways to spread frequency modulation across the ears. Each returns a two-element
 * FMBehavior array, indexed by channel number, that the FM renderer reads per ear.
 * BothEarsModulation modulates both ears, either the same or mirrored. OneEarFixedModulation
 * modulates a chosen ear and gives the other ear the reference or silence.
 * OneEarRandomizedModulation draws the modulated ear at random, and GenerationFrequency sets when
 * the draw is repeated.
 */
using System.Collections.Generic;
using System.Threading;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.FM
{
    [PropertyChoiceTitle("Binaural", "")]
    [EnumDropdownDisplay(nameof(FMBothBehavior), "Binaural Presentation", 1, nameof(GetModulationBothChoices))]
    public class BothEarsModulation : StimulusPropertyGroup, IModulationPresentation
    {
        [DisplayInputField(nameof(FMBothBehavior))]
        public FMBothEarsModulation FMBothBehavior { get; set; } = default;
        public static List<ValueNamePair> GetModulationBothChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)FMBothEarsModulation.Inverted, FMBothEarsModulation.Inverted.ToDisplayName()),
                new ValueNamePair((int)FMBothEarsModulation.Diotic, FMBothEarsModulation.Diotic.ToDisplayName())
            };
        }

        FMBehavior[] IModulationPresentation.GetBehavior()
        {
            // Inverted puts ordinary modulation at index 0 and mirrored modulation at index 1. Any
            // other value logs an error and returns null.
            switch (FMBothBehavior)
            {
                case FMBothEarsModulation.Diotic:
                    return new FMBehavior[] { FMBehavior.Modulated, FMBehavior.Modulated };
                case FMBothEarsModulation.Inverted:
                    return new FMBehavior[] { FMBehavior.Modulated, FMBehavior.InverseModulated };
                default:
                    UnityEngine.Debug.LogError($"Unexpected FMBothEarsModulation: {FMBothBehavior}");
                    break;
            }
            return null;
        }
    }

    [PropertyChoiceTitle("Fixed Lateralization", "")]
    [EnumDropdownDisplay("ModulationLateralization", "Modulation Lateralization", 0, nameof(GetModulationLatChoices))]
    [EnumDropdownDisplay("Contralateral", "Contralateral Presentation", 0, nameof(GetModulationContraLatChoices))]
    public class OneEarFixedModulation : StimulusPropertyGroup, IModulationPresentation
    {
        [DisplayInputField("ModulationLateralization")]
        public RALNOFEN.Audio.AudioChannel TargetChannel { get; set; } = default;
        public static List<ValueNamePair> GetModulationLatChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)RALNOFEN.Audio.AudioChannel.Left,  RALNOFEN.Audio.AudioChannel.Left.ToPresentationName()),
                new ValueNamePair((int)RALNOFEN.Audio.AudioChannel.Right, RALNOFEN.Audio.AudioChannel.Right.ToPresentationName())
            };
        }

        [DisplayInputField("Contralateral")]
        public FMOtherEar OtherEar { get; set; } = default;
        public static List<ValueNamePair> GetModulationContraLatChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)FMOtherEar.Reference, FMOtherEar.Reference.ToDisplayName()),
                new ValueNamePair((int)FMOtherEar.Silence, FMOtherEar.Silence.ToDisplayName())
            };
        }

        FMBehavior[] IModulationPresentation.GetBehavior()
        {
            FMBehavior[] behavior = new FMBehavior[2];

            // The channel's integer value is used as an array index, and 1 - target gives the
            // other ear, so only channel values 0 and 1 fit. For example, target 1 gives other 0.
            int target = (int)TargetChannel;
            int other = 1 - target;

            behavior[target] = FMBehavior.Modulated;
            behavior[other] = OtherEar == FMOtherEar.Silence ? FMBehavior.Silence : FMBehavior.Reference;

            return behavior;
        }
    }

    [PropertyChoiceTitle("Randomized Lateralization", "")]
    [EnumDropdownDisplay("Contralateral", "Contralateral Presentation", 0, nameof(GetModulationContraLatChoices))]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", 2, "GenFreq123")]
    public class OneEarRandomizedModulation : RandomizingStimulusPropertyGroup, IModulationPresentation
    {
        [DisplayInputField(nameof(GenerationFrequency))]
        public GenerationPhase GenerationFrequency { get; set; } = default;

        /// <summary>
        /// _audioChannel holds the drawn channel for Session and Experiment frequencies. The
        /// thread-local copy holds one per thread for MultithreadedPresentation, and each thread
        /// starts at Both until a value is set on it.
        /// </summary>
        private AudioChannel _audioChannel;
        private ThreadLocal<AudioChannel> _threadLocalAudioChannel = new ThreadLocal<AudioChannel>(() => { return AudioChannel.Both; });

        [DisplayInputField("Contralateral")]
        public FMOtherEar OtherEar { get; set; } = default;

        /// <summary>
        /// The channel is stored and read according to GenerationFrequency. In Trial mode the
        /// getter draws a new value on every read, and the setter discards what it is given.
        /// </summary>
        private AudioChannel AudioChannel
        {
            get
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.Trial:
                        return GetRandomValue();
                    case GenerationPhase.MultithreadedPresentation:
                        return _threadLocalAudioChannel.Value;
                    case GenerationPhase.Session:
                    case GenerationPhase.Experiment:
                        return _audioChannel;
                    default:
                        UnityEngine.Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        return _audioChannel;
                }
            }
            set
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.MultithreadedPresentation:
                        _threadLocalAudioChannel.Value = value;
                        break;
                    case GenerationPhase.Session:
                    case GenerationPhase.Experiment:
                        _audioChannel = value;
                        break;
                    case GenerationPhase.Trial:
                        break;
                    default:
                        UnityEngine.Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        _audioChannel = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Casts the integer from Randomizer.Next(0, 2) straight to a channel value.
        /// </summary>
        private AudioChannel GetRandomValue() => (AudioChannel)(Randomizer.Next(0, 2));

        public override void InitiatePhase(GenerationPhase phase)
        {
            // The Experiment phase always redraws. The setter then decides where the value goes,
            // and under Trial frequency it is dropped.
            switch (phase)
            {
                case GenerationPhase.Experiment:
                    AudioChannel = GetRandomValue();
                    break;
                case GenerationPhase.MultithreadedPresentation:
                case GenerationPhase.Session:
                    // Session and MultithreadedPresentation phases redraw only when they match the
                    // chosen GenerationFrequency, so the channel stays fixed for that span.
                    if (phase != GenerationFrequency)
                        break;
                    AudioChannel = GetRandomValue();
                    break;
                // Nothing is drawn here because the getter already draws on every read in Trial
                // mode.
                case GenerationPhase.Trial:
                    break;
                default:
                    UnityEngine.Debug.LogError($"Unexpected GenerationPhase: {phase}");
                    break;
            }
        }


        public static List<ValueNamePair> GetModulationContraLatChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)FMOtherEar.Reference, FMOtherEar.Reference.ToDisplayName()),
                new ValueNamePair((int)FMOtherEar.Silence, FMOtherEar.Silence.ToDisplayName())
            };
        }

        FMBehavior[] IModulationPresentation.GetBehavior()
        {
            FMBehavior[] behavior = new FMBehavior[2];

            // AudioChannel is read only once, because in Trial mode each read draws anew, and a
            // second read could pick the same index for both ears.
            int target = (int)AudioChannel;
            int other = 1 - target;

            behavior[target] = FMBehavior.Modulated;
            behavior[other] = OtherEar == FMOtherEar.Silence ? FMBehavior.Silence : FMBehavior.Reference;

            return behavior;
        }
    }
}
