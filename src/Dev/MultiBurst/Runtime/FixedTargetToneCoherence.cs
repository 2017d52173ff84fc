/*
 * Supplies the target temporal coherence, the number of consecutive chords each target tone is
 * held, either as one fixed value or as RovingTargetToneCoherence's IntValue. The target
 * generators clamp it to the chord count, and MarkTone holds the tone in the onset chord and the
 * coherence − 1 chords after it.
 */
using UnityEngine;

using RALNOFEN.Parameters;
using RALNOFEN.Mathematics;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Sets the Target temporal coherence period behavior to a single, fixed positive number of chords.
    /// </summary>
    [IntFieldDisplay ("Value", "Temporal Coherence", 10, 1, 10000, "chords")]
    public class FixedTargetToneCoherence : SimpleValueStore<int>, ITargetToneCoherence
    {
        int ITargetToneCoherence.GetTargetTemporalCoherence ()
        {
            return this.Value;
        }
    }

    [EnumDropdownDisplay ("GenerationFrequency", "Generation Frequency", 1, "GenFreq0123")]
    [IntFieldDisplay ("LowerBound", "Temporal Coherence Lower Bound", 8, 1, 10000, "chords")]
    [IntFieldDisplay ("UpperBound", "Temporal Coherence Upper Bound", 12, 1, 10000, "chords")]
    [IntFieldDisplay ("CentralValue", "Temporal Coherence Central Value", 10, 1, 10000, "chords")]
    [IntFieldDisplay ("RovingRadius", "Temporal Coherence Roving Radius", 2, 0, 10000, "chords")]
    public class RovingTargetToneCoherence : RandomizingIntProperty, ITargetToneCoherence
    {
        int ITargetToneCoherence.GetTargetTemporalCoherence ()
        {
            // The generators call this once per target tone, reading IntValue each time.
            return this.IntValue;
        }
    }
}
