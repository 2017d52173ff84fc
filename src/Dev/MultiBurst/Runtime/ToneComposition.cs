/*
 * Defines a discrete tone set: ToneCount frequencies from FrequencyLowerBound to
 * FrequencyUpperBound, spaced linearly or geometrically, plus the inverse map from a frequency to
 * the nearest tone index. GetTone builds a unit-magnitude tone at the index's frequency with a
 * phase drawn fresh from the randomizer on each call. The randomizer comes from a getter stored by
 * AssignRandomizer, which must run before GetTone, or the call to the getter fails.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// The discrete set of tones the bursts are drawn from: a count of tones spaced linearly or exponentially
    /// from the lower to the upper frequency, each with unit magnitude and a random starting phase.
    /// </summary>
    [PropertyChoiceTitle("Tone Set")]
    [IntFieldDisplay("ToneCount", "Tone Count", 40, 1, 10000, "tones")]
    [DoubleFieldDisplay("FrequencyLowerBound", "Frequency Lower Bound", 200.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("FrequencyUpperBound", "Frequency Upper Bound", 5000.0, 1.0, 100000.0, "Hz")]
    [EnumDropdownDisplay("ToneDistribution", "Tone Spacing", 1, "GetToneDistributionChoices")]
    public class ToneComposition : StimulusPropertyGroup, IToneComposition, IRandomizer
    {
        /// <summary>
        /// The getter is called on every use, so each draw uses whatever Random the owner supplies
        /// at that moment.
        /// </summary>
        private Func<Random> randomizerGetter;

        [DisplayInputField("ToneCount")]
        public int ToneCount { get; set; }

        [DisplayInputField("FrequencyLowerBound")]
        public double FrequencyLowerBound { get; set; }

        [DisplayInputField("FrequencyUpperBound")]
        public double FrequencyUpperBound { get; set; }

        [DisplayInputField("ToneDistribution")]
        public ToneDistribution ToneDistribution { get; set; }

        public static List<ValueNamePair> GetToneDistributionChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)ToneDistribution.Linear, "Linear"),
                new ValueNamePair((int)ToneDistribution.Exponential, "Exponential")
            };
        }

        int IToneComposition.GetDiscreteToneCount() => ToneCount;

        double IToneComposition.GetFrequencyLowerBound() => FrequencyLowerBound;

        double IToneComposition.GetFrequencyUpperBound() => FrequencyUpperBound;

        ComplexCarrierTone IToneComposition.GetTone(int index)
        {
            // NextDouble lies in [0, 1), so the phase is uniform in [0, 2π).
            return new ComplexCarrierTone(GetFrequency(index), Complex64.FromPolarCoordinates(1.0, Math.PI * 2.0 * Randomizer.NextDouble()));
        }

        int IToneComposition.GetClosestToneIndex(double frequency)
        {
            // With one tone or none, only index 0 exists.
            if (ToneCount <= 1)
            {
                return 0;
            }

            // Position of the frequency between the bounds, 0 at the lower and 1 at the upper, on the spacing's scale
            double position;
            switch (ToneDistribution)
            {
                case ToneDistribution.Linear:
                    // For example, bounds 200 and 5000 Hz with 2600 Hz give (2600 - 200) / 4800 =
                    // 0.5.
                    position = (frequency - FrequencyLowerBound) / (FrequencyUpperBound - FrequencyLowerBound);
                    break;
                case ToneDistribution.Exponential:
                    // Log-ratio position; for example, 1000 Hz between 200 and 5000 Hz gives ln 5
                    // / ln 25 = 0.5. Frequencies that are not positive map to 0, since their
                    // logarithm is undefined.
                    position = frequency > 0.0
                        ? Math.Log(frequency / FrequencyLowerBound) / Math.Log(FrequencyUpperBound / FrequencyLowerBound)
                        : 0.0;
                    break;
                default:
                    throw new ArgumentException($"Unexpected ToneDistribution: {ToneDistribution}");
            }

            // NaN comes from 0/0, when both bounds are equal and the frequency equals them; it
            // maps to index 0.
            if (double.IsNaN(position))
            {
                return 0;
            }
            // Rounds to the nearest index and clamps to 0..ToneCount-1, so frequencies outside the
            // bounds go to the end tones; for example, 40 tones at position 0.5 give
            // Math.Round(19.5) = 20.
            return (int)Math.Max(0.0, Math.Min(ToneCount - 1, Math.Round(position * (ToneCount - 1))));
        }

        private double GetFrequency(int index)
        {
            // A single tone sits at the lower bound; this also avoids dividing by zero below.
            if (ToneCount <= 1)
            {
                return FrequencyLowerBound;
            }

            // Position runs from 0 at the first index to 1 at the last.
            double position = (double)index / (ToneCount - 1);
            switch (ToneDistribution)
            {
                case ToneDistribution.Linear:
                    return FrequencyLowerBound + position * (FrequencyUpperBound - FrequencyLowerBound);
                case ToneDistribution.Exponential:
                    // Geometric spacing; for example, 200 to 5000 Hz with 3 tones gives 200, 1000
                    // and 5000 Hz.
                    return FrequencyLowerBound * Math.Pow(FrequencyUpperBound / FrequencyLowerBound, position);
                default:
                    throw new ArgumentException($"Unexpected ToneDistribution: {ToneDistribution}");
            }
        }

        protected Random Randomizer => randomizerGetter.Invoke();

        void IRandomizer.AssignRandomizer(Func<Random> randomizerGetter) => this.randomizerGetter = randomizerGetter;
    }
}
