/*
 * Builds the dropdown lists for the generation frequency field. Each public method passes its
 * phases to Choices, which pairs each phase's integer value with a display name.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// The "Generation Frequency" choice lists that <see cref="EnumDropdownDisplayAttribute"/>s name:
    /// the digits of each method's name are the <see cref="GenerationPhase"/> values it offers.
    /// </summary>
    public static class GenerationParameters
    {
        public static List<ValueNamePair> GenFreq0123()
        {
            return Choices(GenerationPhase.Initialization, GenerationPhase.Immediate, GenerationPhase.Trial, GenerationPhase.Block);
        }

        public static List<ValueNamePair> GenFreq023()
        {
            return Choices(GenerationPhase.Initialization, GenerationPhase.Trial, GenerationPhase.Block);
        }

        public static List<ValueNamePair> GenFreq123()
        {
            return Choices(GenerationPhase.Immediate, GenerationPhase.Trial, GenerationPhase.Block);
        }

        public static List<ValueNamePair> GenFreq23()
        {
            return Choices(GenerationPhase.Trial, GenerationPhase.Block);
        }

        private static List<ValueNamePair> Choices(params GenerationPhase[] phases)
        {
            // Keeps the order given, so GenFreq23 lists Every Trial and then Every Block. The
            // stored value is the enum's integer, e.g. 2 for Trial.
            return phases.Select(x => new ValueNamePair((int)x, GetDisplayName(x))).ToList();
        }

        private static string GetDisplayName(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Initialization:
                    return "Once Per Task";
                case GenerationPhase.Immediate:
                    return "Every Presentation";
                case GenerationPhase.Trial:
                    return "Every Trial";
                case GenerationPhase.Block:
                    return "Every Block";
                // Phases beyond the four frequencies fall back to the enum member name; none of
                // the public methods here passes one.
                default:
                    return phase.ToString();
            }
        }
    }
}
