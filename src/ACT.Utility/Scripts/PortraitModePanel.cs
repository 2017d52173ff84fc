/*
 * Switches the screen to portrait, or to landscape when WantPortrait is overridden, while a mode
 * panel has focus, and puts the previous orientation back when focus is lost. FocusAcquired asks
 * for the orientation, then runs WaitForPortraitCoroutine, which waits up to 500 ms for the device
 * to follow. If rotation support is still unknown, the coroutine records it on WindowManager and
 * then calls PortraitAcquired once the subclass sets AllowPortraitAcquired. Static fields share
 * the first landscape orientation seen and the last restore among all panels.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;

namespace ACT.Utility
{
	/// <summary>
	/// Mode panel that switches the screen orientation while it has focus.
	/// </summary>
	public abstract class PortraitModePanel : RALNOFEN.UI.Panels.ModePanel
	{
		private ScreenOrientation originalOrientation = ScreenOrientation.AutoRotation;
		private IEnumerator waitForPortraitCoroutine;
		private bool changedOrientation = false;
		private ScreenOrientation pendingOrientation = ScreenOrientation.Portrait;
		/// <summary>
		/// Stays AutoRotation until a landscape orientation is observed; after that it is reused
		/// whenever landscape is wanted.
		/// </summary>
		private static ScreenOrientation firstLandscapeOrientationSeen = ScreenOrientation.AutoRotation;
		private static ScreenOrientation lastRestoredOrientation = ScreenOrientation.AutoRotation;
		/// <summary>
		/// Lets a panel gaining focus in the same frame as another panel's restore pick up that
		/// restored orientation.
		/// </summary>
		private static int lastRestoreFrameCount = 0;

		protected bool AllowPortraitAcquired { get; set; }

		protected abstract void PortraitAcquired();

		/// <summary>
		/// Controls whether the panel wants portrait orientation or landscape.
		/// </summary>
		protected virtual bool WantPortrait
		{
			get { return true; }
		}

		private IEnumerator WaitForPortraitCoroutine()
		{
			WindowManager windowManager = WindowManager.Instance;
			System.Diagnostics.Stopwatch waitTime = System.Diagnostics.Stopwatch.StartNew();
			if (windowManager != null && windowManager.RotationSupported != WindowManager.RotationSupport.Unsupported)
			{
				// The 500 ms limit lets the code give up on devices that ignore the request; with
				// support still Unknown, the result then decides Supported or Unsupported.
				while (Screen.orientation != pendingOrientation && waitTime.ElapsedMilliseconds < 500)
					yield return null;
				if (windowManager.RotationSupported == WindowManager.RotationSupport.Unknown)
				{
					if (Screen.orientation != pendingOrientation)
						windowManager.RotationSupported = WindowManager.RotationSupport.Unsupported;
					else
						windowManager.RotationSupported = WindowManager.RotationSupport.Supported;
				}
			}
			while (!AllowPortraitAcquired) yield return null;
			PortraitAcquired();
			waitForPortraitCoroutine = null;
		}

		public override void FocusAcquired()
		{
			// remember the first landscape orientation seen during this session
			if (firstLandscapeOrientationSeen == ScreenOrientation.AutoRotation)
			{
				ScreenOrientation screenOrientation = Screen.orientation;
				if (screenOrientation == ScreenOrientation.LandscapeLeft || screenOrientation == ScreenOrientation.LandscapeRight)
					firstLandscapeOrientationSeen = screenOrientation;
			}
			changedOrientation = false;
			AllowPortraitAcquired = false;
			if (WantPortrait)
				pendingOrientation = ScreenOrientation.Portrait;
			else if (firstLandscapeOrientationSeen != ScreenOrientation.AutoRotation)
				pendingOrientation = firstLandscapeOrientationSeen;
			else
				pendingOrientation = ScreenOrientation.LandscapeRight;
			if (waitForPortraitCoroutine != null)
				StopCoroutine(waitForPortraitCoroutine);
			WindowManager windowManager = WindowManager.Instance;
			if (windowManager != null && windowManager.RotationSupported != WindowManager.RotationSupport.Unsupported)
			{
				// When another panel restored the orientation in this same frame,
				// Screen.orientation may not yet show it, so the value that was restored is used
				// instead.
				originalOrientation = lastRestoreFrameCount == Time.frameCount ? lastRestoredOrientation : Screen.orientation;
				Screen.orientation = pendingOrientation;
				changedOrientation = true;
			}
			waitForPortraitCoroutine = WaitForPortraitCoroutine();
			// Runs the first step at once, so the support check and the first wait happen in this
			// frame before Unity schedules the rest.
			waitForPortraitCoroutine.MoveNext();
			if (waitForPortraitCoroutine != null)
				StartCoroutine(waitForPortraitCoroutine);
		}

		public override void FocusLost()
		{
			if (changedOrientation)
			{
				Screen.orientation = originalOrientation;
				lastRestoredOrientation = originalOrientation;
				lastRestoreFrameCount = Time.frameCount;
			}
			changedOrientation = false;
		}
	}
}
