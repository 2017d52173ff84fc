using System.Collections.Generic;
using System.Linq;
using LightJson;
using RALNOFEN.Mathematics;

namespace Stimuli.Pipes
{
    /// <summary>
    /// The pipes task's board: a random left-to-right path of pipes among random ones, one column per value and
    /// one row per colour. Every cell starts unrevealed; the rules live in <see cref="PipePath"/>.
    /// </summary>
    public class PipeGrid
    {
        private readonly int columns;

        public PipeType[] CorrectGrid { get; }
        public PipeType[] CurrentGrid { get; }
        public PipeState[] CellState { get; }
        public bool[] CellCorrect { get; }

        public int CorrectPathLength => CellCorrect.Count(x => x);
        public JsonArray CorrectGridJson => PipePath.ToJson(CorrectGrid.Select(x => (int)x));
        public JsonArray CellCorrectJson => PipePath.ToJson(CellCorrect);

        public PipeGrid(int numValues, int numColors)
        {
            columns = numValues;
            (int[] types, bool[] onPath) = PipePath.Generate(numValues, numColors, new System.Random(CustomRandom.Next()));
            CorrectGrid = types.Select(x => (PipeType)x).ToArray();
            CurrentGrid = (PipeType[])CorrectGrid.Clone();
            CellState = new PipeState[types.Length];
            CellCorrect = onPath;
        }

        /// <summary>The (value, colour) of a cell.</summary>
        public (int, int) SeparateIndex(int index)
        {
            return (index % columns, index / columns);
        }

        public static PipeType RotatePipe(PipeType correctType, PipeState state)
        {
            return (PipeType)PipePath.Rotate((int)correctType, (int)state);
        }

        /// <summary>True when the revealed pipes carry the flow across; the cells it flows through come out.</summary>
        public bool IsGridComplete(out List<int> flow)
        {
            return PipePath.IsComplete(columns, CorrectGrid.Select(x => (int)x).ToArray(), CurrentGrid.Select(x => (int)x).ToArray(),
                CellState.Select(x => (int)x).ToArray(), CellCorrect, out flow);
        }
    }
}
