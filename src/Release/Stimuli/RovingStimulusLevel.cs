/*
 * A presentation level that is randomized through RandomizingDoubleProperty and reported as a
 * single, non-dichotic level.
 */
using RALNOFEN.Parameters;
using System;

namespace Stimuli
{
    /// <summary>
    /// The defaults describe a central value of 50 dB with a radius of 3 dB, which matches the
    /// bounds of 47 and 53 dB. Every level field accepts values from -100 to 200 dB.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Presentation Level Lower Bound", 47, -100.0, 200.0, "dB")]
    [DoubleFieldDisplay("UpperBound", "Presentation Level Upper Bound", 53, -100.0, 200.0, "dB")]
    [DoubleFieldDisplay("CentralValue", "Presentation Level Central Value", 50, -100.0, 200.0, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Presentation Level Roving Radius", 3, 0.0, 200.0, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Presentation Level Roving Radial Factor", 2, 1.0, 100000.0)]
    public class RovingStimulusLevel : RandomizingDoubleProperty, IStimulusLevel
    {
        double IStimulusLevel.GetStimulusLevel() => DoubleValue;
        /// <summary>
        /// Because the level is never dichotic, the pair form returns NaN for both ears.
        /// </summary>
        bool IStimulusLevel.IsDichotic() => false;
        (double, double) IStimulusLevel.GetStimulusLevels() => (Double.NaN, Double.NaN);
    }
}
