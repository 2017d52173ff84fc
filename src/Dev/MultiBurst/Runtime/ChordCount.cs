/*
 * Provides two chord-count settings that can stand in for each other through IChordCount: a fixed
 * count, and a roving count taken from the randomizing int base. Both ignore the target flag, so
 * target and other intervals are asked for the count in the same way.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Fixed")]
    [IntFieldDisplay("Value", "Chord Count", 10, 1, 10000, "chords")]
    public class FixedChordCount : SimpleValueStore<int>, IChordCount
    {
        /// <summary>
        /// Returns the stored count unchanged, in chords.
        /// </summary>
        int IChordCount.GetChordCount(bool target)
        {
            return Value;
        }
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
    [IntFieldDisplay("LowerBound", "Chord Count Lower Bound", 8, 1, 10000, "chords")]
    [IntFieldDisplay("UpperBound", "Chord Count Upper Bound", 12, 1, 10000, "chords")]
    [IntFieldDisplay("CentralValue", "Chord Count Central Value", 10, 1, 10000, "chords")]
    [IntFieldDisplay("RovingRadius", "Chord Count Roving Radius", 2, 0, 10000, "chords")]
    public class RovingChordCount : RandomizingIntProperty, IChordCount
    {
        /// <summary>
        /// Returns the value the randomizing base currently holds.
        /// </summary>
        int IChordCount.GetChordCount(bool target)
        {
            return IntValue;
        }
    }
}
