/*
 * Defines the interchangeable sources of a grid stimulus's spatial frequency, contrast and dither
 * value, each implementing a one-method interface. Fixed variants return a stored Value, roving
 * variants return DoubleValue from RandomizingDoubleProperty, and controlled variants return
 * GetValue from ControlledSimpleDoubleProperty. None of them rescales or clamps the number, so the
 * display attribute ranges are the only limits shown here. Dither has fixed and roving forms but
 * no controlled one.
 */
using RALNOFEN.Parameters;
using System;

namespace Stimuli.PL
{

/// <summary>
/// Returned in the cycles-per-degree unit named by the attribute; no conversion happens here.
/// </summary>
[DoubleFieldDisplay("Value", "Spatial Frequency", 1.0, 0.0, 1000.0, "cycles per degree")]
public class FixedSpatialFrequency : SimpleValueStore<System.Double>, ISpatialFrequency
{
    double ISpatialFrequency.GetSpatialFrequency()
    {
        return this.Value;
    }
}

/// <summary>
/// Defaults span 1 to 120 cpd around a central 4, and the attribute limits the roving radius to
/// 0..6.
/// </summary>
[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
[DoubleFieldDisplay("LowerBound", "Spatial Frequency Lower Bound", 1.0, 0.0, 1000.0, "cpd")]
[DoubleFieldDisplay("UpperBound", "Spatial Frequency Upper Bound", 120.0, 0.0, 1000.0, "cpd")]
[DoubleFieldDisplay("CentralValue", "Spatial Frequency Central Value", 4.0, 0.0, 1000.0, "cpd")]
[DoubleFieldDisplay("RovingRadius", "Spatial Frequency Roving Radius", 2.0, 0.0, 6.0, "cpd")]
[DoubleFieldDisplay("RovingRadialFactor", "Spatial Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
public class RovingSpatialFrequency : RandomizingDoubleProperty, ISpatialFrequency
{
    double ISpatialFrequency.GetSpatialFrequency()
    {
        return this.DoubleValue;
    }
}

/// <summary>
/// Default Min is 0 and Max is 120 cpd, matching the roving upper bound, with a base step of 1 cpd.
/// </summary>
[DoubleFieldDisplay("BaseValue", "Base Spatial Frequency", 4.0, 0.0, 1000.0, "cpd")]
[DoubleFieldDisplay("ConvergenceValue", "Convergence Spatial Frequency", 0.0, 0.0, 1000.0, "cpd")]
[DoubleFieldDisplay("Min", "Minimum Spatial Frequency", 0.0, 0.0, 1000.0, "cpd")]
[DoubleFieldDisplay("Max", "Maximum Spatial Frequency", 120.0, 0.0, 1000.0, "cpd")]
[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 1.0, 0.0, 1000.0, "cpd")]
public class ControlledSpatialFrequency : ControlledSimpleDoubleProperty, ISpatialFrequency
{
    double ISpatialFrequency.GetSpatialFrequency()
    {
        return this.GetValue();
    }
}

/// <summary>
/// Contrast is held as a fraction in 0..1; the default is full contrast, 1.
/// </summary>
[DoubleFieldDisplay("Value", "Contrast", 1.0, 0.0, 1.0, "")]
public class FixedStimulusContrast : SimpleValueStore<System.Double>, IStimulusContrast
{
    double IStimulusContrast.GetContrast()
    {
        return this.Value;
    }
}

[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
[DoubleFieldDisplay("LowerBound", "Contrast Lower Bound", 0.25, 0.0, 1.0, "")]
[DoubleFieldDisplay("UpperBound", "Contrast Upper Bound", 0.75, 0.0, 1.0, "")]
[DoubleFieldDisplay("CentralValue", "Contrast Central Value", 0.5, 0.0, 1.0, "")]
[DoubleFieldDisplay("RovingRadius", "Contrast Roving Radius", 0.25, 0.0, 1.0, "")]
[DoubleFieldDisplay("RovingRadialFactor", "Contrast Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
public class RovingStimulusContrast : RandomizingDoubleProperty, IStimulusContrast
{
    double IStimulusContrast.GetContrast()
    {
        return this.DoubleValue;
    }
}

/// <summary>
/// Controlled contrast starts at a BaseValue of 1 with a ConvergenceValue of 0 and a default step
/// of 0.1.
/// </summary>
[DoubleFieldDisplay("BaseValue", "Base Contrast", 1.0, 0.0, 1.0, "")]
[DoubleFieldDisplay("ConvergenceValue", "Convergence Contrast", 0.0, 0.0, 1.0, "")]
[DoubleFieldDisplay("Min", "Minimum Contrast", 0.0, 0.0, 1.0, "")]
[DoubleFieldDisplay("Max", "Maximum Contrast", 1.0, 0.0, 1.0, "")]
[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0.0, 1.0, "")]
public class ControlledStimulusContrast : ControlledSimpleDoubleProperty, IStimulusContrast
{
    double IStimulusContrast.GetContrast()
    {
        return this.GetValue();
    }
}

/// <summary>
/// The attribute labels this value a Gabor pixel probability in 0..1; the class passes it on
/// without checking it.
/// </summary>
[DoubleFieldDisplay("Value", "Gabor Pixel Probability", 1.0, 0.0, 1.0, "")]
public class FixedStimulusDither : SimpleValueStore<System.Double>, IStimulusDither
{
    double IStimulusDither.GetDither()
    {
        return this.Value;
    }
}

/// <summary>
/// Roving dither defaults to 0.25..0.75 around a central 0.5.
/// </summary>
[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
[DoubleFieldDisplay("LowerBound", "Pixel Probability Lower Bound", 0.25, 0.0, 1.0, "")]
[DoubleFieldDisplay("UpperBound", "Pixel Probability Upper Bound", 0.75, 0.0, 1.0, "")]
[DoubleFieldDisplay("CentralValue", "Pixel Probability Central Value", 0.5, 0.0, 1.0, "")]
[DoubleFieldDisplay("RovingRadius", "Pixel Probability Roving Radius", 0.25, 0.0, 1.0, "")]
[DoubleFieldDisplay("RovingRadialFactor", "Pixel Probability Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
public class RovingStimulusDither : RandomizingDoubleProperty, IStimulusDither
{
    double IStimulusDither.GetDither()
    {
        return this.DoubleValue;
    }
}
}
