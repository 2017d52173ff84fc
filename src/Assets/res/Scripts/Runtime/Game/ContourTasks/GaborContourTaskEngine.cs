/*
 * Runs a contour-detection task on a grid of Gabor patches. An explanation screen first shows the
 * contour shape; then each trial places target Gabors along the contour, optional Gabors along a
 * distractor shape and random field Gabors, and scores where the user clicks. A state machine
 * built in ConstructStateMachine drives the flow: BeginTask enters ExplanationSlide, and either a
 * click on the shape or an auto-advance deadline calls StartTask. After that, NextTrial cycles
 * through Showing and then Feedback or TimeOut until Done. The nested ContourSpawnCommand turns
 * the shared contour into placement arguments and screen bounds, which HandleResponse later tests
 * clicks against. A LayeredLinearStaircaseAlgorithm receives each result and feeds back
 * ParameterValue, which sets the jitter or the target count for the next spawn.
 */
namespace Vision {
  using LightJson;
  using LightJson.Serialization;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;
  using static Vision.GaborSpawner;
  using RALNOFEN.Audio;
  using RALNOFEN.Mathematics;
  using RALNOFEN.Users;
  using RALNOFEN.Utility;
  using RALNOFEN.UI.Dialogs;
  using RALNOFEN.StateMachine;
  using RALNOFEN.Scripting;
  using RALNOFEN.MonoUtility.Interpolation;

  public partial class GaborContourTaskEngine : GaborGridTask, IPointerClickHandler, IAlgorithmListener {
    /// <summary>
    /// Only MAX exists; the type fills the bool-condition slot of the state machine's generic
    /// parameters.
    /// </summary>
    public enum GaborContourBool {
      MAX
    }

    /// <summary>
    /// Fired through the Activate* helpers; every value except MAX appears as a transition
    /// condition in ConstructStateMachine.
    /// </summary>
    public enum GaborContourTrigger {
      WaitToStart,
      ExplanationSlide,
      Showing,
      Feedback,
      Done,
      TimeOut,
      Quit, // exit to waiting to start for the task
      MAX //Not to be used.
    }

    /// <summary>
    /// Spawner command for field Gabors: each TryExecute asks the engine for one Gabor distractor
    /// at a random unbiased spot and returns the engine's result.
    /// </summary>
    protected class DistractorSpawnCommand : ISimpleCommand {
      readonly GaborContourTaskEngine parent;

      public DistractorSpawnCommand(GaborContourTaskEngine parent) => this.parent = parent;

      void ISimpleCommand.Initialize() { }

      bool ISimpleCommand.TryExecute()
          => parent.AddRandomUnbiasedDistractor(DistractorType.Gabor, true);
    }

    protected partial class ContourSpawnCommand : IContourCommand {
      // This uses 16384 steps
      const int STEP_NUM = 1 << 14;
      /// <summary>
      /// One slice of a sub-contour's [0,1] parameter; i*delta and i*delta+delta bracket slice i in
      /// the arc-length walks below.
      /// </summary>
      const float delta = 1f / STEP_NUM;

      readonly GaborContourTaskEngine parent;

      /// <summary>
      /// Grid cells that the target and distractor blocks are centred on; ConfigureContours picks
      /// them again on every Initialize.
      /// </summary>
      GridLocation targetCenterCell, distractorCenterCell;
      /// <summary>
      /// One entry per Gabor to place: the integer part selects the sub-contour and the fractional
      /// part is the curve parameter, as built by GetPlacementArguments.
      /// </summary>
      float[] targetPlacementArguments;
      float[] distractorPlacementArguments;
      /// <summary>
      /// Larger of the proposed half width and half height in cells; it scales the normalised half
      /// extents into the sizes passed to the bounds setters.
      /// </summary>
      int contourExtentMax;
      int distContourExtentMax;

      /// <summary>
      /// Set only in Initialize and read back by LogContour, so they describe the last spawned
      /// trial.
      /// </summary>
      public float OrientationJitter { get; private set; }
      public float SpatialJitter { get; private set; }
      public int TargetGaborCount { get; private set; }

      public ContourSpawnCommand(GaborContourTaskEngine parent) => this.parent = parent;

      /// <summary>
      /// Runs before each trial's spawn. With no contour yet it builds one; otherwise it keeps the
      /// same instance and, depending on the stage setting, regenerates or only reorients it. If
      /// ShowGuide already created a contour, the non-null branches apply from the first trial on.
      /// </summary>
      void IContourCommand.Initialize() {
        var stageInfo = parent.stageInfo;
        if (parent.contour == null) {
          parent.contour = CreateContour(stageInfo.Contour);
        } else if (stageInfo.Regeneration == ContourRegeneration.Contour) {
          parent.contour.Regenerate();
        } else if (stageInfo.Regeneration == ContourRegeneration.Orientation) {
          parent.contour.Reorient();
        }

        // Exactly one quantity follows the staircase value; the others fall back to zero jitter
        // and the current contourGaborCount. Under Count, a value of 18.7 truncates to 18 Gabors.
        switch (stageInfo.Parameter) {
          case ContourAdaptiveParameter.OrientationJitter:
            OrientationJitter = parent.ParameterValue;
            SpatialJitter = 0;
            TargetGaborCount = parent.contourGaborCount;
            break;
          case ContourAdaptiveParameter.SpatialJitter:
            OrientationJitter = 0;
            SpatialJitter = parent.ParameterValue;
            TargetGaborCount = parent.contourGaborCount;
            break;
          case ContourAdaptiveParameter.Count:
            OrientationJitter = 0;
            SpatialJitter = 0;
            TargetGaborCount = (int)parent.ParameterValue;
            break;
          case ContourAdaptiveParameter.None:
            OrientationJitter = 0;
            SpatialJitter = 0;
            TargetGaborCount = parent.contourGaborCount;
            break;
          default:
            // The properties keep their values from the previous trial in this case.
            Debug.LogError($"Unexpected ContourAdaptiveParameter: {stageInfo.Parameter}");
            break;
        }

        // Must come after the switch, because SpatialJitter and TargetGaborCount feed the extents
        // and the placement arguments.
        ConfigureContours();
      }

      bool IContourCommand.TrySpawnTarget(int argument, bool force) => Spawn(true, force, argument);

      bool IContourCommand.TrySpawnDistractor(int argument, bool force) => Spawn(false, force, argument);

