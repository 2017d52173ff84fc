using System.Collections.Generic;
using System.Linq;
using LightJson;
using LightJson.Serialization;
using RALNOFEN.Mathematics;

namespace Stimuli.Pipes
{
    /// <summary>
    /// The space race's board: as <see cref="PipeGrid"/>, but every pipe starts turned at random (the rotation
    /// it needs shows when it is revealed), and a board can be loaded from the JSON arrays a grid logs.
    /// </summary>
    public class SpaceRacePipeGrid
    {
        private readonly int columns;

        public SpaceRacePipeType[] CorrectGrid { get; }
        public SpaceRacePipeType[] CurrentGrid { get; }
        public SpaceRacePipeState[] CellState { get; }
        public bool[] CellCorrect { get; }

        public int CorrectPathLength => CellCorrect.Count(x => x);
        public JsonArray CorrectGridJson => PipePath.ToJson(CorrectGrid.Select(x => (int)x));
        public JsonArray CellCorrectJson => PipePath.ToJson(CellCorrect);

        public SpaceRacePipeGrid(int numValues, int numColors)
        {
            columns = numValues;
            var random = new System.Random(CustomRandom.Next());
            (int[] types, bool[] onPath) = PipePath.Generate(numValues, numColors, random);
            CorrectGrid = types.Select(x => (SpaceRacePipeType)x).ToArray();
            CurrentGrid = CorrectGrid.Select(x => RotatePipe(x, (SpaceRacePipeState)random.Next(1, 5))).ToArray();
            CellState = new SpaceRacePipeState[types.Length];
            CellCorrect = onPath;
        }

        /// <summary>A set board: JSON arrays of the path cells (bools), the correct and the shown pipe types.</summary>
        public SpaceRacePipeGrid(int numValues, int numColors, string cellCorrect, string correctGrid, string currentGrid)
        {
            columns = numValues;
            CellCorrect = JsonReader.Parse(cellCorrect).AsJsonArray.Select(x => x.AsBoolean).ToArray();
            CorrectGrid = JsonReader.Parse(correctGrid).AsJsonArray.Select(x => (SpaceRacePipeType)x.AsInteger).ToArray();
            CurrentGrid = JsonReader.Parse(currentGrid).AsJsonArray.Select(x => (SpaceRacePipeType)x.AsInteger).ToArray();
            CellState = new SpaceRacePipeState[numValues * numColors];
        }

        /// <summary>The (value, colour) of a cell.</summary>
        public (int, int) SeparateIndex(int index)
        {
            return (index % columns, index / columns);
        }

        public int IndexOf(int value, int color)
        {
            return color * columns + value;
        }

        public static SpaceRacePipeType RotatePipe(SpaceRacePipeType correctType, SpaceRacePipeState state)
        {
            return (SpaceRacePipeType)PipePath.Rotate((int)correctType, (int)state);
        }

        /// <summary>True when the revealed pipes carry the flow across; the cells it flows through come out.</summary>
        public bool IsGridComplete(out List<int> flow)
        {
            return PipePath.IsComplete(columns, CorrectGrid.Select(x => (int)x).ToArray(), CurrentGrid.Select(x => (int)x).ToArray(),
                CellState.Select(x => (int)x).ToArray(), CellCorrect, out flow);
        }
    }
}
