/*
 * Supplies a roving inter-digit gap that the randomizing double base class draws in milliseconds.
 * GetDuration multiplies by 0.001 to give seconds, so a drawn 300 ms becomes 0.3 s. The renderer
 * reads it again for every gap.
 */
using RALNOFEN.Parameters;

namespace Stimuli.DigitSequence
{
    [EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
    [DoubleFieldDisplayAttribute("LowerBound", "Duration Lower Bound", 300.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplayAttribute("UpperBound", "Duration Upper Bound", 700.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplayAttribute("CentralValue", "Duration Central Value", 500.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplayAttribute("RovingRadius", "Duration Roving Radius", 200.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplayAttribute("RovingRadialFactor", "Duration Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingInterDigitInterval : RandomizingDoubleProperty, IInterDigitInterval
    {
        double IInterDigitInterval.GetDuration()
        {
            return 0.001 * DoubleValue;
        }
    }
}