      void ConfigureContours() {

        // The footprint is sized from the starting count, not from TargetGaborCount, so the block
        // keeps its size while a Count staircase moves.
        var baseExtents = parent.OVERLAP_FACTOR * parent.contour.GetBaseCellExtents(parent.effectiveStartingContourGaborCount);
        // Example: a base extent of 0.5 times OVERLAP_FACTOR 16 gives 8; with SpatialJitter 20 and
        // cellSize 10, ceil(8 - 0.5 + 2) = 10 cells.
        var wProposed = (int)Math.Ceiling(baseExtents.x - 0.5f + SpatialJitter / parent.cellSize);
        var hProposed = (int)Math.Ceiling(baseExtents.y - 0.5f + SpatialJitter / parent.cellSize);
        contourExtentMax = Math.Max(wProposed, hProposed);

        // The target is placed first; the distractor centre is then chosen relative to it.
        targetCenterCell = GetTargetCenterCell(wProposed, hProposed);

        // cornerDiff is the contour's normalised half size, so multiplying by contourExtentMax
        // converts it to cells; for example, 0.5 × 10 gives 5 for SetContourBounds.
        Vector2 cornerDiff = GetCornerDiff(parent.contour, out float totalDistance);
        var wTargetField = (int)Math.Ceiling(cornerDiff.x * contourExtentMax);
        var hTargetField = (int)Math.Ceiling(cornerDiff.y * contourExtentMax);
        parent.SetContourBounds(targetCenterCell, wTargetField, hTargetField);
        // Walks the same contour again to spread TargetGaborCount placements evenly by arc length.
        targetPlacementArguments = GetPlacementArguments(parent.contour, TargetGaborCount, totalDistance);

        if (parent.stageInfo.EnableDistractor == true) {
          // The distractor shape comes from the target contour and uses distractorGaborCount for
          // both its footprint and its placements.
          var distractor = parent.contour.GetDistractor();

          Vector2 baseExtentsDist = parent.OVERLAP_FACTOR * distractor.GetBaseCellExtents(parent.distractorGaborCount);
          var wProposedDist = (int)Math.Ceiling(baseExtentsDist.x - 0.5f + SpatialJitter / parent.cellSize);
          var hProposedDist = (int)Math.Ceiling(baseExtentsDist.y - 0.5f + SpatialJitter / parent.cellSize);
          distContourExtentMax = Math.Max(wProposedDist, hProposedDist);

          // Receives the target's centre and half sizes so it can keep clear of that block; a
          // negative coordinate means no room was found.
          distractorCenterCell = GetDistractorCenterCell(wProposedDist, hProposedDist, targetCenterCell, wProposed, hProposed);
          if (distractorCenterCell.x < 0 || distractorCenterCell.y < 0) { // No available cells.
            // Zero-size bounds and an empty argument array leave the distractor with no area and
            // no placements.
            parent.SetDistractorBounds(distractorCenterCell, 0, 0);
            distractorPlacementArguments = new float[0];
            return;
          }
          // totalDistance is reused and now holds the distractor's path length.
          cornerDiff = GetCornerDiff(distractor, out totalDistance);
          var wDistractorField = (int)Math.Ceiling(cornerDiff.x * distContourExtentMax);
          var hDistractorField = (int)Math.Ceiling(cornerDiff.y * distContourExtentMax);
          parent.SetDistractorBounds(distractorCenterCell, wDistractorField, hDistractorField);
          distractorPlacementArguments = GetPlacementArguments(distractor, parent.distractorGaborCount, totalDistance);
        }
      }

      /// <summary>
      /// Returns the half extents of the contour, at least 0.2f in each dimension, and its total path length.
      /// </summary>
      Vector2 GetCornerDiff(IContour contour, out float totalDistance) {
        // Seeded at opposite corners of the [-1,1] square, so any sample inside that square
        // replaces them. With no sub-contours, (max - min) / 2 is (-1,-1), which the final Max
        // raises to 0.2.
        var max = new Vector2(-1, -1);
        var min = new Vector2(1, 1);
        totalDistance = 0;
        foreach (var subContour in contour.GetSubContours()) {
          for (var i = 0; i < STEP_NUM; ++i) {
            // t runs from delta to 1, so the point at t = 0 is only ever a chord start, never a
            // bounds sample.
            var previousT = i * delta;
            var t = previousT + delta;
            var pos = subContour.GetPosition(t);

            max = Vector2.Max(pos, max);
            min = Vector2.Min(pos, min);

            // The position at t is evaluated again rather than reusing pos; summing these chord
            // lengths approximates the arc length.
            var gaborOffset = subContour.GetPosition(t) - subContour.GetPosition(previousT);
            var distance = gaborOffset.magnitude;
            totalDistance += distance;
          }
        }
        return Vector2.Max((max - min) / 2, new Vector2(0.2f, 0.2f));
      }

      /// <summary>
      /// Places pointCount markers at equal arc-length spacing from a random start. Example: length
      /// 8 and 4 points give spacing 2 and a start drawn from [0, 1.9), say 0.6, so markers fall
      /// where the running length first reaches 0.6, 2.6, 4.6 and 6.6.
      /// </summary>
      float[] GetPlacementArguments(IContour contour, int pointCount, float totalLength) {
        var placementArguments = new float[pointCount];

        var totalSoFar = 0f;
        var targetSpacing = totalLength / pointCount;
        // Keeping the start below 95% of the spacing makes the last threshold, start +
        // (n-1)·spacing, smaller than the total length, so it is reached.
        var jitterMargin = 0.95f * targetSpacing;
        var nextInPath = UnityEngine.Random.Range(0, jitterMargin);
        var emitter = 0;
        var segment = 0;
        foreach (var subContour in contour.GetSubContours()) {
          for (var i = 0; i < STEP_NUM; ++i) {
            var previousT = i * delta;
            var t = previousT + delta;

            var gaborOffset = subContour.GetPosition(t) - subContour.GetPosition(previousT);
            var distance = gaborOffset.magnitude;
            totalSoFar += distance;

            // The running length is not reset per sub-contour, so the spacing carries across
            // sub-contours.
            if (totalSoFar >= nextInPath + emitter * targetSpacing) {
              // A slice centred at t = 0.25 in the second sub-contour stores 1.25.
              placementArguments[emitter] = segment + (previousT + t) / 2f;
              ++emitter;

              if (emitter >= pointCount) {
                // Leaves only the inner loop; the outer loop still advances segment and continues
                // with later sub-contours.
                break;
              }
            }
          }
          ++segment;
        }
        return placementArguments;
      }

      /// <summary>
      /// Picks a random centre whose block fits the grid; on an axis where 2*half+1 cells do not
      /// fit, that axis uses the middle cell. Example: half width 3 on a 40-cell row gives
      /// Random.Range(4, 21), so x is 4 to 20, since the integer upper bound is exclusive.
      /// </summary>
      GridLocation GetTargetCenterCell(int halfWidth, int halfHeight) { //should never be in a state where this fails. If it does, shouldn't spawn contour
        if (2 * halfWidth + 1 > parent.cellCountHoriz) {
          Debug.LogWarning($"Unable to generate contour cell block of X size {2 * halfWidth + 1}.");

          if (2 * halfHeight + 1 > parent.cellCountVertical) {
            // Neither axis fits, so the grid centre is used.
            return new GridLocation(parent.cellCountHoriz / 2, parent.cellCountVertical / 2);
          } else {
            var y = UnityEngine.Random.Range(halfHeight + 1, parent.cellCountVertical - halfHeight - parent.OVERLAP_FACTOR);
            return new GridLocation(parent.cellCountHoriz / 2, y);
          }
        } else if (2 * halfHeight + 1 > parent.cellCountVertical) {
          Debug.LogWarning($"Unable to generate contour cell block of Y size {2 * halfHeight + 1}.");

          var x = UnityEngine.Random.Range(halfWidth + 1, parent.cellCountHoriz - halfWidth - parent.OVERLAP_FACTOR);
          return new GridLocation(x, parent.cellCountVertical / 2);
        }

        var xValue = UnityEngine.Random.Range(halfWidth + 1, parent.cellCountHoriz - halfWidth - parent.OVERLAP_FACTOR);
        var yValue = UnityEngine.Random.Range(halfHeight + 1, parent.cellCountVertical - halfHeight - parent.OVERLAP_FACTOR);
        return new GridLocation(xValue, yValue);
      }
    }

