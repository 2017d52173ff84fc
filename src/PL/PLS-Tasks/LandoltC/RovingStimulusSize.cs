/*
 * Supplies a roving Landolt C stimulus size in degrees. Its settings are bounds, a central value,
 * a roving radius and radial factor, and how often a new value is generated.
 */
namespace Stimuli.PL.LandoltC
{
    using RALNOFEN.Parameters;

    /// <summary>
    /// Roving stimulus size choice for LandoltC task.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Size Lower Bound", 0.25d, 0, 1000, "degrees")]
    [DoubleFieldDisplay("UpperBound", "Size Upper Bound", 0.75d, 0, 1000, "degrees")]
    [DoubleFieldDisplay("CentralValue", "Size Central Value", 0.5d, 0, 1000, "degrees")]
    [DoubleFieldDisplay("RovingRadius", "Size Roving Radius", 0.25d, 0, 6, "degrees")]
    [DoubleFieldDisplay("RovingRadialFactor", "Size Roving Radial Factor", 2, 1, 100000)]
    public class RovingStimulusSize : RandomizingDoubleProperty, IStimulusSize
    {
        /// <inheritdoc />
        double IStimulusSize.GetStimulusSize()
        {
            // Returns the randomizing base property's current DoubleValue unchanged.
            return DoubleValue;
        }
    }
}
