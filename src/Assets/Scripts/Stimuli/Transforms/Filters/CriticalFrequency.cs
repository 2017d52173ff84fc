/*
 * Gives a filter's critical frequency, in hertz, three settings behind ICriticalFrequency: fixed,
 * roving or controlled. As with the other stimulus properties, each class only forwards the
 * interface call to the value its base class holds. A filter therefore reads its critical
 * frequency the same way whatever the user picked. The frequency fields are labelled in Hz, and
 * the factor fields carry no unit.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Filters
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Critical Frequency", 1000.0, 1.0, 100000.0, "Hz")]
    public class FixedCriticalFrequency : SimpleValueStore<double>, ICriticalFrequency
    {
        /// <summary>
        /// The stored Value, unchanged.
        /// </summary>
        double ICriticalFrequency.GetCriticalFrequency()
        {
            return Value;
        }
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
    [DoubleFieldDisplay("LowerBound", "Critical Frequency Lower Bound", 900.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Critical Frequency Upper Bound", 1111.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Critical Frequency Central Value", 1000.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Critical Frequency Roving Radius", 100.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Critical Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingCriticalFrequency : RandomizingDoubleProperty, ICriticalFrequency
    {
        /// <summary>
        /// The roving value as RandomizingDoubleProperty holds it; this class draws nothing itself.
        /// </summary>
        double ICriticalFrequency.GetCriticalFrequency()
        {
            return DoubleValue;
        }
    }

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Plural)]
    [DoubleFieldDisplay("BaseValue", "Base Critical Frequency", 1000.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Critical Frequency", 1.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Critical Frequency", 1.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Critical Frequency", 20000.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 50.0, 0.0, 100000.0, "Hz")]
    public class ControlledCriticalFrequency : ControlledSimpleDoubleProperty, ICriticalFrequency
    {
        /// <summary>
        /// The controlled value from the inherited GetValue, read afresh at each call.
        /// </summary>
        double ICriticalFrequency.GetCriticalFrequency()
        {
            return GetValue();
        }
    }
}