    /// <summary>
    /// Shapes drawn uniformly by CreateContour for RandClosed_Easy.
    /// </summary>
    static readonly ContourClass[] ClosedEasySet =
      new[] {
            ContourClass.Blob_1,
            ContourClass.Blob_2,
            ContourClass.Blob_3,
            ContourClass.Blob_4,
            ContourClass.Blob_6,
            ContourClass.Blob_7,
            ContourClass.Blob_8,
            ContourClass.Blob_9,
            ContourClass.Blob_10,
            ContourClass.Ellipse_R_Fixed};

    /// <summary>
    /// Holds a single entry, so RandClosed_Hard always yields Blob_10.
    /// </summary>
    static readonly ContourClass[] ClosedHardSet = new[] { ContourClass.Blob_10 };

    /// <summary>
    /// Shapes drawn uniformly for RandOpen.
    /// </summary>
    static readonly ContourClass[] OpenSet = new[] {
            ContourClass.Spiral_General,
            ContourClass.Squiggle_V_Roving,
            ContourClass.Squiggle_H_Roving
        };

    [Header("UI Elements")]
    [SerializeField] GameObject explanationRoot;
    [SerializeField] RectTransform explanationContourContainer;
    [SerializeField] Button quitButton;

    bool quitting = false;

    /// <summary>
    /// Seconds for a stimulus to fade in; it is halved for dimming distractors after a response and
    /// doubled for the pause before the next trial.
    /// </summary>
    const float FadeInTime = 0.5f;

    protected override int GaborPixelSize => 64;
    /// <summary>
    /// Contrast that every spawned stimulus fades up to, starting from DefaultContrast 0.
    /// </summary>
    protected virtual float TargetContrast => 75f / 100f;
    protected override int EXCLUSION_BUFFER_CELL_COUNT => 4;
    /// <summary>
    /// Scales the contour's base extents into grid cells and also trims the upper bound of random
    /// centre cells.
    /// </summary>
    protected override int OVERLAP_FACTOR => 16;
    /// <summary>
    /// Current staircase value, read as a jitter amount or a target count depending on
    /// stageInfo.Parameter.
    /// </summary>
    float ParameterValue { get; set; }

    /// <summary>
    /// Stimuli of the current trial grouped by role; cleared before each trial and used for logging
    /// and for dimming after a response.
    /// </summary>
    readonly List<VisualStimulus> targetInducerList = new List<VisualStimulus>();
    readonly List<VisualStimulus> distractorInducerList = new List<VisualStimulus>();

    readonly List<VisualStimulus> distractorList = new List<VisualStimulus>();

    /// <summary>
    /// Hides the quit button when the global player data is locked.
    /// </summary>
    private void Awake() {
      quitButton.onClick.AddListener(QuitTaskClick);
      if (PlayerData.GlobalData.IsLocked) {
        quitButton.gameObject.SetActive(false);
      }
    }

    Stimuli.GaborContourTaskStageInfo stageInfo;
    GlobalRuntimeContext scriptContext;
    /// <summary>
    /// Stores the stage and script context and opens the contour log with both serialised. It then
    /// starts the state machine in WaitToStart and moves it straight to ExplanationSlide, whose
    /// enter action launches ShowGuide; the machine must exist before that trigger fires.
    /// </summary>
    public void BeginTask(Stimuli.GaborContourTaskStageInfo baseStageInfo, GlobalRuntimeContext scriptContext) {
      stageInfo = baseStageInfo;
      this.scriptContext = scriptContext;
      contourLog = LogManager.CreateGeneralLog("ContourLog", baseStageInfo.Serialize(), scriptContext.Serialize());
      gaborStateMachine = ConstructStateMachine();
      gaborStateMachine.Start();
      ActivateExplanation();
    }

    LayeredLinearStaircaseInfo algorithmInfo;
    AlgorithmBase algorithm;
    ContourGaborSpawner gaborSpawner;

    /// <summary>
    /// Target count for the next spawn; the Count staircase changes it through AdjustParameter.
    /// </summary>
    int contourGaborCount;
    /// <summary>
    /// The contour's translation of DEFAULT_GABOR_COUNT; it fixes the contour's grid footprint.
    /// </summary>
    int effectiveStartingContourGaborCount;
    /// <summary>
    /// That translated count scaled by InducerMultiplier and rounded; it is the starting target
    /// count.
    /// </summary>
    int actualStartingContourGaborCount;
    /// <summary>
    /// -1 when the stage has no distractor.
    /// </summary>
    int distractorGaborCount;
    int maxGaborCount;

    const int DEFAULT_GABOR_COUNT = 16;

    /// <summary>
    /// Absolute Time.time deadlines for the current trial's medals and timeout; endTaskTime caps
    /// the whole run.
    /// </summary>
    float endTaskTime, goldTime, silverTime, timeOutTime;
    double presentationTime;
    int currentTrial;
    double startTime;
    /// <summary>
    /// Per-medal tallies indexed by the Medal value and reset in StartTask.
    /// </summary>
    readonly int[] scores = new int[(int)Medal.MAX];
    GeneralPartLog contourLog;

    /// <summary>
    /// Boxes that clicks are tested against; during the explanation, contourBounds marks the guide
    /// image.
    /// </summary>
    Bounds contourBounds;
    Bounds distractorBounds;

    IContour contour;

    // States
    StateMachine<GaborContourBool, GaborContourTrigger> gaborStateMachine;

    PointerEventData cursor;


    /// <summary>
    /// Gabors start invisible, and FinalizeGabor fades them up to TargetContrast.
    /// </summary>
    protected override float DefaultContrast => 0;

    /// <summary>
    /// Random.Range with int bounds excludes 2, so the offset is 0 or 0.5 with equal odds.
    /// </summary>
    protected override float DefaultOffset => UnityEngine.Random.Range(0, 2) / 2f;

    protected override float DefaultSpatialFrequency => 2.5f;

    /// <summary>
    /// Fades a field Gabor in and records it for dimming and for the Field entries of the log.
    /// </summary>
    protected override void FinalizeDistractor(Distractor distractor, bool isStatic) {
      base.FinalizeDistractor(distractor, isStatic);
      distractor.LerpHandler.Activate(FadeInTime, new LerpStimulusContrast(TargetContrast));
      distractorList.Add(distractor);
    }

    /// <summary>
    /// Target Gabors go to targetInducerList, logged as Contour; distractor-shape Gabors go to
    /// distractorInducerList, which is dimmed after a response.
    /// </summary>
    protected override void FinalizeGabor(Gabor gabor, bool target) {
      gabor.LerpHandler.Activate(FadeInTime, new LerpStimulusContrast(TargetContrast));
      gaborSpawner.FinalizeGabor(gabor);
      if (target == true) {
        targetInducerList.Add(gabor);
      } else {
        distractorInducerList.Add(gabor);
      }
    }

