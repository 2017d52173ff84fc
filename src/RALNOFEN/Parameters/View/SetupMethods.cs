/*
 * Supplies fixed choice lists for enum dropdowns whose group classes don't declare one. Each
 * method builds a new list on every call, pairing an enum member cast to int with the name the
 * dropdown shows. StimulusView finds a method by the name an EnumDropdownDisplayAttribute gives,
 * calls it with no arguments, and stores the int of the chosen pair back in the field.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;

namespace RALNOFEN.Parameters.View
{
    /// <summary>
    /// Choice lists named by <see cref="EnumDropdownDisplayAttribute"/>s whose group classes don't declare them;
    /// the views search this class after the group's own (see <c>StimulusView.FallbackSetupMethodsClass</c>).
    /// </summary>
    public static class SetupMethods
    {
        /// <summary>
        /// The view matches entries by their int value, not by position, so reordering an entry
        /// changes only where it appears in the dropdown.
        /// </summary>
        public static List<ValueNamePair> GetRMSBehaviorChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)TransformRMSBehavior.None, "None"),
                new ValueNamePair((int)TransformRMSBehavior.BlockToRMS, "Block To RMS")
            };
        }

        public static List<ValueNamePair> AmplitudeDistributionChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)AmplitudeDistribution.Unitary, "Unitary"),
                new ValueNamePair((int)AmplitudeDistribution.FlatRandom, "Flat Random"),
                new ValueNamePair((int)AmplitudeDistribution.Rayleigh, "Rayleigh")
            };
        }

        /// <summary>
        /// The bracketed slopes per octave are labels only; the stored value is the enum member's
        /// int.
        /// </summary>
        public static List<ValueNamePair> AmplitudeFactorChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)AmplitudeFactor.Brown, "Brown (-6 dB/octave)"),
                new ValueNamePair((int)AmplitudeFactor.Pink, "Pink (-3 dB/octave)"),
                new ValueNamePair((int)AmplitudeFactor.White, "White (flat)"),
                new ValueNamePair((int)AmplitudeFactor.Blue, "Blue (+3 dB/octave)"),
                new ValueNamePair((int)AmplitudeFactor.Violet, "Violet (+6 dB/octave)")
            };
        }

        /// <summary>
        /// A field holding a value not listed here opens on the first entry, Exponential, without
        /// being changed.
        /// </summary>
        public static List<ValueNamePair> FrequencyDistributionChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)FrequencyDistribution.Exponential, "Exponential"),
                new ValueNamePair((int)FrequencyDistribution.Linear, "Linear")
            };
        }
    }
}
