/*
 * Supplies trial timing and response settings: the size of a peripheral region, how long the
 * stimulus is shown, which response a trial expects, and how long the response window stays open.
 * Duration classes store milliseconds and multiply by 0.001, so callers get seconds whether the
 * value is fixed, roving (DoubleValue) or controlled (GetValue). Response schemes turn either a
 * random draw or a controlled integer into a bool.
 */
using RALNOFEN.Parameters;
using PL;
using System;

namespace Stimuli.PL
{

/// <summary>
/// Returns the caller's maximum unchanged.
/// </summary>
[PropertyChoiceTitle("Maximum", "Default")]
public class MaximumPeripheralEccentricity : StimulusPropertyGroup, IPeripheralEccentricity
{
    public double GetRegionSize(double maxSize)
    {
        return maxSize;
    }
}

[PropertyChoiceTitle("Visual Angle")]
[DoubleFieldDisplay("Value", "Size", 5.0, 0.0, 30.0, "degrees")]
public class AnglePeripheralEccentricity : SimpleValueStore<System.Double>, IPeripheralEccentricity
{
    public double GetRegionSize(double maxSize) 
    {
        // Scales the angle by 7 / (4 − √2), then divides by the custom-source calibration value.
        // For example, Value 5 with a calibration value of 0.05 gives 35 / (2.586 × 0.05) ≈ 270.7,
        // capped at maxSize.
        return Math.Min(
                7 * this.Value / ((4 - System.Math.Sqrt(2)) * VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Custom)),
                maxSize
                );
    }
}

[DoubleFieldDisplay("Value", "Duration", 128.0, 0.0, 10000.0, "ms")]
public class FixedPresentationDuration : SimpleValueStore<double>, IPresentationDuration
{
    double IPresentationDuration.GetDuration()
    {
        // Converts milliseconds to seconds: the default 128 ms becomes 0.128.
        return 0.001 * this.Value;
    }
}

[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
[DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 850.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 1150.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("CentralValue", "Duration Central Value", 1000.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 150.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
public class RovingPresentationDuration : RandomizingDoubleProperty, IPresentationDuration
{
    double IPresentationDuration.GetDuration()
    {
        return 0.001 * this.DoubleValue;
    }
}

/// <summary>
/// This controlled class also carries a StandardValue display field, defaulting to 500 ms.
/// </summary>
[DoubleFieldDisplay("BaseValue", "Base Duration", 500.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("ConvergenceValue", "Convergence Duration", 0.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("Min", "Minimum Duration", 0.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("Max", "Maximum Duration", 1500.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("StandardValue", "Standard Duration", 500.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 10000.0, "ms")]
public class ControlledPresentationDuration : ControlledSimpleDoubleProperty, IPresentationDuration
{
    double IPresentationDuration.GetDuration()
    {
        return 0.001 * this.GetValue();
    }
}

[PropertyChoiceTitle("Random", "", ChoiceRenderingModifier.Default)]
public class RandomResponseScheme : RandomizingStimulusPropertyGroup, IResponseScheme
{
    /// <summary>
    /// True when the draw is at most 0.5, so true and false come up about equally often.
    /// </summary>
    public bool GetResponse()
    {
        return Randomizer.NextDouble() <= 0.5;
    }
}

[PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Plural)]
[IntFieldDisplay("BaseValue", "Base Value", 0, 0, 1, "")]
[IntFieldDisplay("Min", "Minimum", 0, 0, 1, "")]
[IntFieldDisplay("Max", "Maximum", 1, 0, 1, "")]
[IntFieldDisplay("BaseStepSize", "Step Size", 1, 0, 1, "")]
public class ControlledResponseScheme : ControlledSimpleIntProperty, IResponseScheme
{
    public bool GetResponse()
    {
        // Maps the controlled integer to a bool. Within the 0..1 range set by the attributes, 0
        // gives true and 1 gives false; any other value would also give true.
        return this.GetValue() != 1;
    }
}

[DoubleFieldDisplay("Value", "Duration", 3000.0, 0.0, 10000.0, "ms")]
public class FixedResponseWindowDuration : SimpleValueStore<double>, IResponseWindowDuration
{
    double IResponseWindowDuration.GetDuration()
    {
        // The default 3000 ms window becomes 3.0 seconds.
        return 0.001 * this.Value;
    }
}

[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
[DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 850.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 1150.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("CentralValue", "Duration Central Value", 1000.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 150.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
public class RovingResponseWindowDuration : RandomizingDoubleProperty, IResponseWindowDuration
{
    double IResponseWindowDuration.GetDuration()
    {
        // Bounds of 850 and 1150 ms correspond to 0.85 and 1.15 seconds after scaling.
        return 0.001 * this.DoubleValue;
    }
}

[DoubleFieldDisplay("BaseValue", "Base Duration", 3000.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("ConvergenceValue", "Convergence Duration", 0.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("Min", "Minimum Duration", 0.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("Max", "Maximum Duration", 10000.0, 0.0, 10000.0, "ms")]
[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 10000.0, "ms")]
public class ControlledResponseWindowDuration : ControlledSimpleDoubleProperty, IResponseWindowDuration
{
    double IResponseWindowDuration.GetDuration()
    {
        // GetValue is in milliseconds, so the 3000 ms base value returns 3.0 seconds.
        return 0.001 * this.GetValue();
    }
}
}