    /// <summary>
    /// Clears leftover stimuli and hides the explanation whenever this view regains focus.
    /// </summary>
    public override void FocusAcquired() {
      base.FocusAcquired();
      distractorList.Clear();
      distractorInducerList.Clear();
      ClearGabors();
      explanationRoot.SetActive(false);
    }

    /// <summary>
    /// Builds the explanation screen: a flickering image of the contour, with guide Gabors laid
    /// along it by the same arc-length spacing as GetPlacementArguments. With AutoAdvanceGuide on,
    /// ExplanationUpdate starts the task after 20 seconds; otherwise timeOutTime is float.MaxValue,
    /// so that check never passes.
    /// </summary>
    IEnumerator ShowGuide() {
      foreach (Transform child in explanationContourContainer) {
        Destroy(child.gameObject);
      }

      explanationRoot.SetActive(true);
      if (stageInfo.AutoAdvanceGuide) {
        timeOutTime = Time.time + 20f;
      } else {
        timeOutTime = float.MaxValue;
      }

      yield return null; //wait until next frame to render and give time for canvas to resolve any dynamic layouts before we try putting the contour into it.

      CalculateGrid();
      // The contour made here stays in the contour field, where StartTask and the spawn command
      // read it.
      contour = CreateContour(stageInfo.Contour);

      var contourImageObject = new GameObject("ContourImage");
      var contourTransform = contourImageObject.AddComponent<RectTransform>();

      contourTransform.SetParent(explanationContourContainer);
      contourTransform.anchorMin = new Vector2(0, 0);
      contourTransform.anchorMax = new Vector2(1, 1);
      contourTransform.localPosition = new Vector2(0, 0);
      contourTransform.localScale = Vector3.one;

      // Forces a layout pass so the stretched RectTransform has its final width before that width
      // is read.
      LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
      // The width is used for both sides, so the image is square.
      int contourWidth = (int)contourTransform.rect.width;

      var colorImage = contourImageObject.AddComponent<Image>();
      colorImage.sprite = GetContourImage(contourWidth, contourWidth, Color.black, Color.clear);

      var contourImageFlicker = contourImageObject.AddComponent<LerpGameObjectChannel>();
      // The image oscillation uses Mathf.PI as its second argument, where the guide Gabors use 0f.
      contourImageFlicker.Activate(1000f, null, new OscillateImageAlpha(3f, Mathf.PI));

      // Click target for HandleReadyResponse: a contourWidth square centred on the screen.
      contourBounds = new Bounds(new Vector2(screenWidth / 2, screenHeight / 2), new Vector2(contourWidth, contourWidth));

      const int precision = 1 << 14;
      const float delta = 1f / precision;
      var totalLength = 0f;
      var totalSoFarLocal = 0f;

      // The first pass only measures total chord length, using the same stepping as GetCornerDiff.
      foreach (var subContour in contour.GetSubContours()) {
        for (var i = 0; i < precision; ++i) {
          var previousT = i * delta;
          var t = previousT + delta;

          var gaborOffset = subContour.GetPosition(t) - subContour.GetPosition(previousT);
          var distance = gaborOffset.magnitude;
          totalLength = totalLength + distance;
        }
      }

      // The spacing uses the contour's translation of 16; InducerMultiplier does not apply here.
      var requestedCount = contour.TranslateRequestedCount(DEFAULT_GABOR_COUNT);
      totalSoFarLocal = 0;
      var targetSpacing = totalLength / requestedCount;
      var jitterMargin = 0.95f * targetSpacing;
      var nextInPath = UnityEngine.Random.Range(0, jitterMargin);
      var emitter = 0;

      // Guide Gabors are sized GaborPixelSize × minScreenRatio, and contour coordinates are
      // multiplied by maxGaborSize to get pixel offsets from the container centre.
      var minGaborSize = GaborPixelSize * minScreenRatio;
      var maxGaborSize = contourWidth / 2f * maxScreenRatio;

      foreach (var subContour in contour.GetSubContours()) {
        for (var i = 0; i < precision; ++i) {
          var previousT = i * delta;
          var t = previousT + delta;

          var gaborOffset = subContour.GetPosition(t) - subContour.GetPosition(previousT);
          var distance = gaborOffset.magnitude;
          totalSoFarLocal = totalSoFarLocal + distance;

          if (totalSoFarLocal >= nextInPath + emitter * targetSpacing) {
            // Here the argument is a plain parameter of this sub-contour, without the segment
            // offset used in GetPlacementArguments.
            var placementArgument = (previousT + t) / 2f;
            var c = subContour.GetTangent(placementArgument);
            var b = subContour.GetPosition(placementArgument) * maxGaborSize;
            // acos of the tangent's y over π gives a fraction of a half turn, negated when x ≥ 0.
            // Tangent (0,1) gives 0, (1,0) gives -0.5 and (-1,0) gives 0.5.
            var orientationOffset = (float)(Math.Acos(c.y) / Math.PI);
            if (c.x >= 0) {
              orientationOffset = -orientationOffset;
            }
            // Parented to the explanation container, so StartTask and the next ShowGuide destroy
            // these Gabors along with it.
            var g = SpawnGabor(explanationContourContainer);
            InitializeGabor(g, .5f, orientationOffset, DefaultOffset, DefaultSpatialFrequency, true);
            g.RectTransform.anchorMin = new Vector2(.5f, .5f);
            g.RectTransform.anchorMax = new Vector2(.5f, .5f);
            g.RectTransform.sizeDelta = new Vector2(minGaborSize, minGaborSize);
            g.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            SetScreenPosition(g.gameObject, b);
            var gaborFlicker = g.gameObject.AddComponent<LerpGameObjectChannel>();
            gaborFlicker.Activate(1000f, null, new OscillateImageAlpha(3f, 0f));
            ++emitter;

            if (emitter >= requestedCount) {
              break;
            }
          }
        }
      }
      // Moves the contour image last among its siblings so it draws over the guide Gabors.
      contourTransform.SetAsLastSibling();
    }

    /// <summary>
    /// Drops the contour log; BeginTask must create a new one before LogContour runs again.
    /// </summary>
    public override void FocusLost() {
      targetInducerList.Clear();
      distractorInducerList.Clear();
      distractorList.Clear();
      ClearGabors();
      contourLog = null;
      base.FocusLost();
    }

