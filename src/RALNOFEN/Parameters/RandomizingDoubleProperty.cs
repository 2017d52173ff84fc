/*
 * Keeps one cached random double and replaces it either at every read or when RovingSchedule says
 * the phase being started calls for a new draw. DoubleValue and InitiatePhase both store the
 * result of Draw, and the drawn flag makes the first read produce a value even if no phase has
 * started yet. GetUpperLimit gives the top of the current range without drawing.
 * RovingMethodChoices supplies the dropdown entries that the class attribute names.
 */
using System;
using System.Collections.Generic;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A double drawn at random, anew at its generation frequency (see <see cref="RovingSchedule"/>), by its roving
    /// method: uniformly within [LowerBound, UpperBound]; uniformly within CentralValue ± RovingRadius; or
    /// log-uniformly within [CentralValue / RovingRadialFactor, CentralValue * RovingRadialFactor].
    /// The deriving class declares the fields' displays (titles, units, defaults).
    /// </summary>
    [EnumDropdownDisplay("RovingMethod", "Roving Method", (int)RovingMethod.Bounds, "RovingMethodChoices")]
    public abstract class RandomizingDoubleProperty : RandomizingStimulusPropertyGroup
    {
        /// <summary>
        /// The last draw, meaningful only once drawn is true.
        /// </summary>
        private double value;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("RovingMethod")]
        public RovingMethod RovingMethod { get; set; }

        [DisplayInputField("LowerBound")]
        public double LowerBound { get; set; }

        [DisplayInputField("UpperBound")]
        public double UpperBound { get; set; }

        [DisplayInputField("CentralValue")]
        public double CentralValue { get; set; }

        [DisplayInputField("RovingRadius")]
        public double RovingRadius { get; set; }

        /// <summary>
        /// With the default 1.0 the RadialFactor method always yields CentralValue, since 1 to any
        /// power is 1.
        /// </summary>
        [DisplayInputField("RovingRadialFactor")]
        public double RovingRadialFactor { get; set; } = 1.0;

        /// <summary>The current value: drawn at every read when the generation frequency is Immediate.</summary>
        public double DoubleValue
        {
            get
            {
                // At Immediate every read gets a fresh value; at other frequencies the first read
                // draws lazily and later reads reuse the value until InitiatePhase replaces it.
                if (GenerationFrequency == GenerationPhase.Immediate || !drawn)
                {
                    value = Draw();
                    drawn = true;
                }

                return value;
            }
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            if (RovingSchedule.Redraws(GenerationFrequency, phase))
            {
                value = Draw();
                drawn = true;
            }
        }

        /// <summary>The largest value the roving method can draw.</summary>
        public double GetUpperLimit()
        {
            switch (RovingMethod)
            {
                case RovingMethod.Radius:
                    return CentralValue + RovingRadius;
                case RovingMethod.RadialFactor:
                    // Max(f, 1/f) lets a factor below one describe the same range: CentralValue
                    // 100 with factor 0.5 spans 50 to 200, so the limit is 200.
                    return CentralValue * Math.Max(RovingRadialFactor, 1.0 / RovingRadialFactor);
                default:
                    // The bounds may be entered in either order.
                    return Math.Max(LowerBound, UpperBound);
            }
        }

        private double Draw()
        {
            // The offset 2u − 1 maps u from the 0 to 1 range onto −1 to 1 for both centred
            // methods.
            double u = Randomizer.NextDouble();
            switch (RovingMethod)
            {
                case RovingMethod.Radius:
                    // For example, CentralValue 10, radius 2 and u 0.25 give 10 + 2 × (−0.5) = 9.
                    return CentralValue + RovingRadius * (2.0 * u - 1.0);
                case RovingMethod.RadialFactor:
                    // The exponent is uniform, so the value is log-uniform around CentralValue:
                    // with 100, factor 2 and u 0.75 it is 100 × 2^0.5 ≈ 141.4.
                    return CentralValue * Math.Pow(RovingRadialFactor, 2.0 * u - 1.0);
                default:
                    // Swapped bounds still work: LowerBound 5, UpperBound 1 and u 0.5 give 3.
                    return LowerBound + (UpperBound - LowerBound) * u;
            }
        }

        /// <summary>
        /// The class attribute refers to this method by name, so a rename must be matched there.
        /// </summary>
        public static List<ValueNamePair> RovingMethodChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)RovingMethod.Bounds, "Within Bounds"),
                new ValueNamePair((int)RovingMethod.Radius, "Central Value ± Radius"),
                new ValueNamePair((int)RovingMethod.RadialFactor, "Central Value ×/÷ Radial Factor"),
            };
        }
    }
}
