using System;
using System.Linq;
using Stimuli.SpatialRelease;

namespace Stimuli.Pipes
{
    /// <summary>
    /// The space race's progress: the player (Charlie) moves one share of the track for each correct answer, a
    /// share being the track over the path's length; the rivals move a share every <see cref="DistractorChange"/>
    /// answers, so they win only when the player misses more than that.
    /// </summary>
    public static class PipesScorer
    {
        public static SpaceRacePipeGrid pipeGrid;

        private static int points;
        private static int movedPoints;
        private static float trackLength;
        private static int trialCorrectIndex = -1;

        /// <summary>Correct answers this grid; setting it also settles the player's moves.</summary>
        public static int score
        {
            get => points;
            set
            {
                points = value;
                movedPoints = value;
            }
        }

        /// <summary>Measures the track between the racers' start and the finish line.</summary>
        public static void CalcMove(float finishLine, float start)
        {
            trackLength = finishLine - start;
        }

        /// <summary>The player's move for the points scored since the last move.</summary>
        public static float CalcMove()
        {
            float move = (points - movedPoints) * Share();
            movedPoints = points;
            return move;
        }

        /// <summary>A rival's move: one share over the given number of answers.</summary>
        public static float CalcMove(float answersPerShare)
        {
            return Share() / answersPerShare;
        }

        /// <summary>How many answers a rival takes to move as far as the player does on one correct answer.</summary>
        public static float DistractorChange()
        {
            return 2.0f;
        }

        /// <summary>The path cells not yet correct: the answers the player still needs.</summary>
        public static int ExpectedMovesNeeded()
        {
            return Enumerable.Range(0, pipeGrid.CellCorrect.Length)
                .Count(i => pipeGrid.CellCorrect[i] && pipeGrid.CellState[i] != SpaceRacePipeState.Correct);
        }

        /// <summary>The share of the path the player has earned, 0 to 1.</summary>
        public static float ProggressTotal()
        {
            return pipeGrid.CorrectPathLength == 0 ? 1.0f : Math.Min(1.0f, (float)points / pipeGrid.CorrectPathLength);
        }

        /// <summary>Takes the trial's answers; the first is the correct cell.</summary>
        public static void TakeInputs(SpaceRacePipeGrid grid, SelectionNumber correctNumber, SelectionColor correctColor,
            SelectionNumber incorrectNumber0, SelectionColor incorrectColor0,
            SelectionNumber incorrectNumber1, SelectionColor incorrectColor1)
        {
            pipeGrid = grid;
            trialCorrectIndex = correctNumber == SelectionNumber.MAX ? -1 : grid.IndexOf((int)correctNumber, (int)correctColor);
        }

        /// <summary>Scores a pressed cell: a point when it is the trial's correct cell.</summary>
        public static void Score(int buttonIndex)
        {
            if (buttonIndex == trialCorrectIndex)
            {
                points++;
                trialCorrectIndex = -1;
            }
        }

        private static float Share()
        {
            return pipeGrid == null || pipeGrid.CorrectPathLength == 0 ? 0.0f : trackLength / pipeGrid.CorrectPathLength;
        }
    }
}
