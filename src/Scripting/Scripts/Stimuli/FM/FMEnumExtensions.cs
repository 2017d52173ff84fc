/*
 * Turns the two FM enums into the labels shown to users, throwing for values they do not name.
 */
using System;

namespace Stimuli.FM
{
    public static class FMEnumExtensions
    {
        public static string ToDisplayName(this FMOtherEar otherEar)
        {
            switch (otherEar)
            {
                case FMOtherEar.Reference: return "Reference Tone";
                case FMOtherEar.Silence: return "Silence";
                // Any other value, such as an integer cast to the enum, throws ArgumentException
                // naming the parameter instead of returning a label.
                default: throw new ArgumentException($"Unexpected FMOtherEar: {otherEar}", nameof(otherEar));
            }
        }

        public static string ToDisplayName(this FMBothEarsModulation modulation)
        {
            switch (modulation)
            {
                case FMBothEarsModulation.Diotic: return "Diotic (In Phase)";
                case FMBothEarsModulation.Inverted: return "Inverted (Out of Phase)";
                default: throw new ArgumentException($"Unexpected FMBothEarsModulation: {modulation}", nameof(modulation));
            }
        }
    }
}
