/*
 * Gives the stimulus noise contrast three interchangeable settings behind IStimulusNoiseContrast:
 * a fixed value, a roving value from RandomizingDoubleProperty, and a controlled value from
 * ControlledSimpleDoubleProperty. Each class only maps the interface call onto the value its base
 * class keeps, so callers read the contrast the same way whichever setting the user picks. The
 * attributes give each setting its title and labelled fields.
 */
using RALNOFEN.Parameters;

namespace Stimuli.PL
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Noise Contrast", 0.0, 0.0, 1.0, "")]
    public class FixedStimulusNoiseContrast : SimpleValueStore<double>, IStimulusNoiseContrast
    {
        /// <summary>
        /// Returns the stored value unchanged at each call.
        /// </summary>
        double IStimulusNoiseContrast.GetNoiseContrast()
        {
            return Value;
        }
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Noise Contrast Lower Bound", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("UpperBound", "Noise Contrast Upper Bound", 0.5, 0.0, 1.0, "")]
    [DoubleFieldDisplay("CentralValue", "Noise Contrast Central Value", 0.25, 0.0, 1.0, "")]
    [DoubleFieldDisplay("RovingRadius", "Noise Contrast Roving Radius", 0.25, 0.0, 1.0, "")]
    [DoubleFieldDisplay("RovingRadialFactor", "Noise Contrast Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingStimulusNoiseContrast : RandomizingDoubleProperty, IStimulusNoiseContrast
    {
        /// <summary>
        /// Returns DoubleValue as the base class currently holds it; this class does no drawing of
        /// its own.
        /// </summary>
        double IStimulusNoiseContrast.GetNoiseContrast()
        {
            return DoubleValue;
        }
    }

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Plural)]
    [DoubleFieldDisplay("BaseValue", "Base Noise Contrast", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Noise Contrast", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("Min", "Minimum Noise Contrast", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("Max", "Maximum Noise Contrast", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0.0, 1.0, "")]
    public class ControlledStimulusNoiseContrast : ControlledSimpleDoubleProperty, IStimulusNoiseContrast
    {
        /// <summary>
        /// Reads the inherited GetValue at each call, as the controlled dither and the controlled
        /// critical frequency do.
        /// </summary>
        double IStimulusNoiseContrast.GetNoiseContrast()
        {
            return GetValue();
        }
    }
}
