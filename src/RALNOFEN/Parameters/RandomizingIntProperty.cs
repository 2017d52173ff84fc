using System;
using System.Collections.Generic;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// An integer drawn at random, anew at its generation frequency (see <see cref="RovingSchedule"/>), by its roving
    /// method: uniformly among [LowerBound, UpperBound], or among CentralValue ± RovingRadius (both ends included).
    /// The deriving class declares the fields' displays (titles, units, defaults).
    /// </summary>
    [EnumDropdownDisplay("RovingMethod", "Roving Method", (int)RovingMethod.Bounds, "RovingMethodChoices")]
    public abstract class RandomizingIntProperty : RandomizingStimulusPropertyGroup
    {
        private int value;
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("RovingMethod")]
        public RovingMethod RovingMethod { get; set; }

        [DisplayInputField("LowerBound")]
        public int LowerBound { get; set; }

        [DisplayInputField("UpperBound")]
        public int UpperBound { get; set; }

        [DisplayInputField("CentralValue")]
        public int CentralValue { get; set; }

        [DisplayInputField("RovingRadius")]
        public int RovingRadius { get; set; }

        /// <summary>The current value: drawn at every read when the generation frequency is Immediate.</summary>
        public int IntValue
        {
            get
            {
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

        private int Draw()
        {
            if (RovingMethod == RovingMethod.Bounds)
            {
                return Randomizer.Next(Math.Min(LowerBound, UpperBound), Math.Max(LowerBound, UpperBound) + 1);
            }

            return Randomizer.Next(CentralValue - RovingRadius, CentralValue + RovingRadius + 1);
        }

        public static List<ValueNamePair> RovingMethodChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)RovingMethod.Bounds, "Within Bounds"),
                new ValueNamePair((int)RovingMethod.Radius, "Central Value ± Radius"),
            };
        }
    }
}