    /// <summary>
    /// Leaves the explanation and sets up a run: it wires the spawn commands, derives counts,
    /// resets scores, builds the staircase for the adapted parameter and enters the first trial.
    /// Example: if the contour translates 16 to 16 and InducerMultiplier is 1.5, the target count
    /// starts at 24 and a Count staircase spans 0 to 36.
    /// </summary>
    void StartTask() {
      // Removes the guide image and guide Gabors, which live under this container.
      foreach (Transform child in explanationContourContainer) {
        Destroy(child.gameObject);
      }

      explanationRoot.SetActive(false);

      gaborSpawner = new ContourGaborSpawner(new ContourSpawnCommand(this), new DistractorSpawnCommand(this), SpawningComplete);
      effectiveStartingContourGaborCount = contour.TranslateRequestedCount(DEFAULT_GABOR_COUNT);
      actualStartingContourGaborCount = (int)Math.Round(stageInfo.InducerMultiplier * contour.TranslateRequestedCount(DEFAULT_GABOR_COUNT));
      contourGaborCount = actualStartingContourGaborCount;

      if (stageInfo.EnableDistractor == true) {
        distractorGaborCount = contour.GetDistractor().TranslateRequestedCount(DEFAULT_GABOR_COUNT);
      } else {
        distractorGaborCount = -1;
      }
      // Cap passed to the spawner on every trial.
      maxGaborCount = 600;

      // Starts at -1 so that NextTrial's increment makes the first trial 0.
      currentTrial = -1;

      startTime = Epoch.Time;
      for (var i = 0; i < (int)Medal.MAX; ++i) {
        scores[i] = 0;
      }

      // None shares the orientation staircase, but Initialize ignores ParameterValue under None,
      // so the stimuli stay fixed.
      switch (stageInfo.Parameter) {
        case ContourAdaptiveParameter.None:
        case ContourAdaptiveParameter.OrientationJitter:
          ParameterValue = 0;
          algorithmInfo = new LayeredLinearStaircaseInfo {
            baseStepSize = 1f / 90,
            correctToStepDown = 4,
            wrongToStepUp = 1,
            largerParameterIsHarder = true,
            min = 0,
            max = 1,
            maxTrialCount = stageInfo.MaxTrials,
            initialReversals = 3,
            finalReversals = stageInfo.ReversalCount,
            finalStepDownCount = 1,
            finalStepUpCount = 1,
            initialStepDownCount = 4,
            initialStepUpCount = 4
          };
          break;
        case ContourAdaptiveParameter.SpatialJitter:
          ParameterValue = 0;
          algorithmInfo = new LayeredLinearStaircaseInfo {
            baseStepSize = 1,
            correctToStepDown = 4,
            wrongToStepUp = 1,
            largerParameterIsHarder = true,
            min = 0,
            max = 100,
            maxTrialCount = stageInfo.MaxTrials,
            initialReversals = 3,
            finalReversals = stageInfo.ReversalCount,
            finalStepDownCount = 1,
            finalStepUpCount = 1,
            initialStepDownCount = 2,
            initialStepUpCount = 2
          };
          break;
        // Starts at the current target count, and a smaller value is marked as harder.
        case ContourAdaptiveParameter.Count:
          ParameterValue = contourGaborCount;
          algorithmInfo = new LayeredLinearStaircaseInfo {
            baseStepSize = 1,
            correctToStepDown = 4,
            wrongToStepUp = 1,
            largerParameterIsHarder = false,
            min = 0,
            max = (float)Math.Round(contourGaborCount * 1.5),
            maxTrialCount = stageInfo.MaxTrials,
            initialReversals = 3,
            finalReversals = stageInfo.ReversalCount,
            finalStepDownCount = 1,
            finalStepUpCount = 1,
            initialStepDownCount = 1,
            initialStepUpCount = 1
          };
          break;
      }

      algorithm = new LayeredLinearStaircaseAlgorithm(algorithmInfo);
      // Passes this engine, its IAlgorithmListener, so the staircase can call AdjustParameter and
      // GetParameterStartValue.
      algorithm.Initialize(this, null);

      // Duration is added to Time.time as seconds.
      endTaskTime = (float)(Time.time + stageInfo.Duration);
      NextTrial();
    }

    /// <summary>
    /// Runs on entering the Quit state. It stops every coroutine on this component, including the
    /// guide, the spawner and the next-trial delay, clears stimuli, returns the machine to
    /// WaitToStart and aborts the battery.
    /// </summary>
    void QuitTask() {
      StopAllCoroutines();
      targetInducerList.Clear();
      distractorInducerList.Clear();
      distractorList.Clear();
      ClearGabors();
      ActivateWaitToStart();
      BatteryManager.AbortBattery();
    }

    /// <summary>
    /// Asks for confirmation; only Yes fires the Quit trigger, and No does nothing.
    /// </summary>
    void QuitTaskClick() {
      ModalDialog.ShowSimpleModal(ModalDialog.Mode.NoButtons, "Quit Task", "Are you sure you want to quit the contour test?",
          response => {
            switch (response) {
              case ModalDialog.Response.Yes:
                ActivateQuit();
                break;
              case ModalDialog.Response.No:
                break;
              default:
                Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                break;
            }
          });
    }

    /// <summary>
    /// Copies the current counts into the spawner, then starts its coroutine with the 600 cap and
    /// 0.25.
    /// </summary>
    void GenerateGabors() {
      gaborSpawner.targetCount = contourGaborCount;
      gaborSpawner.distractorCount = distractorGaborCount;

      StartCoroutine(gaborSpawner.SpawnAfterDelay(maxGaborCount, 0.25f));
    }

    /// <summary>
    /// Clears the previous trial, then ends the task if the time is up, the trial limit is reached
    /// or the staircase reports done. Otherwise it sets the medal deadlines and re-enters Showing,
    /// whose enter action spawns the Gabors.
    /// </summary>
    void NextTrial() {
      ++currentTrial;
      targetInducerList.Clear();
      distractorInducerList.Clear();
      distractorList.Clear();
      ClearGabors();

      if (Time.time > endTaskTime || currentTrial >= stageInfo.MaxTrials || algorithm.IsDone()) {
        ActivateDone();
        return;
      }

      // Example: FadeInTime 0.5, GoldTime 2, SilverTime 1 and MissTime 3 put gold at +2.5 s,
      // silver at +3.5 s and the timeout at +6.5 s.
      goldTime = (float)(Time.time + stageInfo.FadeInTime + stageInfo.GoldTime);
      silverTime = (float)(goldTime + stageInfo.SilverTime);
      timeOutTime = (float)(silverTime + stageInfo.MissTime);

      ActivateShowing();
    }

    void TaskComplete() {
      // Writes one battery record with the stage parameters and the four medal totals, plays the
      // fanfare and advances the battery.
      StaticIdManager.Reset();

      var battery = LogManager.GetBatteryLog();
      battery.LogJsonObject("GaborContour", startTime, new JsonObject {
        { "Parameters", stageInfo.Serialize() },
        { "Miss", scores[(int)Medal.Miss] },
        { "Bronze", scores[(int)Medal.Bronze] },
        { "Silver", scores[(int)Medal.Silver] },
        { "Gold", scores[(int)Medal.Gold] }
      });

      feedbackPlayer.PlayStream(Fanfare.LevelCompleteFanfare().stream);
      BatteryManager.AdvanceBatteryStage();
    }

    void TestKeys() {
    }

    /// <summary>
    /// Before BeginTask there is no state machine, so the null-conditional call skips the update.
    /// </summary>
    void Update() {
      TestKeys();
      gaborStateMachine?.Update();
    }

