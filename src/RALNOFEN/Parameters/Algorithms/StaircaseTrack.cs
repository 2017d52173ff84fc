using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Parameters.Algorithms
{
    /// <summary>
    /// The bookkeeping the staircases share: runs of correct and wrong answers, and the steps at which
    /// the track turned (its reversals).
    /// </summary>
    internal class StaircaseTrack
    {
        private readonly List<int> reversalSteps = new List<int>();
        private int correctRun;
        private int wrongRun;
        private int lastDirection;

        public int Reversals => reversalSteps.Count;

        public void Reset()
        {
            reversalSteps.Clear();
            correctRun = 0;
            wrongRun = 0;
            lastDirection = 0;
        }

        /// <summary>
        /// Takes one answer: +1 (a step up, harder) after correctToStepUp correct answers in a row,
        /// -1 (a step down, easier) after wrongToStepDown wrong answers in a row, else 0.
        /// </summary>
        public int Decide(bool correct, int correctToStepUp, int wrongToStepDown)
        {
            if (correct)
            {
                wrongRun = 0;
                correctRun++;
                if (correctRun >= correctToStepUp)
                {
                    correctRun = 0;
                    return 1;
                }
            }
            else
            {
                correctRun = 0;
                wrongRun++;
                if (wrongRun >= wrongToStepDown)
                {
                    wrongRun = 0;
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>Notes a move in the direction from the step; a move against the last one is a reversal at that step.</summary>
        public void Turn(int direction, int fromStep)
        {
            if (direction == 0)
            {
                return;
            }

            if (lastDirection != 0 && direction != lastDirection)
            {
                reversalSteps.Add(fromStep);
            }

            lastDirection = direction;
        }

        /// <summary>The mean step of the reversals from index firstReversal on, at most the last count of them.</summary>
        public double MeanReversalStep(int firstReversal, int count, double fallback)
        {
            List<int> steps = reversalSteps.Skip(firstReversal).ToList();
            if (steps.Count == 0)
            {
                return fallback;
            }

            return steps.Skip(System.Math.Max(0, steps.Count - count)).Average();
        }
    }
}
