/*
 * Lets the stimulus dither, a pixel probability, be set by the controlled-value mechanism of
 * ControlledSimpleDoubleProperty, with its display fields labelled as pixel probabilities.
 */
using RALNOFEN.Parameters;

namespace Stimuli.PL
{
    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Plural)]
    [DoubleFieldDisplay("BaseValue", "Base Pixel Probability", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Pixel Probability", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("Min", "Minimum Pixel Probability", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("Max", "Maximum Pixel Probability", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.05, 0.0, 1.0, "")]
    public class ControlledStimulusDither : ControlledSimpleDoubleProperty, IStimulusDither
    {
        /// <summary>
        /// Callers see only IStimulusDither. The dither is whatever the inherited GetValue returns
        /// at the moment of the call.
        /// </summary>
        double IStimulusDither.GetDither()
        {
            return GetValue();
        }
    }
}
