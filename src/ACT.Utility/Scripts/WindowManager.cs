using System.Collections;
using UnityEngine;

namespace ACT.Utility
{
	/// <summary>
	/// Central point that helps manage all resolutions.
	/// </summary>
	internal class WindowManager : MonoBehaviour
	{
		public enum RotationSupport
		{
			Unknown,
			Supported,
			Unsupported,
		}

		/// <summary>
		/// Singleton instance.
		/// </summary>
		public static WindowManager Instance { get; private set; }

		public RotationSupport RotationSupported { get; set; }

		private bool allowFullscreen;

		private bool havePending;
		private bool pendingFullscreen;
		private bool enforcedFullscreen;
		private double lastResolutionChangeTime;

		private void Awake()
		{
			// Windows and macOS players never rotate. Non-windowed platforms, the editor included,
			// are treated as rotating. WSA players stay Unknown until PortraitModePanel probes
			// them.
			Instance = this;
			if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer)
				RotationSupported = RotationSupport.Unsupported;
			else if (!IsWindowedPlatform)
				RotationSupported = RotationSupport.Supported;
		}

		/// <summary>
		/// Whether to always switch screen to fullscreen mode.
		/// </summary>
		public bool AllowFullscreen
		{
			get { return allowFullscreen; }
			set
			{
				if (allowFullscreen == value) return;
				allowFullscreen = value;
				// On non-windowed platforms the flag is stored but the screen is left alone.
				if (!IsWindowedPlatform) return;
				SetFullscreenInternal(value);
			}
		}

		private void Update()
		{
			// Holds off enforcement for a while after the last requested change, so the switch can
			// settle before it is checked again.
			if (RALNOFEN.Utility.Epoch.Time - lastResolutionChangeTime < 500) return;
			// Reasserts the last applied mode if the screen mode drifted from it.
			FullScreenMode desiredMode = enforcedFullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
			if (Screen.fullScreenMode != desiredMode)
				SetFullscreenInternal(enforcedFullscreen);
		}

		protected void BeginCoroutine()
		{
			// Several requests collapse into one coroutine, and the last pendingFullscreen set
			// before end of frame wins.
			if (!havePending)
			{
				StartCoroutine(Apply());
				havePending = true;
			}
		}

		protected IEnumerator Apply()
		{
			enforcedFullscreen = false;
			yield return new WaitForEndOfFrame();
			if (havePending)
			{
				FullScreenMode desiredMode = pendingFullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed ;
				// NOTE: Unity has a bug where if app was going fullscreen and we stop that while
				// still in boot and we switch to windowed, the screen starts blinking between
				// resolutions wildly. We try to avoid that by performing another check prior to
				// attempting to switch to windowed.
				if (Screen.fullScreenMode != desiredMode)
					Screen.fullScreenMode = desiredMode;
				enforcedFullscreen = pendingFullscreen;
			}
			// Cleared so a later request means windowed unless it sets the flag again.
			pendingFullscreen = false;
			havePending = false;
		}

		public static bool IsWindowedPlatform
		{
			get
			{
				return Application.platform == RuntimePlatform.WindowsPlayer
				|| Application.platform == RuntimePlatform.OSXPlayer
				|| Application.platform == RuntimePlatform.WSAPlayerARM
				|| Application.platform == RuntimePlatform.WSAPlayerX64
				|| Application.platform == RuntimePlatform.WSAPlayerX86;
			}
		}

		protected void SetFullscreenInternal(bool fullscreen)
		{
			if (!IsWindowedPlatform) return;
			BeginCoroutine();
			// Setting this after BeginCoroutine still works, because Apply first reads it after
			// WaitForEndOfFrame.
			pendingFullscreen = fullscreen;
			lastResolutionChangeTime = RALNOFEN.Utility.Epoch.Time;
		}
	}
}
