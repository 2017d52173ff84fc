/*
 * Supplies per-trial Gabor patch settings through small interchangeable implementations of
 * IGaborPhase, IGaborSize, IOrientationCenter, IOrientationDelta and IOrientations. Each class
 * carries display attributes that set the labels, defaults and ranges of its fields. Phase
 * variants take a fixed, roving or controlled base value, optionally add one unit for a polarity
 * flip, and halve the sum. Size variants turn a configured angle or cycle count into a size capped
 * by the caller's maximum. CustomOrientations combines a chosen center and delta implementation,
 * while StandardOrientations returns constants; callers get the same pair of values from either.
 */
using RALNOFEN.Parameters;
using PL;
using System;

namespace Stimuli.PL
{

/// <summary>
/// Fixed phase: the stored Phase (0 to 2 in the displayed units) reaches GetPhase unchanged apart
/// from the optional flip and the halving.
/// </summary>
[PropertyChoiceTitle("Fixed", "", ChoiceRenderingModifier.Default)]
[PropertyChoiceInfo("Phases are fixed, with the option to randomize polarity (randomly add a phase shift of π).")]
[DoubleFieldDisplay("Phase", "Phase", 0.0, 0.0, 2.0, "π")]
[BoolDisplay("RandomizePolarity", "Randomize Polarity", true)]
public class FixedGaborPhase : RandomizingStimulusPropertyGroup, IGaborPhase
{
    [DisplayInputField("Phase")]
    public double Phase
    {
        get;
        set;
    }

    [DisplayInputField("RandomizePolarity")]
    [OverrideDefaultOrdering(2)]
    public bool RandomizePolarity
    {
        get;
        set;
    }

    /// <summary>
    /// Returns 1 on roughly half the calls when RandomizePolarity is on, otherwise 0. Because
    /// &amp;&amp; short-circuits, no value is drawn from Randomizer when the option is off.
    /// </summary>
    private double GetPolarityOffset()
    {
        if (RandomizePolarity && Randomizer.NextDouble() <= 0.5)
            return 1;
        return 0;
    }

