/*
 * Two choices for the modulation rate in Hz, a fixed value or a controlled one, each returned
 * unscaled and with the target flag ignored. Unlike the range and duration choices, there is no
 * roving option here.
 */
using RALNOFEN.Parameters;

namespace Stimuli.FM
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Modulation Rate", 2.0, 0.0, 100000.0, "Hz")]
    public class FixedFrequencyModulationRate : SimpleValueStore<double>, IFrequencyModulationRate
    {
        double IFrequencyModulationRate.GetFrequencyModulationRate(bool target)
        {
            return Value;
        }
    }

    /// <summary>
    /// The defaults start the controlled rate at 2 Hz with 0.1 Hz base steps, and the fields
    /// labelled minimum and maximum default to 0 and 20 Hz.
    /// </summary>
    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Plural)]
    [DoubleFieldDisplay("BaseValue", "Base Modulation Rate", 2.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Modulation Rate", 0.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Modulation Rate", 0.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Modulation Rate", 20.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0.0, 100000.0, "Hz")]
    public class ControlledFrequencyModulationRate : ControlledSimpleDoubleProperty, IFrequencyModulationRate
    {
        double IFrequencyModulationRate.GetFrequencyModulationRate(bool target)
        {
            return GetValue();
        }
    }
}
