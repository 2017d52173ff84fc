using System.Collections.Generic;

namespace Cognitive.CorsiBlocks
{
    /// <summary>
    /// Compares a recalled sequence with the presented one: whether it is recalled exactly, how many
    /// items stand in their right place, and how many of the others were recalled in a wrong place.
    /// </summary>
    public static class CorrectnessChecker
    {
        public static (bool correct, int rightSpot, int wrongSpot) CheckCorrectness(List<int> targets, List<int> input)
        {
            List<int> remainingTargets = new List<int>();
            List<int> remainingInput = new List<int>();
            int rightSpot = 0;
            for (int i = 0; i < targets.Count; i++)
            {
                if (i < input.Count && input[i] == targets[i])
                {
                    rightSpot++;
                }
                else
                {
                    remainingTargets.Add(targets[i]);
                    if (i < input.Count)
                    {
                        remainingInput.Add(input[i]);
                    }
                }
            }
            for (int i = targets.Count; i < input.Count; i++)
            {
                remainingInput.Add(input[i]);
            }

            int wrongSpot = 0;
            foreach (int item in remainingInput)
            {
                if (remainingTargets.Remove(item))
                {
                    wrongSpot++;
                }
            }

            bool correct = rightSpot == targets.Count && input.Count == targets.Count;
            return (correct, rightSpot, wrongSpot);
        }
    }
}
