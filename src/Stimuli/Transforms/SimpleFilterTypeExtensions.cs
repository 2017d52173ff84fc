/*
 * Maps each of the four filter types to its display name, which matches the enum member's name.
 */
using System;

namespace Stimuli.Transforms
{
    public static class SimpleFilterTypeExtensions
    {
        public static string ToDisplayName(this SimpleFilterType filterType)
        {
            switch (filterType)
            {
                case SimpleFilterType.Bandpass: return "Bandpass";
                case SimpleFilterType.Highpass: return "Highpass";
                case SimpleFilterType.Lowpass: return "Lowpass";
                case SimpleFilterType.Notch: return "Notch";
                // Any other value, such as an integer cast to the enum, throws instead of
                // producing a blank name.
                default: throw new ArgumentException($"Unexpected SimpleFilterType: {filterType}", nameof(filterType));
            }
        }
    }
}
