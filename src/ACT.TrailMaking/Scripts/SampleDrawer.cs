using System.Diagnostics;
using UnityEngine;

namespace ACT.TrailMaking
{
	/// <summary>
	/// Controls a drawing image to automatically pathfind through its points over time to demonstrate the
	/// pattern being drawn.
	/// </summary>
	public class SampleDrawer
	{
		/// <summary>
		/// The error demo goes Drawing, then Waiting, then Done. Done is the normal in-order
		/// drawing.
		/// </summary>
		private enum DemoErrorState
		{
			Drawing,			// Drawing the line
			Waiting,			// Waiting
			Done,
		}

		/// <summary>
		/// Callback when point that was plotted changed (including plotting a path from last point to new point).
		/// </summary>
		public System.Action<int, int> OnPointChanged { get; set; }

		private int lastCircle = -1;
		private readonly DrawingImageClient drawingImageClient;
		private readonly CircleGrid circleGrid;
		private Stopwatch watch;
		private Vector2 lastPoint;
		private long lastTime;
		private readonly long timeBetweenPoints;
		private DemoErrorState demoErrorState;
		private readonly int numDemoPoints;
		private readonly bool demonstrateError;

		public SampleDrawer(DrawingImageClient drawingImageClient, CircleGrid circleGrid, long timeBetweenPoints, int numDemoPoints, bool demonstrateError)
		{
			// A null grid or a null circle array counts as zero circles.
			int max = circleGrid?.Circles?.Length ?? 0;
			this.drawingImageClient = drawingImageClient;
			this.circleGrid = circleGrid;
			this.timeBetweenPoints = timeBetweenPoints;
			// Capped at the circle count so Circles[lastCircle + 1] stays in range.
			this.numDemoPoints = numDemoPoints > max ? max : numDemoPoints;
			// The error demo jumps to Circles[3], so it needs at least four circles.
			this.demonstrateError = demonstrateError && max > 3;
			demoErrorState = this.demonstrateError ? DemoErrorState.Drawing : DemoErrorState.Done;
		}

		public void Reset()
		{
			watch = Stopwatch.StartNew();
			lastCircle = 0;
			// Requires at least one circle.
			lastPoint = circleGrid.Circles[0].position;
			lastTime = 0;
			demoErrorState = demonstrateError ? DemoErrorState.Drawing : DemoErrorState.Done;
		}

		/// <summary>
		/// Draws sample points on the drawing canvas
		/// </summary>
		/// <returns>Whether sample animation still in progress.</returns>
		public bool Update()
		{
			// With numDemoPoints of 0 or 1 this returns false on the first call and nothing is
			// drawn.
			if (lastCircle >= numDemoPoints - 1)
				return false;
			// Lets Update run without a prior Reset by starting the animation on the first call.
			if (watch == null || lastCircle < 0)
			{
				watch = Stopwatch.StartNew();
				lastCircle = 0;
				lastPoint = circleGrid.Circles[0].position;
				lastTime = 0;
			}
			long elapsedTime = watch.ElapsedMilliseconds;
			if (demoErrorState == DemoErrorState.Waiting)
			{
				// We were waiting after drawing the error scenario, so just do nothing
				if (elapsedTime > timeBetweenPoints * 2) // Wait twice as long for effect
				{
					// We waited long enough, so start over for real.
					demoErrorState = DemoErrorState.Done;
					// lastPoint goes back to circle 0, so the real drawing doesn't continue the
					// stroke from the fourth circle.
					watch.Restart();
					lastCircle = 0;
					lastPoint = circleGrid.Circles[0].position;
					lastTime = 0;
				}
			}
			else if (demoErrorState == DemoErrorState.Drawing)
			{
				// We are drawing the error scenario, which is jumping from 1st circle to 4th circle
				Vector2 pos = circleGrid.Circles[3].position;
				if (elapsedTime < timeBetweenPoints) // Interpolate posiiton between each circle based on time
				{
					Vector2 lastPos = circleGrid.Circles[0].position;
					float factor = Mathf.Clamp((float)elapsedTime / timeBetweenPoints, 0, 1);
					pos = Vector2.Lerp(lastPos, pos, factor);
				}
				else
				{
					// Now that we're drawn the error scenario, wait for a while, then return to drawing normally.
					demoErrorState = DemoErrorState.Waiting;
					// The Draw below still reaches the full position of the fourth circle before
					// waiting starts.
					watch.Restart();
				}
				Draw(pos);
			}
			else
			{
				// Catches up on every circle whose time has passed, so a long frame still passes
				// through each circle. Circle i is reached at i * timeBetweenPoints. With 500 ms
				// and 1250 ms elapsed, circles 1 and 2 are reached and the stroke stops halfway to
				// circle 3.
				while (lastTime < elapsedTime && lastCircle < numDemoPoints - 1)
				{
					long currentTime = (lastCircle + 1) * timeBetweenPoints;
					Vector2 pos = circleGrid.Circles[lastCircle + 1].position;
					if (currentTime > elapsedTime) // Settle for a point in-between before the timer has reached the next circle
					{
						long lastTimeInner = lastCircle * timeBetweenPoints;
						Vector2 lastPos = circleGrid.Circles[lastCircle].position;
						float factor = Mathf.Clamp((float)(elapsedTime - lastTimeInner) / timeBetweenPoints, 0, 1);
						pos = Vector2.Lerp(lastPos, pos, factor);
						// Ends the loop for this frame, because lastTime now equals elapsedTime.
						currentTime = elapsedTime;
					}
					else
					{
						lastCircle++;
					}
					Draw(pos);
					lastTime = currentTime;
				}
			}
			return true;
		}

		/// <summary>
		/// Scan all points between <see cref="lastPoint"/> and <paramref name="nextPoint"/>, and
		/// telling the drawing canvas to draw on all of them.
		/// </summary>
		private void Draw(Vector2 nextPoint)
		{
			// An unchanged point re-plots nothing and doesn't fire OnPointChanged.
			if (lastPoint != nextPoint)
			{
				// WARNING: Unity will return 0 for width/height in Awake() methods.
				float width = drawingImageClient.ImageWidth;
				float height = drawingImageClient.ImageHeight;
				// Normalised positions are scaled to image pixels. With width 200, x 0.25 is pixel
				// 50.
				int initialPosX = Mathf.RoundToInt(lastPoint.x * width);
				int initialPosY = Mathf.RoundToInt(lastPoint.y * height);
				int endPointX = Mathf.RoundToInt(nextPoint.x * width);
				int endPointY = Mathf.RoundToInt(nextPoint.y * height);
				RALNOFEN.Mathematics.BezierCurves.PlotLine(initialPosX, initialPosY, endPointX, endPointY, (x, y) =>
				{
					drawingImageClient.DrawOnImage(x, y);
					OnPointChanged?.Invoke(x, y);
				});
				// The next segment starts where this one ended, so the strokes join.
				lastPoint = nextPoint;
			}
		}
	}
}
