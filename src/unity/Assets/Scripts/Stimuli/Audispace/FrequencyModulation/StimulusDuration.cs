/*
 * Three choices for the stimulus duration, each entered in milliseconds and returned in seconds by
 * multiplying by 0.001 (1000 ms gives 1.0 s): a fixed value, a roving value from
 * RandomizingDoubleProperty and a controlled value from ControlledSimpleDoubleProperty. None of
 * them reads the target flag, so target and standard get the same duration.
 */
using RALNOFEN.Parameters;

namespace Stimuli.FM
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Stimulus Duration", 1000.0, 0.0, 100000.0, "ms")]
    public class FixedStimulusDuration : SimpleValueStore<double>, ISimulusDuration
    {
        /// <summary>
        /// Value is in milliseconds, so the default of 1000.0 comes back as 1.0 s.
        /// </summary>
        double ISimulusDuration.GetStimulusDuration(bool target)
        {
            return 0.001 * Value;
        }
    }

    /// <summary>
    /// The attributes set only the editor fields and their defaults, 800 to 1200 ms around 1000 ms
    /// with a 200 ms radius; how DoubleValue is drawn from them is decided in
    /// RandomizingDoubleProperty.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Stimulus Duration Lower Bound", 800.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("UpperBound", "Stimulus Duration Upper Bound", 1200.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("CentralValue", "Stimulus Duration Central Value", 1000.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Stimulus Duration Roving Radius", 200.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Stimulus Duration Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingStimulusDuration : RandomizingDoubleProperty, ISimulusDuration
    {
        double ISimulusDuration.GetStimulusDuration(bool target)
        {
            return 0.001 * DoubleValue;
        }
    }

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Plural)]
    [DoubleFieldDisplay("BaseValue", "Base Stimulus Duration", 1000.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Stimulus Duration", 0.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Stimulus Duration", 0.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Stimulus Duration", 10000.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 50.0, 0.0, 100000.0, "ms")]
    public class ControlledStimulusDuration : ControlledSimpleDoubleProperty, ISimulusDuration
    {
        /// <summary>
        /// The defaults start this at 1000 ms with 50 ms base steps, and the fields labelled
        /// minimum and maximum default to 0 and 10000 ms, which is 0 to 10 s once scaled.
        /// </summary>
        double ISimulusDuration.GetStimulusDuration(bool target)
        {
            return 0.001 * GetValue();
        }
    }
}
