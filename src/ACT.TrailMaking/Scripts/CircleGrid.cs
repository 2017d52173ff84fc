/*
 * Stores named sets of labelled circle positions in 0-to-1 coordinates and adapts them to the
 * canvas they are drawn on. A static table of predefined grids is the source. Callers list its
 * labels with GetGridLabels, fetch a grid with GetCircleGridByLabel, then pass it through
 * FixCircleGridOrientation. That method returns a new grid, mirrored as requested and then either
 * squeezed (sample grids) or transposed (other grids whose orientation differs from the canvas).
 * The by-label dictionary is filled lazily from the table under a lock on first lookup, and
 * lookups return the shared table entries themselves.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ACT.TrailMaking
{
	/// <summary>
	/// Data type holding multiple <see cref="Circle"/> objects, as well as a label and whether the <see cref="Circle"/> collection
	/// was captured from landscape mode.
	/// </summary>
	public class CircleGrid
	{
		/// <summary>
		/// Key used by the label lookup; the table's labels need to be distinct for the lookup
		/// cache to match the table size.
		/// </summary>
		public string Label { get; private set; }

		/// <summary>
		/// Sample grids take the squeezing path in FixCircleGridOrientation instead of the
		/// transpose path, whatever their stored orientation.
		/// </summary>
		public bool IsSample { get; private set; }

		/// <summary>
		/// Orientation the positions were laid out for; compared with the canvas orientation to
		/// decide whether a non-sample grid is transposed.
		/// </summary>
		public bool IsLandscape { get; private set; }

		/// <summary>
		/// Replaced only by the constructor and ModifyCircles, but the array itself is exposed, so
		/// its elements can still be written in place, which FixCircleGridOrientation relies on
		/// when filling a fresh grid.
		/// </summary>
		public Circle[] Circles { get; private set; }

		/// <summary>
		/// Constructs a new <see cref="CircleGrid"/> with the specificed <see cref="Circle"/>, applying any specified modifications.
		/// </summary>
		public CircleGrid(string label, bool isSample, bool isLandscape, bool invertedX, bool invertedY, Circle[] circles)
		{
			Label = label;
			IsSample = isSample;
			IsLandscape = isLandscape;
			// Mirroring is applied once here at construction. Every branch builds a new array,
			// even with no flags via ToArray, so later writes into Circles do not reach the
			// caller's array.
			if (invertedX && invertedY)
				Circles = circles.Select(c => c.InvertedXY).ToArray();
			else if (invertedX)
				Circles = circles.Select(c => c.InvertedX).ToArray();
			else if (invertedY)
				Circles = circles.Select(c => c.InvertedY).ToArray();
			else
				Circles = circles.ToArray();
		}

		/// <summary>
		/// Makes a new <see cref="CircleGrid"/> instance that matches the instructions by Reitan.
		/// </summary>
		public static CircleGrid FixCircleGridOrientation(CircleGrid circleGrid, bool canvasIsLandscape, bool mirrorHorizontal, bool mirrorVertical)
		{
			// A null grid passes through as null instead of throwing.
			if (circleGrid == null)
				return null;
			// Builds the mirrored copy first, so every non-null result is a new instance and the
			// shared table entry passed in is left untouched.
			circleGrid = new CircleGrid(circleGrid.Label, circleGrid.IsSample,circleGrid.IsLandscape, mirrorHorizontal, mirrorVertical, circleGrid.Circles);
			// Kept as the result when the grid is not a sample and already matches the canvas
			// orientation.
			CircleGrid gridToUse = circleGrid;
			// Sample grids get an empty grid of equal length that the loops below fill; mirroring
			// is not repeated because the copy above already has it.
			if (circleGrid.IsSample)
			{
				// These samples were made without using Reitan's guidelines. Since we can't use the
				// same ones for both portrait and landscape for circle spacing and group spacing, we
				// will reluctantly use the ones we have, but will warp them to make it work together.
				gridToUse = new CircleGrid(circleGrid.Label, circleGrid.IsSample, circleGrid.IsLandscape, false, false, new Circle[circleGrid.Circles.Length]);
				// A landscape canvas squeezes x into the middle half, mapping 0 to 0.25 and 1 to
				// 0.75, while y is kept.
				if (canvasIsLandscape)
				{
					// We know it's already in landscape, but we will shrink it to fit the rect more nicely,
					// with all the same padding.
					for (int i = 0; i < gridToUse.Circles.Length; i++)
					{
						Circle circle = circleGrid.Circles[i];
						// Example: x 0.505 becomes 0.5 * 0.505 + 0.25 = 0.5025, and x 0.885
						// becomes 0.6925; y is unchanged.
						gridToUse.Circles[i] = new Circle(circle.label, new Vector2(0.5f * circle.position.x + 0.25f, circle.position.y));
					}
				}
				else
				{
					// We know it's already in portrait, but we will shrink it to fit the rect more nicely,
					// with all the same padding.
					for (int i = 0; i < gridToUse.Circles.Length; i++)
					{
						Circle circle = circleGrid.Circles[i];
						// A portrait canvas squeezes y instead, for example y 0.573 becomes 0.5 *
						// 0.573 + 0.25 = 0.5365, leaving x as is.
						gridToUse.Circles[i] = new Circle(circle.label, new Vector2(circle.position.x, 0.5f * circle.position.y + 0.25f));
					}
				}
			}
			else if (canvasIsLandscape != circleGrid.IsLandscape)
			{
				// We know our layout was done correctly, so all we have to do is transpose it correctly.
				gridToUse = new CircleGrid(circleGrid.Label, circleGrid.IsSample, !circleGrid.IsLandscape, false, false, new Circle[circleGrid.Circles.Length]);
				// A non-sample grid in the other orientation is rotated a quarter turn by swapping
				// the axes and flipping the old x. The new grid's IsLandscape is inverted to match
				// the canvas.
				for (int i = 0; i < gridToUse.Circles.Length; i++)
				{
					Circle circle = circleGrid.Circles[i];
					// Example: (0.715, 0.567) becomes (0.567, 1 - 0.715) = (0.567, 0.285); values
					// stay within 0 to 1 when the inputs do.
					gridToUse.Circles[i] = new Circle(circle.label, new Vector2(circle.position.y, 1 - circle.position.x));
				}
			}
			// Always a new grid for non-null input, either the mirrored copy or one of the rebuilt
			// grids.
			return gridToUse;
		}

		/// <summary>
		/// Replaces the array with the modifier's results in the same order. On a grid from
		/// GetCircleGridByLabel this changes the shared table entry for every later caller.
		/// </summary>
		public void ModifyCircles(System.Func<Circle, Circle> modifier) => Circles = Circles.Select(modifier).ToArray();

		/// <summary>
		/// Table order sets the order GetGridLabels yields. The positional arguments after isSample
		/// are isLandscape, invertedX and invertedY, so each entry's own mirroring is baked in when
		/// the table is created, separately from any mirroring later requested in
		/// FixCircleGridOrientation.
		/// </summary>
		public static readonly CircleGrid[] hardcodedCircleGrids = new[] { new CircleGrid(									// Part A Sample
				"Part A - SAMPLE", isSample: true, true, false, true, new Circle[] {
				new Circle("1", new Vector2(0.505f, 0.573f)),
				new Circle("2", new Vector2(0.719f, 0.167f)),
				new Circle("3", new Vector2(0.885f, 0.567f)),
				new Circle("4", new Vector2(0.701f, 0.463f)),
				new Circle("5", new Vector2(0.737f, 0.801f)),
				new Circle("6", new Vector2(0.165f, 0.805f)),
				new Circle("7", new Vector2(0.147f, 0.335f)),
				new Circle("8", new Vector2(0.439f, 0.289f)),
				}
			),

			new CircleGrid(																	// Part A
				"Part A", isSample: false, false, false, true, new Circle[] {
				new Circle("1", new Vector2(0.715f, 0.567f)),
				new Circle("2", new Vector2(0.490f, 0.674f)),
				new Circle("3", new Vector2(0.775f, 0.730f)),
				new Circle("4", new Vector2(0.766f, 0.368f)),
				new Circle("5", new Vector2(0.434f, 0.390f)),
				new Circle("6", new Vector2(0.610f, 0.475f)),
				new Circle("7", new Vector2(0.420f, 0.566f)),
				new Circle("8", new Vector2(0.270f, 0.706f)),
				new Circle("9", new Vector2(0.313f, 0.817f)),
				new Circle("10", new Vector2(0.391f, 0.695f)),
				new Circle("11", new Vector2(0.647f, 0.842f)),
				new Circle("12", new Vector2(0.158f, 0.871f)),
				new Circle("13", new Vector2(0.262f, 0.472f)),
				new Circle("14", new Vector2(0.148f, 0.598f)),
				new Circle("15", new Vector2(0.130f, 0.111f)),
				new Circle("16", new Vector2(0.273f, 0.259f)),
				new Circle("17", new Vector2(0.556f, 0.095f)),
				new Circle("18", new Vector2(0.509f, 0.294f)),
				new Circle("19", new Vector2(0.808f, 0.182f)),
				new Circle("20", new Vector2(0.648f, 0.172f)),
				new Circle("21", new Vector2(0.890f, 0.096f)),
				new Circle("22", new Vector2(0.895f, 0.362f)),
				new Circle("23", new Vector2(0.909f, 0.873f)),
				new Circle("24", new Vector2(0.843f, 0.546f)),
				new Circle("25", new Vector2(0.802f, 0.845f)),
				}
			),

			new CircleGrid(									// Part B Sample
				"Part B - SAMPLE", isSample: true, true, false, true, new Circle[] {
				new Circle("1", new Vector2(0.455f, 0.629f)),
				new Circle("A", new Vector2(0.705f, 0.171f)),
				new Circle("2", new Vector2(0.887f, 0.575f)),
				new Circle("B", new Vector2(0.675f, 0.487f)),
				new Circle("3", new Vector2(0.735f, 0.837f)),
				new Circle("C", new Vector2(0.179f, 0.795f)),
				new Circle("4", new Vector2(0.103f, 0.223f)),
				new Circle("D", new Vector2(0.411f, 0.231f)),
				}
			),

			new CircleGrid( // Part B
				"Part B", isSample: false, false, false, true, new Circle[] {
				new Circle("1", new Vector2(0.528f, 0.438f)),
				new Circle("A", new Vector2(0.704f, 0.687f)),
				new Circle("2", new Vector2(0.315f, 0.748f)),
				new Circle("B", new Vector2(0.460f, 0.213f)),
				new Circle("3", new Vector2(0.463f, 0.333f)),
				new Circle("C", new Vector2(0.664f, 0.537f)),
				new Circle("4", new Vector2(0.563f, 0.194f)),
				new Circle("D", new Vector2(0.797f, 0.159f)),
				new Circle("5", new Vector2(0.793f, 0.472f)),
				new Circle("E", new Vector2(0.821f, 0.810f)),
				new Circle("6", new Vector2(0.459f, 0.776f)),
				new Circle("F", new Vector2(0.231f, 0.834f)),
				new Circle("7", new Vector2(0.347f, 0.423f)),
				new Circle("G", new Vector2(0.235f, 0.612f)),
				new Circle("8", new Vector2(0.189f, 0.165f)),
				new Circle("H", new Vector2(0.256f, 0.492f)),
				new Circle("9", new Vector2(0.335f, 0.166f)),
				new Circle("I", new Vector2(0.661f, 0.156f)),
				new Circle("10", new Vector2(0.904f, 0.099f)),
				new Circle("J", new Vector2(0.872f, 0.690f)),
				new Circle("11", new Vector2(0.892f, 0.873f)),
				new Circle("K", new Vector2(0.147f, 0.872f)),
				new Circle("12", new Vector2(0.134f, 0.573f)),
				new Circle("L", new Vector2(0.195f, 0.773f)),
				new Circle("13", new Vector2(0.132f, 0.112f)),
				}
			),

			new CircleGrid(									// Part A Sample v2
				"Part A - SAMPLE v2", isSample: true, true, false, false, new Circle[] {
				new Circle("1", new Vector2(0.542f, 0.398f)),
				new Circle("2", new Vector2(0.632f, 0.772f)),
				new Circle("3", new Vector2(0.854f, 0.548f)),
				new Circle("4", new Vector2(0.719f, 0.434f)),
				new Circle("5", new Vector2(0.783f, 0.134f)),
				new Circle("6", new Vector2(0.206f, 0.211f)),
				new Circle("7", new Vector2(0.104f, 0.586f)),
				new Circle("8", new Vector2(0.387f, 0.604f)),
				}
			),

			new CircleGrid(																	// Part A v2
				"Part A v2", isSample: false, true, false, false, new Circle[] {
				new Circle("1", new Vector2(0.715f, 0.616f)),
				new Circle("2", new Vector2(0.832f, 0.471f)),
				new Circle("3", new Vector2(0.83f, 0.716f)),
				new Circle("4", new Vector2(0.375f, 0.732f)),
				new Circle("5", new Vector2(0.487f, 0.453f)),
				new Circle("6", new Vector2(0.585f, 0.587f)),
				new Circle("7", new Vector2(0.647f, 0.405f)),
				new Circle("8", new Vector2(0.82f, 0.187f)),
				new Circle("9", new Vector2(0.911f, 0.232f)),
				new Circle("10", new Vector2(0.821f, 0.345f)),
				new Circle("11", new Vector2(0.932f, 0.461f)),
				new Circle("12", new Vector2(0.932f, 0.076f)),
				new Circle("13", new Vector2(0.521f, 0.141f)),
				new Circle("14", new Vector2(0.617f, 0.054f)),
				new Circle("15", new Vector2(0.120f, 0.061f)),
				new Circle("16", new Vector2(0.269f, 0.166f)),
				new Circle("17", new Vector2(0.057f, 0.327f)),
				new Circle("18", new Vector2(0.283f, 0.395f)),
				new Circle("19", new Vector2(0.212f, 0.637f)),
				new Circle("20", new Vector2(0.198f, 0.452f)),
				new Circle("21", new Vector2(0.040f, 0.520f)),
				new Circle("22", new Vector2(0.145f, 0.907f)),
				new Circle("23", new Vector2(0.911f, 0.945f)),
				new Circle("24", new Vector2(0.509f, 0.826f)),
				new Circle("25", new Vector2(0.933f, 0.795f)),
				}
			),

			new CircleGrid(									// Part B Sample v2
				"Part B - SAMPLE v2", isSample: true, true, false, false, new Circle[] {
				new Circle("1", new Vector2(0.542f, 0.398f)),
				new Circle("A", new Vector2(0.632f, 0.772f)),
				new Circle("2", new Vector2(0.854f, 0.548f)),
				new Circle("B", new Vector2(0.719f, 0.434f)),
				new Circle("3", new Vector2(0.783f, 0.134f)),
				new Circle("C", new Vector2(0.206f, 0.211f)),
				new Circle("4", new Vector2(0.104f, 0.586f)),
				new Circle("D", new Vector2(0.387f, 0.604f)),
				}
			),

			new CircleGrid(	// Part B v2
				"Part B v2", isSample: false, true, false, false, new Circle[] {
				new Circle("1", new Vector2(0.438f, 0.507f)),
				new Circle("A", new Vector2(0.743f, 0.703f)),
				new Circle("2", new Vector2(0.715f, 0.364f)),
				new Circle("B", new Vector2(0.186f, 0.462f)),
				new Circle("3", new Vector2(0.305f, 0.568f)),
				new Circle("C", new Vector2(0.516f, 0.704f)),
				new Circle("4", new Vector2(0.139f, 0.701f)),
				new Circle("D", new Vector2(0.149f, 0.845f)),
				new Circle("5", new Vector2(0.583f, 0.844f)),
				new Circle("E", new Vector2(0.821f, 0.782f)),
				new Circle("6", new Vector2(0.798f, 0.538f)),
				new Circle("F", new Vector2(0.885f, 0.302f)),
				new Circle("7", new Vector2(0.446f, 0.234f)),
				new Circle("G", new Vector2(0.567f, 0.157f)),
				new Circle("8", new Vector2(0.059f, 0.122f)),
				new Circle("H", new Vector2(0.272f, 0.268f)),
				new Circle("9", new Vector2(0.127f, 0.277f)),
				new Circle("I", new Vector2(0.047f, 0.619f)),
				new Circle("10", new Vector2(0.056f, 0.927f)),
				new Circle("J", new Vector2(0.680f, 0.876f)),
				new Circle("11", new Vector2(0.910f, 0.923f)),
				new Circle("K", new Vector2(0.936f, 0.073f)),
				new Circle("12", new Vector2(0.487f, 0.057f)),
				new Circle("L", new Vector2(0.748f, 0.171f)),
				new Circle("13", new Vector2(0.833f, 0.167f)),
				}
			),
		};

		/// <summary>
		/// Starts empty and is filled on first lookup; it holds the same instances as the table,
		/// not copies.
		/// </summary>
		private static readonly Dictionary<string, CircleGrid> hardcodedCircleGridByLabel = new Dictionary<string, CircleGrid>();

		public static IEnumerable<string> GetGridLabels()
		{
			// Lazy iterator over the table, yielding labels in table order each time it is
			// enumerated.
			for (int i = 0; i < hardcodedCircleGrids.Length; i++)
				yield return hardcodedCircleGrids[i].Label;
		}

		public static CircleGrid GetCircleGridByLabel(string label)
		{
			// Null or empty labels return null before the cache is touched.
			if (string.IsNullOrEmpty(label))
				return null;
			// The lock makes the fill a single step for concurrent first callers; the read below
			// happens after the lock is released.
			lock (hardcodedCircleGridByLabel)
			{
				// The count check doubles as the "already filled" flag. If two entries shared a
				// label, the later one would overwrite the earlier, the count would stay short,
				// and the dictionary would be rebuilt on every call.
				if (hardcodedCircleGridByLabel.Count != hardcodedCircleGrids.Length)
				{
					hardcodedCircleGridByLabel.Clear();
					foreach (CircleGrid circleGrid in hardcodedCircleGrids)
						hardcodedCircleGridByLabel[circleGrid.Label] = circleGrid;
				}
			}
			// An unknown label makes the indexer throw KeyNotFoundException rather than return
			// null.
			return hardcodedCircleGridByLabel[label];
		}
	}
}
