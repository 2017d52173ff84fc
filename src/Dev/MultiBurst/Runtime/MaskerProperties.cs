using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// How the masking tones are placed: whether the other intervals mirror the target interval's tone mask,
    /// and how each chord's maskers are spread across the tone set.
    /// </summary>
    [PropertyChoiceTitle("Masker Properties")]
    [EnumDropdownDisplay("IntervalMirroring", "Interval Mirroring", 0, "GetIntervalMirroringChoices")]
    public class MaskerProperties : StimulusPropertyGroup, IMaskerProperties
    {
        [DisplayInputField("IntervalMirroring")]
        public IntervalMirroring IntervalMirroring { get; set; }

        [AppendSelection(typeof(PartitionedMaskerDistribution))]
        public IMaskerDistribution MaskerDistribution { get; set; }

        public static List<ValueNamePair> GetIntervalMirroringChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)IntervalMirroring.None, "None"),
                new ValueNamePair((int)IntervalMirroring.TargetExclusion, "Target Exclusion"),
                new ValueNamePair((int)IntervalMirroring.MaskerSelection, "Masker Selection"),
                new ValueNamePair((int)IntervalMirroring.Randomized, "Randomized")
            };
        }

        IntervalMirroring IMaskerProperties.GetIntervalMirroring() => IntervalMirroring;

        IMaskerDistribution IMaskerProperties.GetMaskerDistribution() => MaskerDistribution;
    }
}
