/*
 * Picks light or dark at random and keeps the choice in a field between phase notifications, so
 * GetColor returns the same color until the next draw.
 */
namespace Stimuli.PL.LandoltC
{
    using RALNOFEN.Parameters;

    using UnityEngine;

    /// <summary>
    /// Randomized stimulus color choices for LandoltC task.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    public class RandomizedStimulusColor : RandomizingStimulusPropertyGroup, IStimulusColor
    {
        /// <summary>
        /// Light Toggle.
        /// </summary>
        private bool isLight;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <inheritdoc />
        public override void InitiatePhase(GenerationPhase phase)
        {
            // A Trial phase always triggers a new draw, whatever GenerationFrequency is, while a
            // Block phase draws only when GenerationFrequency is Block; None and Session keep the
            // current color.
            switch (phase)
            {
                case GenerationPhase.Trial:
                    this.isLight = Randomizer.NextDouble() <= 0.5;
                    break;

                case GenerationPhase.Block:
                    if (phase != GenerationFrequency)
                    {
                        break;
                    }

                    this.isLight = Randomizer.NextDouble() <= 0.5;
                    break;

                case GenerationPhase.None:
                    break;

                case GenerationPhase.Session:
                    break;

                // Any other phase value is logged through Unity's Debug.LogError and leaves the
                // color unchanged.
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        double IStimulusColor.GetColor()
        {
            // Uses the same 1.0 for light and -1.0 for dark as FixedStimulusColor; before any draw
            // isLight is false, which gives -1.0.
            return this.isLight ? 1.0 : -1.0;
        }
    }
}
