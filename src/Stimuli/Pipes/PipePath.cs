using System;
using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace Stimuli.Pipes
{
    /// <summary>
    /// The rules the pipe grids share, on the pipe types' and states' numbers (LT, RT, RB, LB, LR, TB; Unrevealed,
    /// Rotated90, Rotated180, Rotated270, Correct). A grid has a column for each value and a row for each colour;
    /// cell index = row * columns + column. The path runs from the left edge to the right edge.
    /// </summary>
    public static class PipePath
    {
        private const int Left = 0, Right = 1, Top = 2, Bottom = 3;
        private const int LR = 4, TB = 5, TypeCount = 6;
        private const int Unrevealed = 0, Correct = 4;

        /// <summary>A random left-to-right path: each cell's correct type, and which cells are on the path.</summary>
        public static (int[] types, bool[] onPath) Generate(int columns, int rows, Random random)
        {
            var types = Enumerable.Range(0, columns * rows).Select(_ => random.Next(TypeCount)).ToArray();
            var onPath = new bool[columns * rows];
            int row = random.Next(rows);
            for (int column = 0; column < columns; column++)
            {
                int target = random.Next(rows);
                int entry = Left;
                while (row != target)
                {
                    int exit = target > row ? Bottom : Top;
                    Place(types, onPath, row * columns + column, entry, exit);
                    entry = exit == Bottom ? Top : Bottom;
                    row += target > row ? 1 : -1;
                }

                Place(types, onPath, row * columns + column, entry, Right);
            }

            return (types, onPath);
        }

        private static void Place(int[] types, bool[] onPath, int index, int from, int to)
        {
            types[index] = TypeOf(from, to);
            onPath[index] = true;
        }

        private static int TypeOf(int a, int b)
        {
            bool Has(int dir) => a == dir || b == dir;
            if (Has(Left) && Has(Right)) return LR;
            if (Has(Top) && Has(Bottom)) return TB;
            if (Has(Top)) return Has(Left) ? 0 : 1;
            return Has(Right) ? 2 : 3;
        }

        private static int[] Openings(int type)
        {
            switch (type)
            {
                case 0: return new[] { Left, Top };
                case 1: return new[] { Right, Top };
                case 2: return new[] { Right, Bottom };
                case 3: return new[] { Left, Bottom };
                case LR: return new[] { Left, Right };
                default: return new[] { Top, Bottom };
            }
        }

        /// <summary>
        /// The type shown for a cell in a state: RotatedN means N more quarter turns clockwise make it correct.
        /// </summary>
        public static int Rotate(int correctType, int state)
        {
            int turns = state == Unrevealed || state == Correct ? 0 : state;
            if (correctType >= LR)
            {
                return turns % 2 == 0 ? correctType : (correctType == LR ? TB : LR);
            }

            return ((correctType - turns) % 4 + 4) % 4;
        }

        /// <summary>
        /// Follows the revealed pipes from the path's left end; true, with the cells the flow passed, when it
        /// leaves by the right edge.
        /// </summary>
        public static bool IsComplete(int columns, int[] correct, int[] current, int[] states, bool[] onPath, out List<int> flow)
        {
            flow = null;
            int rows = current.Length / columns;
            int start = Enumerable.Range(0, rows).Select(r => r * columns).FirstOrDefault(i => onPath[i] && Openings(correct[i]).Contains(Left));
            int row = start / columns, column = 0, entry = Left;
            var visited = new List<int>();
            while (column >= 0 && column < columns && row >= 0 && row < rows)
            {
                int index = row * columns + column;
                int[] openings = Openings(current[index]);
                if (states[index] == Unrevealed || visited.Contains(index) || !openings.Contains(entry))
                {
                    return false;
                }

                visited.Add(index);
                int exit = openings[0] == entry ? openings[1] : openings[0];
                if (exit == Right && column == columns - 1)
                {
                    flow = visited;
                    return true;
                }

                column += exit == Right ? 1 : exit == Left ? -1 : 0;
                row += exit == Bottom ? 1 : exit == Top ? -1 : 0;
                entry = exit == Right ? Left : exit == Left ? Right : exit == Top ? Bottom : Top;
            }

            return false;
        }

        public static JsonArray ToJson(IEnumerable<int> values)
        {
            var array = new JsonArray();
            foreach (int value in values)
            {
                array.Add(value);
            }

            return array;
        }

        public static JsonArray ToJson(IEnumerable<bool> values)
        {
            var array = new JsonArray();
            foreach (bool value in values)
            {
                array.Add(value);
            }

            return array;
        }
    }
}
