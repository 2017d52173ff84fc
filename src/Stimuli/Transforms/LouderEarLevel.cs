/*
 * Three ways to give the louder ear's level through ILouderEarLevel. One is a stored fixed value,
 * one is a roving value drawn by RandomizingDoubleProperty, and one is a controlled value from
 * ControlledSimpleDoubleProperty. Each class returns its base class's current value, converting
 * nothing.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [DoubleFieldDisplay("Value", "Tone Level", 50.0, -100.0, 200.0, "dB")]
    public class FixedLouderEarLevel : SimpleValueStore<double>, ILouderEarLevel
    {
        double ILouderEarLevel.GetLevel() => Value;
    }

    /// <summary>
    /// As in the presentation level, the defaults center 50 dB with a 3 dB radius, which matches
    /// the 47 to 53 dB bounds.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
    [DoubleFieldDisplay("LowerBound", "Tone Level Lower Bound", 47, -100.0, 200.0, "dB")]
    [DoubleFieldDisplay("UpperBound", "Tone Level Upper Bound", 53, -100.0, 200.0, "dB")]
    [DoubleFieldDisplay("CentralValue", "Tone Level Central Value", 50, -100.0, 200.0, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Tone Level Roving Radius", 3, 0.0, 200.0, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Tone Level Roving Radial Factor", 2, 1.0, 100000.0)]
    public class RovingLouderEarLevel : RandomizingDoubleProperty, ILouderEarLevel
    {
        double ILouderEarLevel.GetLevel() => DoubleValue;
    }

    [DoubleFieldDisplay("BaseValue", "Base Tone Level", 50.0, -100.0, 200.0, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Tone Level", 0.0, -100.0, 200.0, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Tone Level", -20.0, -100.0, 200.0, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Tone Level", 90.0, -100.0, 200.0, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 200.0)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 200.0)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 200.0, "dB")]
    public class ControlledLouderEarLevel : ControlledSimpleDoubleProperty, ILouderEarLevel
    {
        /// <summary>
        /// GetValue comes from ControlledSimpleDoubleProperty, whose defaults here start at 50 dB
        /// inside limits of -20 to 90 dB.
        /// </summary>
        double ILouderEarLevel.GetLevel() => GetValue();
    }
}
