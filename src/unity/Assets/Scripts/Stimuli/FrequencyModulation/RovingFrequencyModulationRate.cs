/*
 * Supplies a modulation rate in Hz drawn by the randomizing double base class, within bounds shown
 * as 0 to 100000. GetFrequencyModulationRate ignores its target flag and returns the current
 * DoubleValue for both reference and target requests.
 */
using RALNOFEN.Parameters;

namespace Stimuli.FM
{
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Modulation Rate Lower Bound", 1.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Modulation Rate Upper Bound", 4.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Modulation Rate Central Value", 2.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Modulation Rate Roving Radius", 1.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Modulation Rate Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingFrequencyModulationRate : RandomizingDoubleProperty, IFrequencyModulationRate
    {
        double IFrequencyModulationRate.GetFrequencyModulationRate(bool target)
        {
            return DoubleValue;
        }
    }
}
