using System;
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Spreads each chord's masking tones evenly over equal partitions of the tone set
    /// (one partition: maskers anywhere in the set).
    /// </summary>
    [PropertyChoiceTitle("Partitioned")]
    [IntFieldDisplay("PartitionCount", "Partition Count", 1, 1, 10000, "partitions")]
    public class PartitionedMaskerDistribution : StimulusPropertyGroup, IMaskerDistribution
    {
        [DisplayInputField("PartitionCount")]
        public int PartitionCount { get; set; }

        // The partitions split the tone set by index alone; the targets play no part in them.
        bool IMaskerDistribution.GetUsesTargets() => false;

        /// <summary>
        /// The exclusive upper tone index of each partition, in rising order; the last is the tone count.
        /// </summary>
        IEnumerable<int> IMaskerDistribution.GetPartitions(int toneCount)
        {
            int partitionCount = Math.Max(1, Math.Min(PartitionCount, toneCount));
            for (int partition = 1; partition <= partitionCount; partition++)
            {
                yield return (int)Math.Round((double)toneCount * partition / partitionCount);
            }
        }
    }
}
