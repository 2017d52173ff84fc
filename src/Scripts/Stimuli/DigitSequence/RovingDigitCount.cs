/*
 * Supplies a digit count drawn by the randomizing int base class within its bounds, which are
 * shown as 1–20 digits. GetDigitCount returns the current IntValue, and the renderer reads it once
 * per build.
 */
using RALNOFEN.Parameters;

namespace Stimuli.DigitSequence
{
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [IntFieldDisplay("LowerBound", "Digit Count Lower Bound", 2, 1, 20, "digits")]
    [IntFieldDisplay("UpperBound", "Digit Count Upper Bound", 4, 1, 20, "digits")]
    [IntFieldDisplay("CentralValue", "Digit Count Central Value", 1, 1, 20, "digits")]
    [IntFieldDisplay("RovingRadius", "Digit Count Roving Radius", 3, 0, 20, "digits")]
    public class RovingDigitCount : RandomizingIntProperty, IDigitCount
    {
        int IDigitCount.GetDigitCount()
        {
            return IntValue;
        }
    }
}
