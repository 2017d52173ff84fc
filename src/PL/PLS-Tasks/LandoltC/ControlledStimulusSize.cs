/*
 * Supplies the Landolt C stimulus size, in degrees, from a controlled double property. The display
 * attributes listed on the class set its base, convergence, bound, step-size and major-factor
 * fields.
 */
namespace Stimuli.PL.LandoltC
{
    using RALNOFEN.Parameters;

    /// <summary>
    /// Controlled stimulus size choice for LandoltC task.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Size", 0.5d, 0, 1000, "degrees")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Size", 0, 0, 1000, "degrees")]
    [DoubleFieldDisplay("Min", "Minimum Size", 0, 0, 1000, "degrees")]
    [DoubleFieldDisplay("Max", "Maximum Size", 2, 0, 1000, "degrees")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100000)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.025d, 0, 1000, "degrees")]
    public class ControlledStimulusSize : ControlledSimpleDoubleProperty, IStimulusSize
    {
        /// <inheritdoc />
        double IStimulusSize.GetStimulusSize()
        {
            // Returns whatever the controlled base property currently yields; nothing here scales
            // or clamps the value.
            return GetValue();
        }
    }
}
