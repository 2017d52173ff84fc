/*
 * Three choices for the frequency modulation range in Hz, each returned unscaled: a fixed Value, a
 * roving DoubleValue and a controlled GetValue(). All three ignore the target flag, so target and
 * standard get the same range. The defaults span 25 to 100 Hz around 50 Hz for roving, and start
 * at 50 Hz with 5 Hz base steps for controlled.
 */
using RALNOFEN.Parameters;

namespace Stimuli.FM
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Modulation Range", 50.0, 0.0, 100000.0, "Hz")]
    public class FixedFrequencyModulationRange : SimpleValueStore<double>, IFrequencyModulationRange
    {
        /// <summary>
        /// The value is returned as it was entered, in Hz, with no unit conversion, unlike the
        /// duration choices, which turn milliseconds into seconds.
        /// </summary>
        double IFrequencyModulationRange.GetFrequencyModulationRange(bool target)
        {
            return Value;
        }
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Modulation Range Lower Bound", 25.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Modulation Range Upper Bound", 100.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Modulation Range Central Value", 50.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Modulation Range Roving Radius", 25.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Modulation Range Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingFrequencyModulationRange : RandomizingDoubleProperty, IFrequencyModulationRange
    {
        /// <summary>
        /// DoubleValue is whatever RandomizingDoubleProperty currently holds; this only passes it
        /// on, in Hz.
        /// </summary>
        double IFrequencyModulationRange.GetFrequencyModulationRange(bool target)
        {
            return DoubleValue;
        }
    }

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Plural)]
    [DoubleFieldDisplay("BaseValue", "Base Modulation Range", 50.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Modulation Range", 0.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Modulation Range", 0.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Modulation Range", 1000.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 5.0, 0.0, 100000.0, "Hz")]
    public class ControlledFrequencyModulationRange : ControlledSimpleDoubleProperty, IFrequencyModulationRange
    {
        /// <summary>
        /// GetValue comes from ControlledSimpleDoubleProperty; the fields labelled minimum and
        /// maximum default to 0 and 1000 Hz.
        /// </summary>
        double IFrequencyModulationRange.GetFrequencyModulationRange(bool target)
        {
            return GetValue();
        }
    }
}
