/*
 * Supplies the selectable rules for deriving the flankers around a target on each trial:
 * orientation, contrast, spatial frequency, phase and separation. Each class implements one
 * flanker interface explicitly, so its method can only be reached through that interface. Each
 * method takes the target's value and returns the flanker value, or a left and right pair. The
 * randomizing variants make fresh draws from their base class's Randomizer on every call, so two
 * calls for the same target can differ.
 */
using RALNOFEN.Parameters;

namespace Stimuli.PL.YesNoTask
{
    // Orientations are in units of π, as the target's (YesNoTaskEngine turns them into angles with Math.PI * orientation).

    [PropertyChoiceTitle("Coherent")]
    [PropertyChoiceInfo("Both flankers have the target's orientation.")]
    public class CoherentFlankerOrientation : StimulusPropertyGroup, IFlankerOrientation
    {
        (double Left, double Right) IFlankerOrientation.GetOrientation(double targetOrientation)
        {
            return (targetOrientation, targetOrientation);
        }
    }

    [PropertyChoiceTitle("Incoherent")]
    [PropertyChoiceInfo("Both flankers are orthogonal to the target.")]
    public class IncoherentFlankerOrientation : StimulusPropertyGroup, IFlankerOrientation
    {
        (double Left, double Right) IFlankerOrientation.GetOrientation(double targetOrientation)
        {
            // Adding 0.5 turns the flanker by half of π (90°). For example, a target at 0.25 gives
            // flankers at 0.75. The result isn't wrapped, so a target above 0.5 yields a value
            // above 1.
            double orthogonal = targetOrientation + 0.5;
            return (orthogonal, orthogonal);
        }
    }

    [PropertyChoiceTitle("Coupled")]
    [PropertyChoiceInfo("Both flankers share one random orientation, drawn anew for each trial.")]
    public class CoupledFlankerOrientation : RandomizingStimulusPropertyGroup, IFlankerOrientation
    {
        (double Left, double Right) IFlankerOrientation.GetOrientation(double targetOrientation)
        {
            // A single draw in [0, 1) is used for both sides, so the target's orientation plays no
            // part.
            double orientation = Randomizer.NextDouble();
            return (orientation, orientation);
        }
    }

    [PropertyChoiceTitle("Independent")]
    [PropertyChoiceInfo("Each flanker has its own random orientation, drawn anew for each trial.")]
    public class IndependentFlankerOrientation : RandomizingStimulusPropertyGroup, IFlankerOrientation
    {
        (double Left, double Right) IFlankerOrientation.GetOrientation(double targetOrientation)
        {
            // Two separate draws, the left one first.
            return (Randomizer.NextDouble(), Randomizer.NextDouble());
        }
    }

    [PropertyChoiceTitle("Deviated")]
    [PropertyChoiceInfo("The flankers deviate from the target's orientation by the deviation: both to the same side (coherent), to opposite sides (incoherent) or each to a random side (independent).")]
    [DoubleFieldDisplay("Deviation", "Deviation", 0.125, 0.0, 0.5, "π")]
    [EnumDropdownDisplay("DeviationStyle", "Deviation Style", (int)DeviationStyle.Coherent, "DeviationStyleChoices")]
    public class DeviatedFlankerOrientation : RandomizingStimulusPropertyGroup, IFlankerOrientation
    {
        /// <summary>
        /// The key ties this property to the field that the class attribute declares under the same
        /// name.
        /// </summary>
        [DisplayInputField("Deviation")]
        public double Deviation { get; set; }

        [DisplayInputField("DeviationStyle")]
        public DeviationStyle DeviationStyle { get; set; }

        private double RandomSign()
        {
            // One draw gives -1 or +1 with equal odds.
            return Randomizer.NextDouble() < 0.5 ? -1.0 : 1.0;
        }

        (double Left, double Right) IFlankerOrientation.GetOrientation(double targetOrientation)
        {
            switch (DeviationStyle)
            {
                case DeviationStyle.Coherent:
                {
                    // Tracing with a target of 0.25, a deviation of 0.125 and a sign of -1 gives
                    // (0.125, 0.125).
                    double deviation = RandomSign() * Deviation;
                    return (targetOrientation + deviation, targetOrientation + deviation);
                }
                case DeviationStyle.Incoherent:
                {
                    // Mirrored about the target. Tracing with a sign of +1 gives (0.375, 0.125)
                    // for a target of 0.25.
                    double deviation = RandomSign() * Deviation;
                    return (targetOrientation + deviation, targetOrientation - deviation);
                }
                // This covers Independent and any other value. Each side draws its own sign, so
                // both flankers land on the same side half of the time.
                default:
                    return (targetOrientation + RandomSign() * Deviation, targetOrientation + RandomSign() * Deviation);
            }
        }