    /// <summary>
    /// Scores a click made during Showing. Inside contourBounds it earns a medal by how early it
    /// came; anywhere else it is a Miss, classed as Distractor or Field. It then logs the trial,
    /// reports to the staircase, shows a coin or an X mark with a sound, dims the non-target
    /// stimuli and schedules the next trial.
    /// </summary>
    void HandleResponse(Vector2 position) {
      ContourInteraction interaction;
      Medal medal;
      GameObject prefab;
      HarmonicBase sound;

      if (contourBounds.Contains(position)) {
        interaction = ContourInteraction.Target;
        if (Time.time <= goldTime) {
          medal = Medal.Gold;
          prefab = Instantiate(goldCoin, feedbackContainer, false);
        } else if (Time.time <= silverTime) {
          medal = Medal.Silver;
          prefab = Instantiate(silverCoin, feedbackContainer, false);
        } else {
          medal = Medal.Bronze;
          prefab = Instantiate(bronzeCoin, feedbackContainer, false);
        }
        prefab.transform.localScale = Vector3.one;
        // Counts earlier gold and silver hits minus one, so the first hit gives -1. Values up to
        // 21 pick a tone, 22 plays the max-score fanfare, and higher values pass index - 2 and 21
        // to GeneralMath.PingPong.
        var index = scores[(int)Medal.Gold] + scores[(int)Medal.Silver] - 1;
        if (index <= 21) {
          sound = new HarmonicComplex(index, NoteProgression.Scale, 0, 3);
        } else if (index == 22) {
          sound = Fanfare.MaxScoreFanfare();
        } else {
          sound = new HarmonicComplex(GeneralMath.PingPong(index - 2, 21), NoteProgression.Scale, 0, 3);
        }
      } else {
        if (stageInfo.EnableDistractor == true && distractorBounds.Contains(position)) {
          // Distractor not field
          interaction = ContourInteraction.Distractor;
        } else { // neither field nor distractor
          interaction = ContourInteraction.Field;
        }
        medal = Medal.Miss;
        sound = new FeedbackChords(false, scores[(int)Medal.Gold] + scores[(int)Medal.Silver] - 1, NoteProgression.Scale, 0, 3);
        prefab = Instantiate(xMark, feedbackContainer, false);
        prefab.transform.localScale = Vector3.one;
      }

      // The tally and the log come after the sound index is taken, so the index leaves out this
      // response.
      ++scores[(int)medal];
      LogContour(interaction, position, medal);

      // Bronze is scored and logged but not reported to the staircase.
      switch (medal) {
        case Medal.Silver:
        case Medal.Gold:
          algorithm.SubmitResult(true);
          break;
        case Medal.Miss:
          algorithm.SubmitResult(false);
          break;
        case Medal.Bronze:
          break;
        default:
          Debug.LogError($"Unexpected Medal: {medal}");
          break;
      }

      SetScreenPosition(prefab, position);

      if (IsLinearRendering == true) {
        var coin = prefab.GetComponent<Coin>();
        if (coin != null) {
          // Under linear rendering, coin prefabs get a velocity scale of 0.25.
          coin.SetVelocityScale(.25f);
        }
      }
      feedbackPlayer.PlayStream(sound.stream);

      // Non-target stimuli drop to contrast 0.1 over half the fade time, leaving the contour
      // Gabors standing out.
      foreach (var distractor in distractorList) {
        distractor.LerpHandler.Activate(FadeInTime / 2, new LerpStimulusContrast(.1f));
      }
      foreach (var distractorInducer in distractorInducerList) {
        distractorInducer.LerpHandler.Activate(FadeInTime / 2, new LerpStimulusContrast(.1f));
      }

      // Feedback has no update action, so this delay is what moves on to the next trial.
      StartCoroutine(DelayLaunchOfNextTrial());
    }

    /// <summary>
    /// Lists every stimulus of the trial: target Gabors as Contour, distractor-shape Gabors as
    /// Distractor and field Gabors as Field.
    /// </summary>
    JsonArray GetGaborLog() {
      IEnumerable<JsonValue> jsonGaborRecords =
          targetInducerList.Select(x => TranslateGaborRecord(x, "Contour")).Concat(
          distractorInducerList.Select(x => TranslateGaborRecord(x, "Distractor"))).Concat(
          distractorList.Select(x => TranslateGaborRecord(x, "Field")));

      return new JsonArray(jsonGaborRecords);
    }

    /// <summary>
    /// Returns an empty object when the stage has no distractor. The perimeter is 2π times the
    /// length of the base-extent vector; extents (3,4) give 2π·5 ≈ 31.4.
    /// </summary>
    JsonObject GetDistractorLog() {
      if (stageInfo.EnableDistractor == false) {
        return new JsonObject();
      }

      var dist = contour.GetDistractor();
      var dimension = dist.GetBaseCellExtents(distractorGaborCount);
      var perimeter = 2 * Math.PI * Math.Sqrt(Math.Pow(dimension.x, 2) + Math.Pow(dimension.y, 2));
      return new JsonObject {
        ["shape"] = dist.ContourClass.ToString(),
        ["inducers"] = distractorGaborCount,
        ["orientation"] = contour.GetDistractor().GetOrientation(),
        ["x"] = distractorBounds.min.x,
        ["y"] = distractorBounds.min.y,
        ["w"] = distractorBounds.size.x,
        ["h"] = distractorBounds.size.y,
        ["perimeter"] = perimeter
      };
    }


    /// <summary>
    /// Appends one record per trial outcome: the spawn settings from the spawn command, contour
    /// bounds, a perimeter derived as in GetDistractorLog, the press, the medal, timing, distractor
    /// details and every stimulus.
    /// </summary>
    void LogContour(ContourInteraction interaction, Vector2 pressPosition, Medal medal) {
      var denominatorFordistancePerInducer = gaborSpawner.ContourSpawnCommand.TargetGaborCount;
      var dimension = contour.GetBaseCellExtents(denominatorFordistancePerInducer);
      var perimeter = 2 * Math.PI * Math.Sqrt(Math.Pow(dimension.x, 2) + Math.Pow(dimension.y, 2));

      contourLog.LogJsonObject(new JsonObject {
        ["trial"] = currentTrial,
        ["shape"] = contour.ContourClass.ToString(),
        ["inducers"] = denominatorFordistancePerInducer,
        ["orientationJitter"] = gaborSpawner.ContourSpawnCommand.OrientationJitter,
        ["spatialJitter"] = gaborSpawner.ContourSpawnCommand.SpatialJitter,
        ["orientation"] = contour.GetOrientation(),
        ["x"] = contourBounds.min.x,
        ["y"] = contourBounds.min.y,
        ["w"] = contourBounds.size.x,
        ["h"] = contourBounds.size.y,
        ["perimeter"] = perimeter,
        ["interaction"] = interaction.ToString(),
        ["pressX"] = pressPosition.x,
        ["pressY"] = pressPosition.y,
        ["medal"] = medal.ToString(),
        ["presentationTime"] = presentationTime,
        ["endTime"] = Epoch.Time,
        ["distractor"] = GetDistractorLog(),
        ["gabors"] = GetGaborLog()
      });
    }

    /// <summary>
    /// During the explanation, a click starts the task only inside the guide image's square.
    /// </summary>
    void HandleReadyResponse(Vector2 position) {
      if (contourBounds.Contains(position) == true) {
        StartTask();
      }
    }

