/*
 * Supplies a single roving pure tone whose frequency is the base class's DoubleValue; the one-tone
 * and tone-collection entry points both give one tone at that frequency, with no amplitude or
 * phase set here.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Pure Tone (Roving)")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 900.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 1111.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Frequency Central Value", 1000.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Frequency Roving Radius", 100.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingSingleToneCarrierDistribution : RandomizingDoubleProperty, ICarrierDistribution
    {
        CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.Tone;

        ComplexCarrierTone ICarrierDistribution.GetCarrierTone(bool target)
        {
            return new ComplexCarrierTone(DoubleValue);
        }

        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target)
        {
            // Yields exactly one tone, so code that iterates tone collections treats this carrier
            // as a one-element complex.
            yield return new ComplexCarrierTone(DoubleValue);
        }
    }
}