        public static System.Collections.Generic.List<ValueNamePair> DeviationStyleChoices()
        {
            // The attribute on the class names this method as the source of the dropdown's value
            // and name pairs.
            return new System.Collections.Generic.List<ValueNamePair>
            {
                new ValueNamePair((int)DeviationStyle.Coherent, DeviationStyle.Coherent.ToString()),
                new ValueNamePair((int)DeviationStyle.Incoherent, DeviationStyle.Incoherent.ToString()),
                new ValueNamePair((int)DeviationStyle.Independent, DeviationStyle.Independent.ToString()),
            };
        }
    }

    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Flanker Contrast", 1.0, 0.0, 1.0, "")]
    public class FixedFlankerContrast : SimpleValueStore<double>, IFlankerContrast
    {
        double IFlankerContrast.GetContrast(double targetContrast)
        {
            // The target's contrast is ignored; the stored Value always applies.
            return Value;
        }
    }

    [PropertyChoiceTitle("Matched")]
    [PropertyChoiceInfo("The flankers have the target's contrast.")]
    public class MatchedFlankerContrast : StimulusPropertyGroup, IFlankerContrast
    {
        double IFlankerContrast.GetContrast(double targetContrast)
        {
            return targetContrast;
        }
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Flanker Contrast Lower Bound", 0.25, 0.0, 1.0, "")]
    [DoubleFieldDisplay("UpperBound", "Flanker Contrast Upper Bound", 0.75, 0.0, 1.0, "")]
    [DoubleFieldDisplay("CentralValue", "Flanker Contrast Central Value", 0.5, 0.0, 1.0, "")]
    [DoubleFieldDisplay("RovingRadius", "Flanker Contrast Roving Radius", 0.25, 0.0, 1.0, "")]
    [DoubleFieldDisplay("RovingRadialFactor", "Flanker Contrast Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingFlankerContrast : RandomizingDoubleProperty, IFlankerContrast
    {
        double IFlankerContrast.GetContrast(double targetContrast)
        {
            // The target's contrast is ignored; the base property's current DoubleValue decides.
            return DoubleValue;
        }
    }

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Plural)]
    [DoubleFieldDisplay("BaseValue", "Base Flanker Contrast", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Flanker Contrast", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("Min", "Minimum Flanker Contrast", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("Max", "Maximum Flanker Contrast", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0.0, 1.0, "")]
    public class ControlledFlankerContrast : ControlledSimpleDoubleProperty, IFlankerContrast
    {
        double IFlankerContrast.GetContrast(double targetContrast)
        {
            // The target's contrast is ignored; the controlled base property's GetValue decides.
            return GetValue();
        }
    }

    [PropertyChoiceTitle("Matched")]
    [PropertyChoiceInfo("The flankers have the target's spatial frequency.")]
    public class MatchedFlankerSpatialFrequency : StimulusPropertyGroup, IFlankerSpatialFrequency
    {
        double IFlankerSpatialFrequency.GetSpatialFrequency(double targetSpatialFrequency)
        {
            return targetSpatialFrequency;
        }
    }

    [PropertyChoiceTitle("Matched")]
    [PropertyChoiceInfo("The flankers have the target's phase.")]
    public class MatchedFlankerPhase : StimulusPropertyGroup, IFlankerPhase
    {
        (double Left, double Right) IFlankerPhase.GetPhases(double targetPhase)
        {
            return (targetPhase, targetPhase);
        }
    }

    [PropertyChoiceTitle("Independent")]
    [PropertyChoiceInfo("Each flanker has its own random phase, drawn anew for each trial.")]
    public class IndependentFlankerPhase : RandomizingStimulusPropertyGroup, IFlankerPhase
    {
        // Phases are fractions of a cycle, as IGaborPhase.GetPhase gives them.
        (double Left, double Right) IFlankerPhase.GetPhases(double targetPhase)
        {
            // The target's phase is ignored; the left phase is drawn first.
            return (Randomizer.NextDouble(), Randomizer.NextDouble());
        }
    }

    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Flanker Separation", 3.0, 0.0, 100.0, "λ")]
    public class FixedFlankerSeparation : SimpleValueStore<double>, IFlankerSeparation
    {
        double IFlankerSeparation.GetSeparation()
        {
            // The separation doesn't depend on the target; the stored Value is returned as is.
            return Value;
        }
    }
}