    /// <summary>
    /// Follows the same path as a missed click, but is logged as TimedOut at position zero and
    /// shows no mark.
    /// </summary>
    void TimeOut() {
      ++scores[(int)Medal.Miss];
      LogContour(ContourInteraction.TimedOut, Vector2.zero, Medal.Miss);
      algorithm.SubmitResult(false);
      feedbackPlayer.PlayStream(new FeedbackChords(false, scores[(int)Medal.Gold] + scores[(int)Medal.Silver] - 1, NoteProgression.Scale, 0, 3).stream);

      foreach (var distractor in distractorList) {
        distractor.LerpHandler.Activate(FadeInTime / 2, new LerpStimulusContrast(.1f));
      }
      foreach (var distractorInducer in distractorInducerList) {
        distractorInducer.LerpHandler.Activate(FadeInTime / 2, new LerpStimulusContrast(.1f));
      }

      StartCoroutine(DelayLaunchOfNextTrial());
    }

    IEnumerator DelayLaunchOfNextTrial() {
      // Waits FadeInTime × 2, which is 1 second, before the next trial.
      yield return new WaitForSeconds(FadeInTime * 2);
      NextTrial();
    }

    /// <summary>
    /// GetBoxBounds converts a cell centre and cell sizes into the box that clicks are tested
    /// against.
    /// </summary>
    void SetContourBounds(in GridLocation centerCell, int cellWidth, int cellHeight) => contourBounds = GetBoxBounds(centerCell, cellWidth, cellHeight);

    void SetDistractorBounds(in GridLocation centerCell, int cellWidth, int cellHeight) => distractorBounds = GetBoxBounds(centerCell, cellWidth, cellHeight);


    static JsonValue TranslateGaborRecord(VisualStimulus gabor, string set) => new JsonObject {
            ["id"] = gabor.Id,
            ["set"] = set,
            ["x"] = gabor.RectTransform.position.x,
            ["y"] = gabor.RectTransform.position.y,
            ["spatialFrequency"] = gabor.SpatialFrequency,
            ["contrast"] = gabor.Contrast,
            ["orientation"] = gabor.Orientation,
            ["offset"] = gabor.Offset
        };

    /// <summary>
    /// Spawner callback; the time it records is logged as presentationTime.
    /// </summary>
    void SpawningComplete() => presentationTime = Epoch.Time;


    /// <summary>
    /// Converts the screen point into this rect's local space, then shifts it so the origin is the
    /// rect's bottom-left corner, which matches the coordinates used for the bounds. Only
    /// ExplanationSlide and Showing react to clicks.
    /// </summary>
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
      var rect = transform as RectTransform;
      RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, Camera.main, out var localClick);
      eventData.position = localClick - rect.rect.min;

