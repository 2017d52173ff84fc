/*
 * Turns a decoherence pattern into its display label.
 */
using System;

namespace Stimuli.MultiBurst
{
    public static class MultiBurstEnumExtensions
    {
        public static string ToDisplayName(this DecoherencePattern pattern)
        {
            switch (pattern)
            {
                case DecoherencePattern.Rectangular: return "Rectangular";
                case DecoherencePattern.Diminishing: return "Diminishing";
                // Values outside the two named patterns throw ArgumentException rather than
                // yielding a label.
                default: throw new ArgumentException($"Unexpected DecoherencePattern: {pattern}", nameof(pattern));
            }
        }
    }
}
