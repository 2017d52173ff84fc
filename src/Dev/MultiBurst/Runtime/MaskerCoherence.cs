/*
 * Provides fixed and roving settings for the masker's temporal coherence, counted in chords and
 * returned through IMaskerCoherence. The fixed one returns its stored value and the roving one
 * returns the randomizing int base's current value.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Fixed")]
    [IntFieldDisplay("Value", "Temporal Coherence", 1, 1, 10000, "chords")]
    public class FixedMaskerCoherence : SimpleValueStore<int>, IMaskerCoherence
    {
        int IMaskerCoherence.GetMaskerTemporalCoherence()
        {
            return Value;
        }
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq0123")]
    [IntFieldDisplay("LowerBound", "Temporal Coherence Lower Bound", 1, 1, 10000, "chords")]
    [IntFieldDisplay("UpperBound", "Temporal Coherence Upper Bound", 3, 1, 10000, "chords")]
    [IntFieldDisplay("CentralValue", "Temporal Coherence Central Value", 2, 1, 10000, "chords")]
    [IntFieldDisplay("RovingRadius", "Temporal Coherence Roving Radius", 1, 0, 10000, "chords")]
    public class RovingMaskerCoherence : RandomizingIntProperty, IMaskerCoherence
    {
        /// <summary>
        /// Returns the base's current value, in chords.
        /// </summary>
        int IMaskerCoherence.GetMaskerTemporalCoherence()
        {
            return IntValue;
        }
    }
}
