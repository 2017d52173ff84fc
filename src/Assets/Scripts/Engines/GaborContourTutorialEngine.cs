/*
 * Runs a tutorial for a contour-finding task. It first shows a guide slide with the contour drawn
 * as an image and Gabor patches laid along it, then runs trials in which a fixation step is
 * followed by a grid of target and distractor Gabors, and the user clicks inside the contour's
 * bounds. The taskState field decides what Update's timer checks and what a pointer click does.
 * BeginTask must run first, because it sets stageInfo and the log that every later step reads.
 * Trials repeat until seven clicks land inside the bounds; then the end screen and fanfare show,
 * and the battery advances two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LightJson;

using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.MonoUtility;
using RALNOFEN.MonoUtility.Interpolation;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;

using Stimuli;
using RALNOFEN.Utility;

namespace Vision
{
	public partial class GaborContourTutorialEngine : GaborGridTask, IPointerClickHandler
	{
		[Header("UI Elements")]
		[SerializeField] GameObject explanationRoot;
		[SerializeField] RectTransform explanationContourGaborContainer;
		[SerializeField] Button quitButton;
		[SerializeField] GameObject endContainer;

		/// <summary>
		/// Set only in BeginTask; later code reads its FadeInTime, AutoAdvanceGuide and Contour.
		/// </summary>
		Stimuli.GaborContourTutorialStageInfo stageInfo;
		RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;
		/// <summary>
		/// Number of Gabors placed along the guide contour; also logged as the inducer count and
		/// used in the logged perimeter.
		/// </summary>
		const int CONTOUR_GABOR_COUNT = 26;
		const int MAX_GABOR_COUNT = 300;
		/// <summary>
		/// StartTask sets this to -1, so the first NextTrial makes the first logged trial 0.
		/// </summary>
		int currentTrial;
		int correctCount;
		/// <summary>
		/// Only clicks inside the bounds count toward this; misses and timeouts just add more
		/// trials.
		/// </summary>
		const int TOTAL_CORRECT_TRIALS = 7;
		/// <summary>
		/// A Time.time deadline checked in Update; float.MaxValue means the guide slide never times
		/// out.
		/// </summary>
		float timeOutTime;
		const float RESPONSE_WINDOW_DURATION = 20.0f;
		/// <summary>
		/// Epoch time after the stimulus transition plus correctThresholdInSeconds; logged next to
		/// endTime.
		/// </summary>
		double presentationTime;

		protected override int GaborPixelSize { get { return 64; } }

		/// <summary>
		/// Contrast that every target and distractor fades up to over stageInfo.FadeInTime.
		/// </summary>
		protected virtual float TargetContrast
		{
			get
			{
				return 0.75f;
			}
		}

		protected override int EXCLUSION_BUFFER_CELL_COUNT { get { return 4; } }
		protected override int OVERLAP_FACTOR { get { return 16; } }

		void Awake()
		{
			quitButton.onClick.AddListener(QuitTaskClick);
			// When global player data is locked, the user cannot quit this task.
			if (PlayerData.GlobalData.IsLocked)
			{
				quitButton.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Entry point: stores the stage and script context, opens a log seeded with both
		/// serialized, then starts the guide slide.
		/// </summary>
		public void BeginTask(Stimuli.GaborContourTutorialStageInfo baseStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
		{
			stageInfo = baseStageInfo;
			this.scriptContext = scriptContext;
			contourLog = LogManager.CreateGeneralLog("ContourLog", baseStageInfo.Serialize(), scriptContext.Serialize(), null);
			StartCoroutine(ShowGuide());
		}

		protected override float DefaultContrast
		{
			get
			{
				return 0.0f;
			}
		}

		protected override float DefaultOffset
		{
			get
			{
				// Unity's integer Random.Range excludes its upper bound, so this yields 0 or 1,
				// giving an offset of 0.0 or 0.5, drawn again on each read.
				return Random.Range(0, 2) / 2.0f;
			}
		}

		/// <summary>
		/// Adds a contrast fade and records the Gabor as a target, so that it is logged, reset
		/// after the transition and kept at full contrast during feedback.
		/// </summary>
		protected override void FinalizeGabor(Gabor gabor, bool target)
		{
			base.FinalizeGabor(gabor, target);
			gabor.LerpHandler.Activate((float)stageInfo.FadeInTime, new LerpStimulusContrast(TargetContrast, float.NaN));
			targetInducerList.Add(gabor);
		}

		protected override void FinalizeDistractor(Distractor distractor, bool isStatic)
		{
			base.FinalizeDistractor(distractor, isStatic);
			distractor.LerpHandler.Activate((float)stageInfo.FadeInTime, new LerpStimulusContrast(TargetContrast, float.NaN));
			distractorInducerList.Add(distractor);
		}

		protected override float DefaultSpatialFrequency
		{
			get
			{
				return 2.5f;
			}
		}

		/// <summary>
		/// Builds the guide slide: a square contour image with 26 Gabors spaced along the first
		/// sub-contour, each blinking through its own lerp channel.
		/// </summary>
		private System.Collections.IEnumerator ShowGuide()
		{
			// Removes anything left from an earlier showing of the slide.
			foreach (Transform child in explanationContourGaborContainer.transform)
			{
				GameObject.Destroy(child.gameObject);
			}

			explanationRoot.SetActive(true);
			taskState = TaskState.ExplanationSlide;
			// With auto-advance, Update starts the task after 20 seconds; otherwise only a click
			// inside the contour bounds starts it.
			if (stageInfo.AutoAdvanceGuide)
			{
				timeOutTime = Time.time + RESPONSE_WINDOW_DURATION;
			}
			else
			{
				timeOutTime = float.MaxValue;
			}

			//Must create grid before the contour because height/width is needed
			yield return null;
			CalculateGrid();
			// The contour is created after CalculateGrid, because its size depends on the grid's
			// screen values.
			contour = GaborContourTaskEngine.CreateContour(stageInfo.Contour);

			//Create Image for contour
			GameObject imageGameObject = new GameObject("ContourImage");
			RectTransform imageRectTransform = imageGameObject.AddComponent<RectTransform>();
			imageRectTransform.SetParent(explanationContourGaborContainer.transform);
			imageRectTransform.anchorMin = new Vector2(0.0f, 0.0f);
			imageRectTransform.anchorMax = new Vector2(1.0f, 1.0f);
			imageRectTransform.localPosition = new Vector2(0.0f, 0.0f);
			imageRectTransform.localScale = Vector3.one;
			// The rect stretches to the container, so its width is used for both sides and the
			// sprite is square.
			float contourImageDim = imageRectTransform.rect.width;
			Image contourImage = imageGameObject.AddComponent<Image>();
			contourImage.sprite = GetContourImage((int)contourImageDim, (int)contourImageDim, Color.black, Color.clear);
			LerpGameObjectChannel contourImageLerpChannel = imageGameObject.AddComponent<LerpGameObjectChannel>();
			// Differs from the Gabors' channel at the end of the loop only in its second argument,
			// Mathf.PI versus 0.
			contourImageLerpChannel.Activate(1000.0f, null, new OscillateImageAlpha(3.0f, Mathf.PI), null, null);

			// Centred on the screen and as large as the image; both the guide-slide click and
			// every trial click are hit-tested against these bounds.
			contourBounds = new Bounds(new Vector2(screenWidth / 2, screenHeight / 2),
									   new Vector2(contourImageDim, contourImageDim));

			// Parameter steps of 1/26 give t = 0, 1/26, … 25/26, so 1.0 is never sampled and a
			// closed contour's start point is not placed twice.
			const float precision = 1.0f / CONTOUR_GABOR_COUNT;
			ISubContour subContour = contour.GetSubContour(0);
			float gaborSpacing = GaborPixelSize * minScreenRatio;
			// Contour positions span -1 to 1 (GetContourImage maps them with (p+1)/2), so scaling
			// by half the image width gives pixel offsets from the centre.
			float contourSizeConstraint = (contourImageDim / 2.0f) * maxScreenRatio;
			for (int i = 0; i < CONTOUR_GABOR_COUNT; ++i)
			{
				float index = i * precision;
				Vector2 tangent = subContour.GetTangent(index);
				Vector2 position = subContour.GetPosition(index) * contourSizeConstraint;

				// For a unit tangent this gives 0 to 1 and is negated when x is at least 0: (0,1)
				// gives 0, (1,0) gives -0.5, and (-1,0) gives 0.5.
				float orientation = (float)(System.Math.Acos(tangent.y) / System.Math.PI);
				if (tangent.x >= 0)
				{
					orientation = -orientation;
				}

				Gabor gabor = SpawnGabor(explanationContourGaborContainer);
				// Guide Gabors use contrast 0.5, not TargetContrast, and are flagged as targets.
				InitializeGabor(gabor, 0.5f, orientation, DefaultOffset, DefaultSpatialFrequency, true);

				gabor.RectTransform.anchorMin = new Vector2(0.5f, 0.5f);
				gabor.RectTransform.anchorMax = new Vector2(0.5f, 0.5f);
				gabor.RectTransform.sizeDelta = new Vector2(gaborSpacing, gaborSpacing);
				gabor.RectTransform.pivot = new Vector2(0.5f, 0.5f);
				SetScreenPosition(gabor.gameObject, position);
				LerpGameObjectChannel gaborLerpChannel = gabor.gameObject.AddComponent<LerpGameObjectChannel>();
				gaborLerpChannel.Activate(1000.0f, null, new OscillateImageAlpha(3.0f, 0.0f), null, null);
			}
			// Moves the contour image last among its siblings so it draws over the Gabors.
			imageRectTransform.SetAsLastSibling();
		}

		/// <summary>
		/// Clears any stimuli, hides the end screen and waits; neither Update nor clicks act in
		/// WaitToStart.
		/// </summary>
		public override void FocusAcquired()
		{
			base.FocusAcquired();

			targetInducerList.Clear();
			distractorInducerList.Clear();

			ClearGabors();
			endContainer.SetActive(false);
			taskState = TaskState.WaitToStart;
		}

		public override void FocusLost()
		{
			targetInducerList.Clear();
			distractorInducerList.Clear();

			ClearGabors();

			// After this, a response or timeout has no log to write to until BeginTask opens a new
			// one.
			contourLog = null;

			base.FocusLost();
		}

		/// <summary>
		/// Clears the guide slide and resets counters; NextTrial then raises the trial index from
		/// -1 to 0.
		/// </summary>
		private void StartTask()
		{
			foreach (Transform child in explanationContourGaborContainer.transform)
			{
				GameObject.Destroy(child.gameObject);
			}
			explanationRoot.SetActive(false);
			currentTrial = -1;
			correctCount = 0;
			NextTrial();
		}

		private void QuitTask()
		{
			taskState = TaskState.Done; //Do before stopping coroutines
			// Also cancels any pending next-trial or stage-advance coroutine, so no new trial
			// starts after quitting.
			StopAllCoroutines();
			targetInducerList.Clear();
			distractorInducerList.Clear();
			ClearGabors();
			BatteryManager.AbortBattery();
		}

		private void QuitTaskClick()
		{
			// Asks for confirmation first; only a Yes answer quits and aborts the battery.
			ModalDialog.ShowSimpleModal(
				ModalDialog.Mode.YesNo, "Quit Task",
				"Are you sure you want to quit the contour test?",
				response =>
				{
					switch (response)
					{
						case ModalDialog.Response.Yes: QuitTask(); break;
						case ModalDialog.Response.No: break;
						default: Debug.LogError("Unexpected ModalDialog.Response: " + response); break;
					}
					return;
				});
		}

		private void GenerateGabors()
		{
			StartCoroutine(StartAfterDelay());
		}

		/// <summary>
		/// Records the stimulus's world position from its RectTransform together with its Gabor
		/// parameters and the set label.
		/// </summary>
		private static JsonValue TranslateGaborRecord(VisualStimulus gabor, string set)
		{
			return new JsonObject
			{
				["id"] = gabor.Id,
				["set"] = set,
				["x"] = gabor.RectTransform.position.x,
				["y"] = gabor.RectTransform.position.y,
				["spatialFrequency"] = gabor.SpatialFrequency,
				["contrast"] = gabor.Contrast,
				["orientation"] = gabor.Orientation,
				["offset"] = gabor.Offset
			};
		}

		/// <summary>
		/// Waits one second, runs a two-second fixation, builds the grid, then transitions it in.
		/// </summary>
		IEnumerator StartAfterDelay()
		{
			yield return new WaitForSeconds(1.0f);
			FixationTask.Control.SetDuration(2.0f);
			// The focus subscription is dropped for the fixation and restored before the
			// transition.
			UnsubscribeFocus();
			yield return FixationTask.Control.StartTask();

			// Walks the request list from last to first; a request whose Target has a value goes
			// through FinalizeGabor, and any other through FinalizeDistractor.
			for (int i = GABOR_REQUEST_LIST.Length - 1; i >= 0; i--)
			{
				if (GABOR_REQUEST_LIST[i].Target.HasValue) CreateGabor(GABOR_REQUEST_LIST[i], FinalizeGabor);
				else CreateGabor(GABOR_REQUEST_LIST[i], FinalizeDistractor);
			}

			SubscribeFocus();
			TimingManager.Control.RequestTransitionIn(TimingManager.TimeResolution.NextFrame);
			yield return TimingManager.Control.Transition();

			// Reset runs after the transition, once every stimulus has been created.
			targetInducerList.ForEach(x => x.LerpHandler.Reset());
			distractorInducerList.ForEach(x => x.LerpHandler.Reset());
			presentationTime = Epoch.Time + correctThresholdInSeconds;
		}

		private JsonArray GetGaborLog()
		{
			// Targets are listed first with the set "Contour", then distractors with "Distractor".
			return new JsonArray(targetInducerList.Select(x => TranslateGaborRecord(x, "Contour")).Concat(
					distractorInducerList.Select(x => TranslateGaborRecord(x, "Distractor"))
				));
		}

		private void NextTrial()
		{
			currentTrial++;

			// Completion is checked before clearing, since TaskComplete does its own cleanup.
			if (correctCount >= TOTAL_CORRECT_TRIALS)
			{
				TaskComplete();
				return;
			}

			targetInducerList.Clear();
			distractorInducerList.Clear();

			ClearGabors();
			// The user has 20 seconds to respond before Update calls TimeOut.
			timeOutTime = Time.time + RESPONSE_WINDOW_DURATION;
			taskState = TaskState.Showing;
			GenerateGabors();
		}

		private void TaskComplete()
		{
			targetInducerList.Clear();
			distractorInducerList.Clear();
			ClearGabors();

			taskState = TaskState.Done;
			StaticIdManager.Reset();

			endContainer.SetActive(true);
			feedbackPlayer.PlayStream(Fanfare.LevelCompleteFanfare().stream);
			// The battery stage advances two seconds after the fanfare starts.
			StartCoroutine(ProgressAfterDelay());
		}

		private IEnumerator ProgressAfterDelay()
		{
			yield return new WaitForSeconds(2.0f);
			BatteryManager.AdvanceBatteryStage();
		}

		/// <summary>
		/// Only the guide slide and the showing state have deadlines; the other states wait for
		/// clicks or coroutines.
		/// </summary>
		private void Update()
		{
			switch (taskState)
			{
				case TaskState.ExplanationSlide:
					{
						if (Time.time > timeOutTime)
						{
							StartTask();
						}
						break;
					}
				case TaskState.WaitToStart: break;
				case TaskState.Showing:
					{
						if (Time.time > timeOutTime)
						{
							TimeOut();
						}
						break;
					}
				case TaskState.Feedback: break; //do nothing
				case TaskState.Done: break;     //do nothing	
				default: Debug.LogError("Unexpected TaskState: " + taskState); break;
			}
		}

		private void LogContour(ContourInteraction interaction, Vector2 pressPosition, Medal medal)
		{
			// A product of two constants, 26 × 16 = 416, not a measured length.
			float perimeter = CONTOUR_GABOR_COUNT * OVERLAP_FACTOR;
			contourLog.LogJsonObject(new JsonObject
			{
				{ "trial", currentTrial },
				{ "shape", contour.ContourClass.ToString() },
				{ "inducers", CONTOUR_GABOR_COUNT },
				{ "orientationJitter", 0.0 },
				{ "spatialJitter", 0.0 },
				{ "orientation", 0.0 },
				{ "x", contourBounds.min.x },
				{ "y", contourBounds.min.y },
				{ "w", contourBounds.size.x },
				{ "h", contourBounds.size.y },
				{ "perimeter", perimeter },
				{ "interaction", interaction.ToString() },
				{ "pressX", pressPosition.x },
				{ "pressY", pressPosition.y },
				{ "medal", medal.ToString() },
				{ "presentationTime", presentationTime },
				{ "endTime", Epoch.Time },
				{ "distractor", new JsonObject() },
				{ "gabors", GetGaborLog() }
			});
		}

		/// <summary>
		/// Switching to Feedback first stops further clicks and keeps Update from timing the trial
		/// out.
		/// </summary>
		private void HandleResponse(Vector2 position)
		{
			taskState = TaskState.Feedback;

			ContourInteraction contourInteraction;
			Medal medal;
			GameObject prefab;
			if (contourBounds.Contains(position))
			{
				contourInteraction = ContourInteraction.Target;
				medal = Medal.Gold;
				// The tone uses correctCount before the increment, so the first hit plays with 0,
				// the second with 1, and so on.
				feedbackPlayer.PlayStream(new HarmonicComplex(correctCount, NoteProgression.Arpeggio, 1, 2, 0.2).stream);
				correctCount++;
				prefab = goldCoin;
			}
			else
			{
				contourInteraction = ContourInteraction.Field;
				medal = Medal.Miss;
				feedbackPlayer.PlayStream(new FeedbackChords(false, correctCount, NoteProgression.Arpeggio, 0, 2).stream);
				prefab = xMark;
			}

			GameObject medalObject = GameObject.Instantiate(prefab, feedbackContainer);
			if (medalObject != null)
			{
				medalObject.transform.localScale = Vector3.one;
				SetScreenPosition(medalObject, position);

				// With linear rendering, the coin's velocity is scaled to a quarter.
				if (IsLinearRendering)
				{
					Coin coinMonoBehaviour = medalObject.GetComponent<Coin>();
					if (coinMonoBehaviour != null)
					{
						coinMonoBehaviour.SetVelocityScale(0.25f);
					}
				}
			}

			LogContour(contourInteraction, position, medal);
			// Distractors dim to 0.1 contrast over 0.25 s while the targets keep their contrast,
			// which leaves the contour visible during feedback.
			foreach (VisualStimulus stim in distractorInducerList)
			{
				stim.LerpHandler.Activate(0.25f, new LerpStimulusContrast(0.1f, float.NaN));
			}

			StartCoroutine(DelayLaunchOfNextTrial());
		}

		/// <summary>
		/// On the guide slide, a click starts the task only if it falls inside the contour bounds;
		/// clicks elsewhere are ignored.
		/// </summary>
		private void HandleReadyResponse(Vector2 position)
		{
			if (contourBounds.Contains(position))
			{
				StartTask();
			}
		}

		private void TimeOut()
		{
			taskState = TaskState.Feedback;
			// A timeout is logged with a zero press position and a Miss medal.
			LogContour(ContourInteraction.TimedOut, Vector2.zero, Medal.Miss);
			feedbackPlayer.PlayStream(new FeedbackChords(false, correctCount, NoteProgression.Scale, 0, 3).stream);
			foreach (VisualStimulus stim in distractorInducerList)
			{
				stim.LerpHandler.Activate(0.25f, new LerpStimulusContrast(0.1f, float.NaN));
			}
			StartCoroutine(DelayLaunchOfNextTrial());
		}

		private IEnumerator DelayLaunchOfNextTrial()
		{
			yield return new WaitForSeconds(1.0f);
			NextTrial();
		}

		private void SetContourBounds(in GridLocation centerCell, int cellRadius)
		{
			contourBounds = GetBoxBounds(centerCell, cellRadius, cellRadius);
		}

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			RectTransform rectTransform = gameObject.transform as RectTransform;
			Vector2 position;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, Camera.main, out position);

			// The local point is shifted by rect.min so that the origin is the rect's bottom-left
			// corner, matching the screen-centred contourBounds.
			eventData.position = position - rectTransform.rect.min;
			switch (taskState)
			{
				case TaskState.ExplanationSlide: HandleReadyResponse(eventData.position); break;
				case TaskState.Showing: HandleResponse(eventData.position); break;
				case TaskState.WaitToStart: break;//nothing happens
				case TaskState.Feedback: break;//nothing happens
				case TaskState.Done: break;    //nothing happens
				default: Debug.LogError("Unexpected TaskState: " + taskState); break;
			}
		}

		private void DurationEditEnded(InputField inputField)
		{
			// An empty entry or a value below 1 is replaced with "30".
			if (string.IsNullOrEmpty(inputField.text))
			{
				inputField.text = "30";
			}
			if (int.Parse(inputField.text) < 1)
			{
				inputField.text = "30";
			}
		}

		/// <summary>
		/// Fills a transparent texture, then samples 64 points per sub-contour and draws each one
		/// as a closed or open cubic spline in contourColor.
		/// </summary>
		private Sprite GetContourImage(int w, int h, Color contourColor, Color bgColor)
		{
			Texture2D imageTexture = new Texture2D(w, h, TextureFormat.RGBA32, false);
			Color[] pixels = imageTexture.GetPixels();
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = bgColor;
			}
			imageTexture.SetPixels(pixels);
			imageTexture.Apply();

			const float precision = 1.0f / 64;
			int[] xIndices = new int[64];
			int[] yIndices = new int[64];

			foreach (ISubContour subContour in contour.GetSubContours())
			{
				for (int i = 0; i < 64; ++i)
				{
					float t = i * precision;
					var tangent = (subContour.GetPosition(t) + new Vector2(1, 1)) / 2; //Move into Unity Image space

					// Maps -1..1 to pixels and clamps: with w = 200, x = -1 gives 0, x = 0 gives
					// 100, and x = 1 gives 200, which is clamped to 199.
					xIndices[i] = GeneralMath.Clamp((int)System.Math.Round(w * tangent.x), 0, w - 1);
					yIndices[i] = GeneralMath.Clamp((int)System.Math.Round(h * tangent.y), 0, h - 1);
				}
				if (subContour.IsClosed)
				{
					BezierCurves.PlotCubicSplineClosedCurve(xIndices, yIndices, imageTexture, contourColor);
				}
				else
				{
					BezierCurves.PlotCubicSpline(xIndices, yIndices, imageTexture, contourColor, false);
				}
			}
			imageTexture.Apply();
			// The pivot is the bottom-left corner of the sprite.
			return Sprite.Create(imageTexture, new Rect(0.0f, 0.0f, w, h), new Vector2(0.0f, 0.0f));
		}

		enum TaskState
		{
			WaitToStart,
			ExplanationSlide,
			Showing,
			Feedback,
			Done,
			MAX,
		}

		/// <summary>
		/// Filled by the finalize overrides; used for logging, feedback dimming and lerp resets,
		/// and cleared alongside ClearGabors.
		/// </summary>
		readonly List<VisualStimulus> targetInducerList = new List<VisualStimulus>();
		readonly List<VisualStimulus> distractorInducerList = new List<VisualStimulus>();
		private IContour contour;
		private TaskState taskState;
		private Bounds contourBounds;

		GeneralPartLog contourLog;

	}
}