      switch (gaborStateMachine.CurrentState.Name) {
        case "ExplanationSlide":
          HandleReadyResponse(eventData.position);
          break;
        case "Showing":
          // Stored for FeedbackEnter, which reads it once the trigger switches state.
          cursor = eventData;
          ActivateFeedback();
          break;
        case "Feedback":
          // We're due for a redraw.
          break;
        case "WaitToStart":
          break;
        case "TimeOut":
          break;
        case "Done":
          break;
        case "Quit":
          break;
        default:
          Debug.LogError($"Nonexistent State: {gaborStateMachine.CurrentState.Name}");
          break;
      }
    }

    /// <summary>
    /// Stores the new staircase value. Only Count applies it at once; the jitter values are read
    /// from ParameterValue in the next Initialize.
    /// </summary>
    void IAlgorithmListener.AdjustParameter(float newValue) {
      ParameterValue = newValue;
      switch (stageInfo.Parameter) {
        case ContourAdaptiveParameter.Count:
          contourGaborCount = (int)newValue;
          break;
        case ContourAdaptiveParameter.None:
          break;
        case ContourAdaptiveParameter.OrientationJitter:
          break;
        case ContourAdaptiveParameter.SpatialJitter:
          break;
        case ContourAdaptiveParameter.MAX:
          break;
        default:
          Debug.LogError($"Unexpected ContourAdaptiveParameter: {stageInfo.Parameter}");
          break;
      }

    }

    void IAlgorithmListener.NoAdjustment() { }

    /// <summary>
    /// Returns the start value that StartTask set before building the algorithm.
    /// </summary>
    float IAlgorithmListener.GetParameterStartValue() => ParameterValue;

    /// <summary>
    /// Maps a contour class to its implementation. The random classes pick from their sets and
    /// recurse, and unknown classes log an error and fall back to a circle.
    /// </summary>
    public static IContour CreateContour(ContourClass contour) {

      switch (contour) {
        case ContourClass.Circle_General:
          return new CircleContour();
        case ContourClass.SemiCircle_General:
          return new SemiCircleContour();

        case ContourClass.Ellipse_General:
        case ContourClass.Ellipse_V_Fixed:
        case ContourClass.Ellipse_H_Fixed:
        case ContourClass.Ellipse_R_Fixed:
          return new EllipseContour(contour);

        case ContourClass.Blob_General:
        case ContourClass.Blob_1:
        case ContourClass.Blob_2:
        case ContourClass.Blob_3:
        case ContourClass.Blob_4:
        case ContourClass.Blob_5:
        case ContourClass.Blob_6:
        case ContourClass.Blob_7:
        case ContourClass.Blob_8:
        case ContourClass.Blob_9:
        case ContourClass.Blob_10:
          return new BlobContour(contour);

        case ContourClass.Line_General:
        case ContourClass.Line_H:
        case ContourClass.Line_V:
          return new LineContour(contour);

        case ContourClass.Spiral_General:
          return new SpiralContour();

        case ContourClass.SCurve_General:
          return new SContour();

        case ContourClass.Squiggle_General:
        case ContourClass.Squiggle_H_Locked_LC:
        case ContourClass.Squiggle_V_Locked_LC:
        case ContourClass.Squiggle_H_Locked:
        case ContourClass.Squiggle_V_Locked:
        case ContourClass.Squiggle_H_Roving:
        case ContourClass.Squiggle_V_Roving:
        case ContourClass.Squiggle_R_Roving:
          return new SquiggleContour(contour);

        case ContourClass.Letter_General:
        case ContourClass.Letter_P:
        case ContourClass.Letter_B:
        case ContourClass.Letter_Q:
        case ContourClass.Letter_D:
        case ContourClass.RandLetter:
          return new PContour(contour);

        case ContourClass.RandClosed_Easy:
          return CreateContour(ClosedEasySet[UnityEngine.Random.Range(0, ClosedEasySet.Length)]);
        case ContourClass.RandClosed_Hard:
          return CreateContour(ClosedHardSet[UnityEngine.Random.Range(0, ClosedHardSet.Length)]);
        case ContourClass.RandOpen:
          return CreateContour(OpenSet[UnityEngine.Random.Range(0, OpenSet.Length)]);
        default:
          Debug.LogError($"Unexpected Contour: {contour}");
          return new CircleContour(); // We just default back to a circle in this situation.
      }
    }

    /// <summary>
    /// Draws the contour into a new w×h texture filled with bgColor and returns it as a sprite
    /// pivoted at the bottom-left. Each sub-contour is sampled at 64 points and plotted as a closed
    /// or an open cubic spline.
    /// </summary>
    private Sprite GetContourImage(int w, int h, Color contourColor, Color bgColor) {
      Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
      Color[] pixels = tex.GetPixels();
      for (int i = 0; i < pixels.Length; i++) {
        pixels[i] = bgColor;
      }
      tex.SetPixels(pixels);
      tex.Apply();

      const float delta = 1f / 64; // decided on this amount of precision 

      // Reused for every sub-contour, and every entry is overwritten each time.
      int[] x_points = new int[64];
      int[] y_points = new int[64];

      int padding = 2;
      int viableWidth = w - 1 - 2 * (padding);
      int viableHeight = h - 1 - 2 * (padding);
      foreach (var subContour in contour.GetSubContours()) {
        for (var i = 0; i < 64; ++i) {
          var t = i * delta;

          // Maps [-1,1] to [0,1] and then into the padded area. Example: with w = 200, viableWidth
          // is 195, so pos.x 0.5 gives 2 + round(97.5) = 100, with Math.Round rounding to even.
          var pos = (subContour.GetPosition(t) + new Vector2(1, 1)) / 2;

          x_points[i] = GeneralMath.Clamp(padding + (int)Math.Round(viableWidth * pos.x), 0, (w - 1));

          y_points[i] = GeneralMath.Clamp(padding + (int)Math.Round(viableHeight * pos.y), 0, (h - 1));
        }
        if (subContour.IsClosed == true) {
          BezierCurves.PlotCubicSplineClosedCurve(x_points, y_points, tex, contourColor);
        } else {
          BezierCurves.PlotCubicSpline(x_points, y_points, tex, contourColor);
        }
      }


      tex.Apply();

      return Sprite.Create(tex, new Rect(0.0f, 0.0f, w, h), new Vector2(0, 0));
    }

    #region State Machine
    /// <summary>
    /// Builds the task flow. WaitToStart goes to ExplanationSlide, then Showing; Showing goes to
    /// Feedback or TimeOut, and both return to Showing or end in Done. Quit is reachable from every
    /// state except Feedback, and Done can go back to ExplanationSlide.
    /// </summary>
    StateMachine<GaborContourBool, GaborContourTrigger> ConstructStateMachine() {
      var rtn = new StateMachine<GaborContourBool, GaborContourTrigger>(false);

      var waitToStart = new LambdaState("WaitToStart", WaitEnter);
      var explanation = new UpdatingLambdaState("ExplanationSlide", ExplanationEnter, null, ExplanationUpdate);
      var showing = new UpdatingLambdaState("Showing", ShowingEnter, null, ShowingUpdate);
      var feedback = new LambdaState("Feedback", FeedbackEnter);
      var timeOut = new LambdaState("TimeOut", TimeOutEnter);
      var quit = new LambdaState("Quit", QuitEnter);
      var done = new LambdaState("Done", DoneEnter);

      rtn.AddEntryState(waitToStart);
      rtn.AddState(explanation);
      rtn.AddState(showing);
      rtn.AddState(feedback);
      rtn.AddState(timeOut);
      rtn.AddState(quit);
      rtn.AddState(done);

      //waitToStart
      rtn.AddTransition(waitToStart, explanation, rtn.CreateTriggerCondition(GaborContourTrigger.ExplanationSlide));
      //Explanation
      rtn.AddTransition(explanation, showing, rtn.CreateTriggerCondition(GaborContourTrigger.Showing));
      //showing
      rtn.AddTransition(showing, feedback, rtn.CreateTriggerCondition(GaborContourTrigger.Feedback));
      //feedBack
      rtn.AddTransition(feedback, showing, rtn.CreateTriggerCondition(GaborContourTrigger.Showing));
      //Timeout
      rtn.AddTransition(showing, timeOut, rtn.CreateTriggerCondition(GaborContourTrigger.TimeOut));
      rtn.AddTransition(timeOut, showing, rtn.CreateTriggerCondition(GaborContourTrigger.Showing));
      //panic quit
      rtn.AddTransition(waitToStart, quit, rtn.CreateTriggerCondition(GaborContourTrigger.Quit));
      rtn.AddTransition(explanation, quit, rtn.CreateTriggerCondition(GaborContourTrigger.Quit));
      rtn.AddTransition(showing, quit, rtn.CreateTriggerCondition(GaborContourTrigger.Quit));
      rtn.AddTransition(timeOut, quit, rtn.CreateTriggerCondition(GaborContourTrigger.Quit));
      rtn.AddTransition(done, quit, rtn.CreateTriggerCondition(GaborContourTrigger.Quit));
      // The only way out of Quit; QuitTask fires it.
      rtn.AddTransition(quit, waitToStart, rtn.CreateTriggerCondition(GaborContourTrigger.WaitToStart));
      //Many to One
      rtn.AddTransition(feedback, done, rtn.CreateTriggerCondition(GaborContourTrigger.Done));
      rtn.AddTransition(timeOut, done, rtn.CreateTriggerCondition(GaborContourTrigger.Done));
      //Go back to explanation
      rtn.AddTransition(done, explanation, rtn.CreateTriggerCondition(GaborContourTrigger.ExplanationSlide));

      return rtn;
    }

    void WaitEnter() { }

    void ExplanationEnter() {
      StartCoroutine(ShowGuide());
    }

    /// <summary>
    /// Calls StartTask once the explanation deadline set by ShowGuide has passed.
    /// </summary>
    void ExplanationUpdate() {
      if (Time.time > timeOutTime) {
        StartTask();
      }
    }

    void ActivateExplanation() => gaborStateMachine.ActivateTriggerImmediate(GaborContourTrigger.ExplanationSlide);

    void ShowingEnter() {
      GenerateGabors();
    }

    /// <summary>
    /// Fires TimeOut when no click arrives before the trial's timeOutTime.
    /// </summary>
    void ShowingUpdate() {
      if (Time.time > timeOutTime) {
        ActivateTimeOut();
      }
    }

    void ActivateShowing() => gaborStateMachine.ActivateTriggerImmediate(GaborContourTrigger.Showing);

    void FeedbackEnter() {
      // Uses the event that OnPointerClick stored before it fired the Feedback trigger.
      HandleResponse(cursor.position);
    }

    void ActivateFeedback() => gaborStateMachine.ActivateTriggerImmediate(GaborContourTrigger.Feedback);

    void TimeOutEnter() {
      TimeOut();
    }

    void ActivateTimeOut() => gaborStateMachine.ActivateTriggerImmediate(GaborContourTrigger.TimeOut);

    void QuitEnter() {
      QuitTask();
    }

    void ActivateQuit() => gaborStateMachine.ActivateTriggerImmediate(GaborContourTrigger.Quit);

    void DoneEnter() {
      TaskComplete();
    }

    void ActivateDone() => gaborStateMachine.ActivateTriggerImmediate(GaborContourTrigger.Done);

    void ActivateWaitToStart() => gaborStateMachine.ActivateTriggerImmediate(GaborContourTrigger.WaitToStart);
    #endregion State Machine
  }

}
