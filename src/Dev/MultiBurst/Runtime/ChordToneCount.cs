/*
 * Provides fixed and roving settings for the number of tones in each chord, both returned through
 * IChordToneCount. The fixed one returns its stored value and the roving one returns the
 * randomizing int base's current value; neither looks at the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Fixed")]
    [IntFieldDisplay("Value", "Chord Tone Count", 8, 1, 10000, "tones")]
    public class FixedChordToneCount : SimpleValueStore<int>, IChordToneCount
    {
        int IChordToneCount.GetChordToneCount(bool target)
        {
            return Value;
        }
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
    [IntFieldDisplay("LowerBound", "Chord Tone Count Lower Bound", 6, 1, 10000, "tones")]
    [IntFieldDisplay("UpperBound", "Chord Tone Count Upper Bound", 10, 1, 10000, "tones")]
    [IntFieldDisplay("CentralValue", "Chord Tone Count Central Value", 8, 1, 10000, "tones")]
    [IntFieldDisplay("RovingRadius", "Chord Tone Count Roving Radius", 2, 0, 10000, "tones")]
    public class RovingChordToneCount : RandomizingIntProperty, IChordToneCount
    {
        /// <summary>
        /// Returns the base's current value, in tones.
        /// </summary>
        int IChordToneCount.GetChordToneCount(bool target)
        {
            return IntValue;
        }
    }
}
