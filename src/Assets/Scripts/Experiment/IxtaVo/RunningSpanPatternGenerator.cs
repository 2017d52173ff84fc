using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.DataStructures.Generic;

namespace IxtaVo
{
    /// <summary>
    /// Makes a running span sequence: one to three fillers, then the targets (the last NumberOfTargetStimuli pictures),
    /// so that the sequence's end can't be foreseen. No picture appears twice in a sequence.
    /// </summary>
    public class RunningSpanPatternGenerator
    {
        private const int minFillers = 1;
        private const int maxFillers = 3;

        private readonly RunningSpanEngine engine;
        private readonly Random random = new Random();

        public RunningSpanPatternGenerator(RunningSpanEngine engine)
        {
            this.engine = engine;
        }

        public List<int> GeneratePattern()
        {
            int pictureCount = engine.keyboard.images.Length;
            // Random.Next's upper bound is exclusive, so this adds 1 to 3 fillers. The result is
            // capped at the key count because no picture repeats. With 4 targets and 9 keys the
            // length is 5 to 7; with 6 keys it is at most 6.
            int length = Math.Min(pictureCount, engine.NumberOfTargetStimuli + random.Next(minFillers, maxFillers + 1));
            DepletableBag<int> pictures = new DepletableBag<int>(Enumerable.Range(0, pictureCount));
            List<int> pattern = new List<int>();
            for (int i = 0; i < length; i++)
            {
                pattern.Add(pictures.PopNext());
            }
            return pattern;
        }
    }
}
