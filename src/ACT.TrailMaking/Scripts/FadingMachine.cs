using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;
using Vector2Int = UnityEngine.Vector2Int;

namespace ACT.TrailMaking
{
	public abstract class FadingBase
	{
		private readonly Stopwatch fadeTimer = Stopwatch.StartNew();

		private Color startColor;
		private Color endColor;
		private long fadeTime;

		public FadingBase(Color startColor, Color endColor, long fadeTime)
		{
			this.startColor = startColor;
			this.endColor = endColor;
			this.fadeTime = fadeTime;
		}

		public abstract bool IsValid { get; }

		public Color CurrentColor => Color.Lerp(startColor, endColor, (float)fadeTimer.ElapsedMilliseconds / fadeTime);

		public bool IsComplete => fadeTimer.ElapsedMilliseconds >= fadeTime;

		public long TimeRemaining => fadeTime - fadeTimer.ElapsedMilliseconds;

		public void StartNewFade(long fadeTime)
		{
			startColor = CurrentColor;
			this.fadeTime = fadeTime;
			fadeTimer.Restart();
		}

		public abstract void Apply();
	}

	/// <summary>
	/// Handles fading the color pathed on the <see cref="DrawingImageClient"/> image from one color to another.
	/// </summary>
	public class FadingPath : FadingBase
	{
		private class PositionCompare : IComparer<Vector2Int>
		{
			public int Compare(Vector2Int vec1, Vector2Int vec2)
			{
				int compareY = vec1.y.CompareTo(vec2.y);
				return compareY == 0 ? vec1.x.CompareTo(vec2.x) : compareY;
			}
		}

		private DrawingImageClient drawingImageClient;
		private readonly List<Vector2Int> path;

		public override bool IsValid => drawingImageClient != null;

		public FadingPath(DrawingImageClient drawingImageClient, List<Vector2Int> path, Color startColor, Color endColor, long fadeTime) : base(startColor, endColor, fadeTime)
		{
			this.drawingImageClient = drawingImageClient;
				this.path = new List<Vector2Int>(path);
		}

		public override void Apply()
		{
			if (IsValid)
				drawingImageClient.DrawPathOnImage(path, CurrentColor);
		}
	}

	/// <summary>
	/// Handles fading the image color from one color to another.
	/// </summary>
	public class FadingImage : FadingBase
	{
		private readonly Image image; // requires UI.Image

		public override bool IsValid => image != null;

		public FadingImage(Image image, Color startColor, Color endColor, long fadeTime) : base(startColor, endColor, fadeTime)
		{
			this.image = image;
		}

		public override void Apply()
		{
			if (!IsValid)
				return;
			image.color = CurrentColor;
		}
	}

	/// <summary>
	/// Machine used for managing multiple concurrent fades at the same time over multiple frames.
	/// </summary>
	public class FadingManager
	{
		private readonly List<FadingBase> fadingList = new List<FadingBase>();

		public void Update()
		{
			if (fadingList.Count == 0)
				return;
			fadingList.ForEach(item => item.Apply());
			fadingList.RemoveAll(item => !item.IsValid || item.IsComplete);
		}

		public void Add(FadingBase fadingBase)
		{
			fadingList.Add(fadingBase);
		}

		/// <summary>
		/// Scans all fading items to see if any of them are slower than the passed in fade time (finishes later),
		/// and if so, converts them to complete by the passed-in fade time.
		/// Used for shortening the full time it takes for all fades to complete.
		/// </summary>
		public void ApplyFasterFadeTime(long newFadeTime)
		{
			foreach (FadingBase item in fadingList)
				if (item.TimeRemaining > newFadeTime)
					item.StartNewFade(newFadeTime);
		}

		public void Clear()
		{
			fadingList.Clear();
		}
	}
}