    double IGaborPhase.GetPhase()
    {
        // The offset of 1 is added before halving, so a flip shifts the result by 0.5: Phase 0.5
        // gives 0.25 without a flip and 0.75 with one. Without a flip the stored 0..2 range maps
        // to 0..1, and with a flip the result can reach 1.5.
        return 0.5 * (this.Phase + this.GetPolarityOffset());
    }
}

/// <summary>
/// Roving phase: same polarity and halving rule as FixedGaborPhase, but the base value is
/// DoubleValue from RandomizingDoubleProperty, configured by the bound, central value and roving
/// fields in its attributes.
/// </summary>
[PropertyChoiceTitle("Roving", "", ChoiceRenderingModifier.Default)]
[PropertyChoiceInfo("Phases randomized within a range, with the option to randomize polarity (randomly add a phase shift of π).")]
[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
[DoubleFieldDisplay("LowerBound", "Phase Lower Bound", 0.0, 0.0, 2.0, "π")]
[DoubleFieldDisplay("UpperBound", "Phase Upper Bound", 2.0, 0.0, 2.0, "π")]
[DoubleFieldDisplay("CentralValue", "Phase Central Value", 1.0, 0.0, 2.0, "π")]
[DoubleFieldDisplay("RovingRadius", "Phase Roving Radius", 0.5, 0.0, 2.0, "π")]
[DoubleFieldDisplay("RovingRadialFactor", "Phase Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
[BoolDisplay("RandomizePolarity", "Randomize Polarity", true)]
public class RovingGaborPhase : RandomizingDoubleProperty, IGaborPhase
{
    [DisplayInputField("RandomizePolarity")]
    [OverrideDefaultOrdering(2)]
    public bool RandomizePolarity
    {
        get;
        set;
    }

    /// <summary>
    /// Same offset logic as the fixed variant, drawing from the inherited Randomizer only when
    /// RandomizePolarity is set.
    /// </summary>
    private double GetPolarityOffset()
    {
        if (RandomizePolarity && Randomizer.NextDouble() <= 0.5)
            return 1;
        return 0;
    }

    double IGaborPhase.GetPhase()
    {
        // Example: DoubleValue 1.2 with a flip gives 0.5 * (1.2 + 1) = 1.1.
        return 0.5 * (this.DoubleValue + this.GetPolarityOffset());
    }
}

/// <summary>
/// Controlled phase: the base comes from GetValue on ControlledSimpleDoubleProperty. This class
/// supplies its own Randomizer property, which receives its source through IRandomizer.
/// </summary>
[PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Plural)]
[PropertyChoiceInfo("Controlled gabor phases, with the option to randomize polarity (randomly add a phase shift of π).")]
[DoubleFieldDisplay("BaseValue", "Base Phase", 0.25, 0.0, 2.0, "π")]
[DoubleFieldDisplay("ConvergenceValue", "Convergence Phase", 0.0, 0.0, 2.0, "π")]
[DoubleFieldDisplay("Min", "Minimum Phase", 0.0, 0.0, 2.0, "π")]
[DoubleFieldDisplay("Max", "Maximum Phase", 0.5, 0.0, 2.0, "π")]
[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.01, 0.0, 2.0, "π")]
[BoolDisplay("RandomizePolarity", "Randomize Polarity", true)]
public class ControlledGaborPhase : ControlledSimpleDoubleProperty, IGaborPhase, IRandomizer
{
    /// <summary>
    /// Stays null until IRandomizer.AssignRandomizer runs. Reading Randomizer before then throws a
    /// NullReferenceException, so assignment must come before any GetPhase call made with
    /// RandomizePolarity on.
    /// </summary>
    private Func<System.Random> randomizerGetter;

    [DisplayInputField("RandomizePolarity")]
    [OverrideDefaultOrdering(2)]
    public bool RandomizePolarity
    {
        get;
        set;
    }

    protected System.Random Randomizer
    {
        get {
            // The delegate is invoked on every access rather than cached, so each polarity draw
            // uses whatever Random instance it returns at that moment.
            return this.randomizerGetter.Invoke();
        }
    }

    private double GetPolarityOffset()
    {
        if (RandomizePolarity && Randomizer.NextDouble() <= 0.5)
            return 1;
        return 0;
    }

    double IGaborPhase.GetPhase()
    {
        // Same formula as the other phase classes: a GetValue of 0.25 gives 0.125, or 0.625 with a
        // flip.
        return 0.5 * (this.GetValue() + this.GetPolarityOffset());
    }

    void IRandomizer.AssignRandomizer(Func<System.Random> randomizerGetter)
    {
        this.randomizerGetter = randomizerGetter;
    }
}

/// <summary>
/// Ignores pixelsPerCycle and always returns the caller's maximum.
/// </summary>
[PropertyChoiceTitle("Maximum", "Default")]
public class MaximumGaborSize : StimulusPropertyGroup, IGaborSize
{
    public double GetGaborSize(double maxSize, double pixelsPerCycle)
    {
        return maxSize;
    }
}

[PropertyChoiceTitle("Visual Angle")]
[DoubleFieldDisplay("Value", "Size", 2.0, 0.0, 30.0, "degrees")]
public class AngleGaborSize : SimpleValueStore<System.Double>, IGaborSize
{
    public double GetGaborSize(double maxSize, double pixelsPerCycle) 
    {
        // Four times the configured angle is divided by the custom-source calibration value, then
        // capped. For example, Value 2 with a calibration value of 0.05 gives 160, reduced to
        // maxSize if that is smaller.
        return Math.Min(
                4 * this.Value / VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Custom),
                maxSize
                );
    }
}

[PropertyChoiceTitle("Cycles")]
[DoubleFieldDisplay("Value", "Cycles", 4.0, 0.0, 100.0, "λ")]
public class CycleGaborSize : SimpleValueStore<System.Double>, IGaborSize
{
    public double GetGaborSize(double maxSize, double pixelsPerCycle)
    {
        // Size is four times the requested cycle count in pixels: 4 cycles at 20 pixels per cycle
        // gives 320, capped at maxSize.
        return Math.Min(
                4 * pixelsPerCycle * this.Value,
                maxSize
                );
    }
}

/// <summary>
/// Returns the stored orientation as is; its default of 0.5 becomes 0 after CustomOrientations
/// subtracts 0.5.
/// </summary>
[DoubleFieldDisplay("Value", "Orientatation", 0.5, 0.0, 2.0, "π")]
public class FixedOrientationCenter : SimpleValueStore<System.Double>, IOrientationCenter
{
    double IOrientationCenter.GetOrientation()
    {
        return this.Value;
    }
}

/// <summary>
/// Roving center: DoubleValue is returned unchanged, and its default central value of 0.5 likewise
/// lands on 0 after the shift in CustomOrientations.
/// </summary>
[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
[DoubleFieldDisplay("LowerBound", "Orientatation Lower Bound", 0.25, 0.0, 2.0, "π")]
[DoubleFieldDisplay("UpperBound", "Orientatation Upper Bound", 0.75, 0.0, 2.0, "π")]
[DoubleFieldDisplay("CentralValue", "Orientatation Central Value", 0.5, 0.0, 2.0, "π")]
[DoubleFieldDisplay("RovingRadius", "Orientatation Roving Radius", 0.25, 0.0, 2.0, "π")]
[DoubleFieldDisplay("RovingRadialFactor", "Orientatation Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
public class RovingOrientationCenter : RandomizingDoubleProperty, IOrientationCenter
{
    double IOrientationCenter.GetOrientation()
    {
        return this.DoubleValue;
    }
}

/// <summary>
/// Constant zero delta; it is not in the delta selection list offered by CustomOrientations.
/// </summary>
public class NoOrientationDelta : StimulusPropertyGroup, IOrientationDelta
{
    double IOrientationDelta.GetOrientationDelta()
    {
        return 0;
    }
}

[DoubleFieldDisplay("Value", "Orientation Delta", 0.25, 0.0, 0.5, "π")]
public class FixedOrientationDelta : SimpleValueStore<double>, IOrientationDelta
{
    double IOrientationDelta.GetOrientationDelta()
    {
        return this.Value;
    }
}

[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
[DoubleFieldDisplay("LowerBound", "Orientatation Delta Lower Bound", 0.125, 0.0, 0.5, "π")]
[DoubleFieldDisplay("UpperBound", "Orientatation Delta Upper Bound", 0.375, 0.0, 0.5, "π")]
[DoubleFieldDisplay("CentralValue", "Orientatation Delta Central Value", 0.25, 0.0, 0.5, "π")]
[DoubleFieldDisplay("RovingRadius", "Orientatation Delta Roving Radius", 0.125, 0.0, 0.5, "π")]
[DoubleFieldDisplay("RovingRadialFactor", "Orientatation Delta Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
public class RovingOrientationDelta : RandomizingDoubleProperty, IOrientationDelta
{
    double IOrientationDelta.GetOrientationDelta()
    {
        return this.DoubleValue;
    }
}

/// <summary>
/// Behaves identically to RovingOrientationDelta; the two classes differ only in the argument of
/// the generation-frequency dropdown attribute.
/// </summary>
[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
[DoubleFieldDisplay("LowerBound", "Orientatation Delta Lower Bound", 0.125, 0.0, 0.5, "π")]
[DoubleFieldDisplay("UpperBound", "Orientatation Delta Upper Bound", 0.375, 0.0, 0.5, "π")]
[DoubleFieldDisplay("CentralValue", "Orientatation Delta Central Value", 0.25, 0.0, 0.5, "π")]
[DoubleFieldDisplay("RovingRadius", "Orientatation Delta Roving Radius", 0.125, 0.0, 0.5, "π")]
[DoubleFieldDisplay("RovingRadialFactor", "Orientatation Delta Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
public class RovingInstanceOrientationDelta : RandomizingDoubleProperty, IOrientationDelta
{
    double IOrientationDelta.GetOrientationDelta()
    {
        return this.DoubleValue;
    }
}

[DoubleFieldDisplay("BaseValue", "Base Orientatation Delta", 0.25, 0.0, 0.5, "π")]
[DoubleFieldDisplay("ConvergenceValue", "Convergence Orientatation Delta", 0.0, 0.0, 0.5, "π")]
[DoubleFieldDisplay("Min", "Minimum Orientatation Delta", 0.0, 0.0, 0.5, "π")]
[DoubleFieldDisplay("Max", "Maximum Orientatation Delta", 0.5, 0.0, 0.5, "π")]
[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.01, 0.0, 0.5, "π")]
public class ControlledOrientationDelta : ControlledSimpleDoubleProperty, IOrientationDelta
{
    /// <summary>
    /// Returns whatever GetValue currently yields; the display attributes set its Min and Max
    /// fields to 0 and 0.5.
    /// </summary>
    double IOrientationDelta.GetOrientationDelta()
    {
        return this.GetValue();
    }
}

/// <summary>
/// Constant pair of center 0 and delta 0.25, the same values CustomOrientations yields with its
/// center default of 0.5 and its fixed delta default of 0.25.
/// </summary>
[PropertyChoiceTitle("Standard", "", ChoiceRenderingModifier.Default)]
[PropertyChoiceInfo("Orientations are at 45 and 135 degrees from the horizontal.")]
public class StandardOrientations : StimulusPropertyGroup, IOrientations
{
    double IOrientations.GetOrientationCenter()
    {
        return 0;
    }

    double IOrientations.GetOrientationDelta()
    {
        return 0.25;
    }
}

[PropertyChoiceTitle("Custom", "", ChoiceRenderingModifier.Default)]
public class CustomOrientations : StimulusPropertyGroup, IOrientations
{
    /// <summary>
    /// The AppendSelection list fixes which implementations can fill this property. Both properties
    /// must be set before the IOrientations methods run, since those methods dereference them
    /// without checks.
    /// </summary>
    [AppendSelection(typeof(FixedOrientationCenter), typeof(RovingOrientationCenter))]
    public IOrientationCenter OrientationCenter
    {
        get;
        set;
    }
    [AppendSelection(typeof(FixedOrientationDelta), typeof(RovingOrientationDelta), typeof(ControlledOrientationDelta))]
    public IOrientationDelta OrientationDelta
    {
        get;
        set;
    }

    double IOrientations.GetOrientationCenter()
    {
        // Subtracting 0.5 makes a stored 0.5 map to 0, the StandardOrientations center; a stored
        // 0.75 yields 0.25.
        return this.OrientationCenter.GetOrientation() - 0.5;
    }

    double IOrientations.GetOrientationDelta()
    {
        return this.OrientationDelta.GetOrientationDelta();
    }
}
}
