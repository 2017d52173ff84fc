using UnityEngine;

namespace ACT.TrailMaking
{
	/// <summary>
	/// Data type holding label and position of a circle in a grid.
	/// </summary>
	public readonly struct Circle
	{
		/// <summary>
		/// The label in the circle
		/// </summary>
		public readonly string label;

		/// <summary>
		/// The position of the circle from 0 to 1, with X and Y coordinates.
		/// </summary>
		public readonly Vector2 position;

		public Circle(string label, Vector2 position)
		{
			this.label = label;
			this.position = position;
		}

		/// <summary>
		/// Mirrors across the vertical centre line and keeps the label. For example, x 0.2 becomes
		/// 0.8.
		/// </summary>
		public Circle InvertedX => new Circle(label, new Vector2(1 - position.x, position.y));

		public Circle InvertedY => new Circle(label, new Vector2(position.x, 1 - position.y));

		public Circle InvertedXY => new Circle(label, new Vector2(1 - position.x, 1 - position.y));

		/// <summary>
		/// Maps the position into a sub-rect. With offsetX 0.25 and sizeX 0.5, x 0.25 becomes 0 and
		/// x 0.5 stays 0.5. A size of zero yields infinity or NaN.
		/// </summary>
		public Circle Rescaled(float offsetX, float sizeX, float offsetY, float sizeY)
			=> new Circle(label, new Vector2((position.x - offsetX) / sizeX, (position.y - offsetY) / sizeY));
	}
}
