/*
 * Runs a timed trail-drawing task: it lays out a grid of labelled circles, takes pen drags from a
 * DrawingImageClient, finds which circle each pen point falls in, and scores circles entered in
 * order as correct or incorrect, giving color fades, sounds and a help arrow. BeginTask stores the
 * stage info and configuration and sets AllowPortraitAcquired. PortraitAcquired then sizes the pen
 * and circles from the DPI, and InitTask picks behaviour per stage type before SetCircleGrid
 * builds the circles. The drag callbacks share lastCorrectCircle, currentPath, the error counters
 * and summaryData. Update drives the demonstration drawer, the fades, the time and error stop
 * rules, and a stage advance that waits for a screenshot. When reconstruction event data is
 * loaded, logged pointer events are replayed, and circle hits come from the logged labels instead
 * of geometry.
 */
using ACT.TrailMaking;
using ACT.Utility;
using RALNOFEN.Drawing;
using RALNOFEN.Localization;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using ACT.TrailMaking;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Scripting;
using Stimuli;
using UnityDebug = UnityEngine.Debug;
using Parameters = RALNOFEN.Parameters;

/// <summary>
/// The task engine for ACT:Connections
/// </summary>
public class TrailMakingTaskEngine : PortraitModePanel {
   /// <summary>
   /// Precomputes, for one pointer position, its normalized image coordinates and the inverse
   /// squared radii, so IsInside can test many circles cheaply. Circle positions are normalized to
   /// 0..1 on each axis, so a round pixel circle becomes an ellipse when the image width and height
   /// differ. For example, with a 1000x2000 image and a 40 px radius, the normalized radii are 0.04
   /// and 0.02, giving inverse squares of 625 and 2500.
   /// </summary>
   private readonly struct CircleCalculator {
      private readonly TrailMakingTaskEngine engine;

      /// <summary>
      /// Pointer position as a fraction of image width and height; only set when isValid.
      /// </summary>
      private readonly float u;
      private readonly float v;

      /// <summary>
      /// Padded radii add circlePixelTolerance and the pen radius to the circle radius, so a stroke
      /// edge touching the circle still counts; they are used for the last correct circle and the
      /// next one.
      /// </summary>
      private readonly float paddedCircleWidthInvSq;
      private readonly float paddedCircleHeightInvSq;

      /// <summary>
      /// Strict radii use the plain circle radius and apply to every other circle.
      /// </summary>
      private readonly float strictCircleWidthInvSq;
      private readonly float strictCircleHeightInvSq;

      /// <summary>
      /// False when the pointer lies outside the image; geometric IsInside then always reports
      /// false.
      /// </summary>
      public readonly bool isValid;

      public CircleCalculator(TrailMakingTaskEngine engine, int x, int y, int imageWidth, int imageHeight) {
         // Zeroes every field first, because a readonly struct constructor must assign all fields
         // and the invalid branch sets only engine and isValid.
         this = default;
         this.engine = engine;

         // Valid coordinates run from 0 to width-1 and from 0 to height-1; anything else leaves
         // the radii at zero.
         isValid = x >= 0 && x < imageWidth && y >= 0 && y < imageHeight;
         if(isValid) {
            u = x / (float)imageWidth;
            v = y / (float)imageHeight;

            // circlePixelRadius is a float, so this is a floating-point division even though
            // imageWidth is an int.
            float scaledCircleRadiusWidth  = engine.circlePixelRadius / imageWidth;
            float scaledCircleRadiusHeight = engine.circlePixelRadius / imageHeight;

            strictCircleWidthInvSq  = 1 / (scaledCircleRadiusWidth * scaledCircleRadiusWidth);
            strictCircleHeightInvSq = 1 / (scaledCircleRadiusHeight * scaledCircleRadiusHeight);

            // For example, a 40 px circle, the 5 px tolerance and a 4 px pen give a padded radius
            // of 49 px before it is normalized.
            float scaledPaddedCircleRadiusWidth  = (engine.circlePixelRadius + circlePixelTolerance + engine.penPixelRadius) / imageWidth;
            float scaledPaddedCircleRadiusHeight = (engine.circlePixelRadius + circlePixelTolerance + engine.penPixelRadius) / imageHeight;

            paddedCircleWidthInvSq  = 1 / (scaledPaddedCircleRadiusWidth * scaledPaddedCircleRadiusWidth);
            paddedCircleHeightInvSq = 1 / (scaledPaddedCircleRadiusHeight * scaledPaddedCircleRadiusHeight);
         }
      }

      public bool IsInside(Circle circle, bool padded) {
         // During reconstruction, geometry is ignored: a circle counts as inside only when its
         // label equals the label set from the replayed EnterCircle or Down events, and the padded
         // flag has no effect.
         if(engine.reconstructionEventData != null) {
            return engine.reconstructInsideCircleLabel == circle.label;
         } else {
            if(!isValid)
               return false;

            float localU = circle.position.x - u;
            float localV = circle.position.y - v;

            float localUSq = localU * localU;
            float localVSq = localV * localV;

            float widthInv  = padded ? paddedCircleWidthInvSq  : strictCircleWidthInvSq;
            float heightInv = padded ? paddedCircleHeightInvSq : strictCircleHeightInvSq;

            // Ellipse test in normalized space. With strict radius 40 px on a 1000 px wide image,
            // a point 0.03 to the right of the center gives 0.0009 * 625 = 0.5625, which is at
            // most 1, so the point is inside.
            return localUSq * widthInv + localVSq * heightInv <= 1;
         }
      }
   }

   /// <summary>
   /// True when no configuration has been loaded yet. It decides whether the pen draws in
   /// drawingColor (FocusAcquired) and whether correct segments are faded from drawingColor to
   /// correctColor (MarkLastLine).
   /// </summary>
   private bool UseDrawingColor {
      get {
         return configurationOptions == null || configurationOptions.UseDrawingColor;
      }
   }

   /// <summary>
   /// Each attribute declares an editable text or bool field with its default. ApplyConfiguration
   /// reads the values back through BatteryManager.GetConfiguration.
   /// </summary>
   [Parameters.PropertyChoiceTitle("Trail Making Options", "TrailMakingOptions")]
   [Parameters.StringFieldDisplay("ContinueButtonText", "Continue Button Text", "Continue")]
   [Parameters.StringFieldDisplay("RestartButtonText", "Restart Button Text", "Restart")]
   [Parameters.StringFieldDisplay("BeginText", "Begin Text", "Begin")]
   [Parameters.StringFieldDisplay("EndText", "End Text", "End")]
   [Parameters.StringFieldDisplay("TimesUpText", "Time's Up Text", "Time's up")]
   [Parameters.StringFieldDisplay("TooManyErrorsText", "Too Many Errors Text", "That's fine")]
   [Parameters.StringFieldDisplay("CompleteText", "Complete Text", "Complete")]
   [Parameters.StringFieldDisplay("TapArrowText", "Tap Arrow Text", "TAP")]
   [Parameters.StringFieldDisplay("RestartArrowText", "Restart Arrow Text", "Restart")]
   [Parameters.StringFieldDisplay("InstructionsTitleText", "Instructions Title Text", "Instructions")]
   [Parameters.StringFieldDisplay("Alphabet", "Alphabet", "ABCDEFGHIJKLMNOPQRSTUVWXYZ")]
   [Parameters.BoolDisplay("UseDrawingColor", "Separate Drawing Color", true)]
   public class ConfigurationOptions : Parameters.CommonPropertyGroup, IBatteryStageConfiguration {
      /// <summary>
      /// Fixed stage name reported through IBatteryStageConfiguration.
      /// </summary>
      public string BatteryStageName {
         get { return "ACT: Trail Making"; }
      }

      [Parameters.DisplayInputField("ContinueButtonText")]
      public string ContinueButtonText { get; set; }

      [Parameters.DisplayInputField("RestartButtonText")]
      public string RestartButtonText { get; set; }

      [Parameters.DisplayInputField("BeginText")]
      public string BeginText { get; set; }
      [Parameters.DisplayInputField("EndText")]
      public string EndText { get; set; }

      [Parameters.DisplayInputField("TooManyErrorsText")]
      public string TooManyErrorsText { get; set; }
      [Parameters.DisplayInputField("TimesUpText")]
      public string TimesUpText { get; set; }
      [Parameters.DisplayInputField("CompleteText")]
      public string CompleteText { get; set; }

      [Parameters.DisplayInputField("RestartArrowText")]
      public string RestartArrowText { get; set; }
      [Parameters.DisplayInputField("TapArrowText")]
      public string TapArrowText { get; set; }
      [Parameters.DisplayInputField("InstructionsTitleText")]
      public string InstructionsTitleText { get; set; }
      /// <summary>
      /// Replacement letters indexed by A–Z position; SetCircleGrid uses them to relabel
      /// single-letter circles.
      /// </summary>
      [Parameters.DisplayInputField("Alphabet")]
      public string Alphabet { get; set; }
      [Parameters.DisplayInputField("UseDrawingColor")]
      public bool UseDrawingColor { get; set; }
   }

   #region Inspector Fields
   [SerializeField, Header("Engine References")]
   private RALNOFENClipPlayer clipPlayer;

   [SerializeField, Header("Task Elements")]
   private Text title;
   [SerializeField]
   private GameObject instructionsFrame;
   [SerializeField]
   private Text instructions;
   [SerializeField]
   private Text shortInstructions;
   [SerializeField]
   private Text completeText;
   [SerializeField]
   private DrawingImageClient drawingImageClient;
   [SerializeField]
   private Button continueButton;
   [SerializeField]
   private Button replayButton;
   [SerializeField]
   private Button quitButton;

   /// <summary>
   /// Sizes are given in a unit and converted to pixels with the DPI in PortraitAcquired.
   /// </summary>
   [SerializeField, Header("Sizes")]
   private SizeUnit penRadiusUnit = SizeUnit.Centimeters;
   [SerializeField]
   private float penRadius = 0.1f;

   [SerializeField]
   private SizeUnit circleRadiusUnit = SizeUnit.Centimeters;
   /// <summary>
   /// Multiplied by radDivisions before conversion, then clamped to a share of the image's shorter
   /// side.
   /// </summary>
   [SerializeField]
   private float circleRadius = 0.67f;

   [SerializeField]
   private SizeUnit maximumContinuePathDistanceUnit = SizeUnit.Centimeters;
   /// <summary>
   /// Largest gap, after conversion to pixels, between a new touch and the existing path for
   /// OnDragBegin to join the stroke onto that path.
   /// </summary>
   [SerializeField]
   private float maximumContinuePathDistance = 0.67f;

   /// <summary>
   /// drawingColor is the live pen color and the start color of correct fades; correctColor is
   /// where those fades end.
   /// </summary>
   [SerializeField, Header("Colors")]
   private Color drawingColor = new Color(0, 0, 0);
   [SerializeField]
   private Color correctColor = new Color(0.36f, 0.36f, 0.36f);
   /// <summary>
   /// Incorrect segments fade from incorrectColor to incorrectFadedColor; circles are tinted with
   /// the two circle colors on correct and wrong entry.
   /// </summary>
   [SerializeField]
   private Color incorrectColor = new Color(1f, 0f, 0f);
   [SerializeField]
   private Color incorrectFadedColor = new Color(1f, 0.5f, 0.5f);
   [SerializeField]
   private Color correctCircleColor = new Color(0f, 1f, 0f);
   [SerializeField]
   private Color incorrectCircleColor = new Color(1f, 0f, 0f);
   /// <summary>
   /// Fade durations in milliseconds. Awake raises the slow time to the fast time if it is smaller,
   /// so the slow fade is never quicker.
   /// </summary>
   [SerializeField]
   private long slowFadeTimeMS = 5000;
   [SerializeField]
   private long fastFadeTimeMS = 500;

   [SerializeField, Header("Prefabs")]
   private GameObject circlePrefab;
   [SerializeField]
   private GameObject arrowPrefab;
   [SerializeField]
   private GameObject startEndPrefab;

   /// <summary>
   /// Passed to the Bouncer that animates the help arrow.
   /// </summary>
   [SerializeField, Header("Instructions")]
   private float arrowBounceLength = 75;
   [SerializeField]
   private float arrowBounceSpeed = 2;
   #endregion Inspector Fields

   /// <summary>
   /// Holds Application.targetFrameRate from FocusAcquired so FocusLost can restore it.
   /// </summary>
   private int originalTargetFramerate = -1;

   private GlobalRuntimeContext taskScriptContext = null;

   // Log accounting fields.
   private TrailMakingBaseStageInfo baseStageInfo = null;

   private float penPixelRadius = 1; // has to initialize to prevent division by zero errors.
   /// <summary>
   /// Replaced in PortraitAcquired; the starting value of 1 keeps CircleCalculator from dividing by
   /// zero before then.
   /// </summary>
   private float circlePixelRadius = 1;
   private float maximumContinuePathPixelDistance = 1;

   private GameObject arrowGameObject = null;
   private LocalizedText arrowGameObjectLocalizedText = null;

   /// <summary>
   /// Index i here matches circleGrid.Circles[i]; SetCircleGrid clears and refills it from the
   /// pool.
   /// </summary>
   private readonly List<GameObject> circleGameObjects = new List<GameObject>();

   /// <summary>
   /// Index of the latest circle entered in sequence; -1 means the trail has not started. The next
   /// correct circle is always lastCorrectCircle + 1.
   /// </summary>
   private int lastCorrectCircle = -1;
   /// <summary>
   /// Remembers the wrong circle just counted, so staying in it or re-entering it does not add more
   /// errors until SetLastCorrectCircle or EndErrorHelp clears it.
   /// </summary>
   private int lastIncorrectCircle = -1;
   /// <summary>
   /// Circle the pen is currently over, or -1. It lets EnteredCircle skip repeated samples in the
   /// same circle and tells ExitedCircle which circle was left.
   /// </summary>
   private int lastIntersectedCircle = -1;

   /// <summary>
   /// Start time of the current InitTask, used as the timestamp of the battery log entry in
   /// FinishTask.
   /// </summary>
   double taskStartTime = 0;

   /// <summary>
   /// Only InitTask's task-stage case sets this to true; the drag callbacks reject input otherwise.
   /// </summary>
   private bool stateAllowsDrawing = false;


   /// <summary>
   /// Wires the buttons and drawing callbacks and creates the pool. It instantiates the begin, end
   /// and arrow objects once and inactive; they are reparented to circles or buttons later.
   /// </summary>
   private void Awake() {
      // Keeps the slow fade at least as long as the fast fade.
      if(slowFadeTimeMS < fastFadeTimeMS) {
         slowFadeTimeMS = fastFadeTimeMS;
      }

      quitButton.onClick.AddListener(QuitButtonPressed);
      continueButton.onClick.AddListener(ContinueButtonPressed);
      replayButton.onClick.AddListener(ReplayButtonPressed);

      drawingImageClient.DrawMode = DrawingImageClient.DrawModeEnum.Draw;
      drawingImageClient.OnDragBegin = OnDragBegin;
      drawingImageClient.OnDrag = OnDrag;
      drawingImageClient.OnDragEnd = OnDragEnd;
      drawingImageClient.OnRawDragEvent = OnRawDragEvent;

      // Pooled circle objects are activated on checkout and deactivated on check-in, so one set of
      // objects is reused across grids.
      circlePool = new RALNOFEN.DataStructures.Generic.ConstructingPool<GameObject>(BuildCircleObject) {
         onCheckIn = CheckIn,
         onCheckOut = CheckOut,
      };

      beginText = Instantiate(startEndPrefab);
      beginText.transform.localScale = Vector3.one;
      beginText.SetActive(false);

      endText = Instantiate(startEndPrefab);
      endText.transform.localScale = Vector3.one;
      endText.SetActive(false);

      arrowGameObject = Instantiate(arrowPrefab);
      arrowGameObject.transform.localScale = Vector3.one;
      arrowGameObject.SetActive(false);

      arrowGameObjectLocalizedText = arrowGameObject.GetComponentInChildren<LocalizedText>(true);

      arrowBouncer = new Bouncer(arrowGameObject, arrowBounceLength, arrowBounceSpeed);

      // When the global player data is locked, quitting the battery from this panel is not
      // offered.
      if(PlayerData.GlobalData.IsLocked) {
         quitButton.gameObject.SetActive(false);
      }
   }

   /// <summary>
   /// Every event carries "Event" and "t". Extra properties are copied in after them, and the
   /// reconstruction code reads these same keys back. With no open eventLog (non-task stages, or
   /// after FinishTask or FocusLost) the event is dropped.
   /// </summary>
   private void LogEvent(string eventName, LightJson.JsonObject additionalData = null) {
      LightJson.JsonObject newJson = new LightJson.JsonObject {
         { "Event", eventName },
         { "t", Epoch.Time },
      };
      if(additionalData != null) {
         foreach(var property in additionalData) {
            newJson.Add(property.Key, property.Value);
         }
      }
      eventLog?.LogJsonObject(newJson);
   }

   /// <summary>
   /// Set by FinishTask for task stages, so the stage advances in Update only after SaveScreenshot
   /// has cleared savingScreenshot.
   /// </summary>
   bool advanceAfterScreenshot = false;

   /// <summary>
   /// Set by ConfirmQuit; Update resets and aborts on the next frame, and OnDragBegin and OnDrag
   /// refuse input meanwhile.
   /// </summary>
   bool quitting = false;

   /// <summary>
   /// Runs in this order each frame: a pending advance or quit (each ends the frame),
   /// reconstruction replay, the demonstration drawer, fades, the arrow bounce, and finally the
   /// stop and soft-continue checks.
   /// </summary>
   private void Update() {
      // Waits until the screenshot coroutine has written its file before advancing.
      if(advanceAfterScreenshot && !savingScreenshot) {
         advanceAfterScreenshot = false;
         BatteryManager.AdvanceBatteryStage();
         return;
      }
      if(quitting) {
         quitting = false;
         ResetTask();
         BatteryManager.AbortBattery();
         return;
      }

      // Replayed pointer events go through the same drag callbacks as live input, so they are fed
      // before the stop checks below.
      UpdateReconstruction();

      // For demonstration stages, a finished drawer (Update returned false) shows Continue and
      // records the end time. With Loop, the demo restarts once 2 * TimeBetweenNodes has passed
      // since it ended. For example, TimeBetweenNodes 600 restarts it 1200 Epoch.Time units after
      // the end.
      if(sampleDrawer != null) {
         TrailMakingDemonstrationStageInfo demoStageInfo = baseStageInfo as TrailMakingDemonstrationStageInfo;
         if(demoStageInfo != null) {
            if(lastSampleDrawerEndTime != 0) {
               // Restarting clears the drawer and reruns InitTask, which rebuilds the grid and a
               // new SampleDrawer.
               if(Epoch.Time - lastSampleDrawerEndTime > (demoStageInfo.TimeBetweenNodes * 2)) {
                  sampleDrawer.Reset();
                  lastSampleDrawerEndTime = 0;
                  RestartTask();
               }
            } else if(!sampleDrawer.Update()) {
               continueButton.gameObject.SetActive(true);
               sampleDrawerEndTime = Epoch.Time;

               if(demoStageInfo.Loop) {
                  lastSampleDrawerEndTime = Epoch.Time;
               } else {
                  sampleDrawer = null;
               }
            } else {
               // While the drawer is still running, there is no end time to wait on.
               lastSampleDrawerEndTime = 0;
            }
         }
      }

      fadingManager.Update();

      arrowBouncer.Update();

      // Stop rules apply only to task stages with a grid and summary data, and stop being checked
      // once a too-many-errors stop has happened.
      if(baseStageInfo is TrailMakingTaskStageInfo stageInfo && summaryData != null && circleGrid != null && !haveTooManyErrors) {
         // The check applies only while the trail is unfinished, so a completed trail can no
         // longer time out.
         if(lastCorrectCircle < circleGrid.Circles.Length - 1) {
            // Both values are Epoch.Time differences divided by 1000. The per-grid value stays 0
            // until a first correct circle sets lastCorrectCircleTime.
            double elapsedTime           = summaryData.TimeSinceFirstCorrectCircle / 1000d;
            double elapsedTimeInThisGrid = lastCorrectCircleTime > 0 ? (Epoch.Time - lastCorrectCircleTime) / 1000d : 0;
            // ShouldStop decides from elapsed time and the count of help episodes whether to
            // continue, report time up, or stop for errors; isPartnerPrompt picks the soft-stop
            // path.
            TrailMakingStopType stop = stageInfo.TrailMakingErrorBehavior.ShouldStop(elapsedTime, errorCountForExit, out bool isPartnerPrompt);

            if(stop != TrailMakingStopType.Continue) {
               // haveEndedFromErrors makes this branch run once per grid; SetCircleGrid clears it.
               if(!haveEndedFromErrors) {
                  if(baseStageInfo is TrailMakingTaskStageInfo) {
                     summaryData.FinalCorrectCircle();
                  }
                  // A time-up stop leaves haveTooManyErrors false, so drawing is still accepted
                  // afterwards. An error stop sets it, which blocks drawing unless a soft stop
                  // follows.
                  if(stop == TrailMakingStopType.TimesUp) {
                     completeText.GetComponent<LocalizedText>().SetText(configurationOptions.TimesUpText);
                     LogEvent("TimeUp");
                  } else {
                     completeText.GetComponent<LocalizedText>().SetText(configurationOptions.TooManyErrorsText);
                     LogEvent("TooManyErrors");
                     haveTooManyErrors = true;
                  }
                  continueButton.gameObject.SetActive(true);
                  haveEndedFromErrors = true;

                  // On a partner prompt, an intermediate summary and a screenshot are saved, and
                  // haveSoftStopped re-enables drawing despite haveTooManyErrors and keeps
                  // Continue visible through SetLastCorrectCircle.
                  if(isPartnerPrompt) {
                     summaryData.SaveIntermediateSummary();

                     // The index is bumped per screenshot so every file in a session gets its own
                     // number.
                     string filePath = LogManager.GetBinaryFileWritePath(screenshotLogIndex++, "Screenshot", ".png");
                     StartCoroutine(SaveScreenshot(filePath));

                     haveSoftStopped = true;

                     return;
                  }
               }
            } else if(!softContinueReached && stageInfo.SoftContinueTime > 0 && elapsedTimeInThisGrid >= stageInfo.SoftContinueTime) {
               // Shows Continue once when no new correct circle has come for SoftContinueTime. For
               // example, 30 triggers after the per-grid value reaches 30; the flag is cleared on
               // the next correct circle.
               continueButton.gameObject.SetActive(true);
               softContinueReached = true;
            }
         }
      }
   }

   /// <summary>
   /// Reset on each new correct circle and by ResetTask; read in SetLastCorrectCircle for Continue
   /// visibility.
   /// </summary>
   private bool softContinueReached = false;

   #region Task State Management tools

   /// <summary>
   /// First call of a stage. The rest of the setup waits for PortraitAcquired, which
   /// AllowPortraitAcquired enables at the end.
   /// </summary>
   public void BeginTask(TrailMakingBaseStageInfo baseStageInfo, GlobalRuntimeContext scriptContext) {
      taskScriptContext = scriptContext;
      this.baseStageInfo = baseStageInfo;
      // Parameters are resolved against the script context before anything reads them.
      this.baseStageInfo.InitializeParameters(taskScriptContext);

      advanceAfterScreenshot = false;

      // Must run before any use of configurationOptions, which InitTask, SetCircleGrid and the
      // arrow code dereference.
      ApplyConfiguration();

      title.gameObject.SetActive(false);
      instructionsFrame.SetActive(false);
      instructions.gameObject.SetActive(false);
      shortInstructions.gameObject.SetActive(false);
      continueButton.gameObject.SetActive(false);
      replayButton.gameObject.SetActive(false);
      completeText.gameObject.SetActive(false);

      // Drawing stays off until InitTask enables it for task stages.
      stateAllowsDrawing = false;

      sampleDrawer = null;
      sampleDrawerEndTime = 0;
      lastSampleDrawerEndTime = 0;

      AllowPortraitAcquired = true;
   }

   /// <summary>
   /// Sizes the pen and circles for the current DPI and image, overrides them from logged values
   /// when replaying, then starts the stage through InitTask.
   /// </summary>
   protected override void PortraitAcquired() {
      // Clears reconstruction state and restores the drawing image anchors to full size.
      ResetReconstruction();

      // Set up data and drawing tools.
      summaryData = new TrailMakingTaskSummaryData();

      {
         // The pen radius is applied to the drawing client immediately, and again in
         // FocusAcquired.
         penPixelRadius = DrawingMath.ConvertToPixels(penRadiusUnit, penRadius, DPI);
         drawingImageClient.SetDrawRadius(SizeUnit.Pixels, penPixelRadius);

         // Image size in inches, because pixel counts are divided by dots per inch.
         float width = (float)drawingImageClient.ImageWidth / (float)DPI;
         float height = (float)drawingImageClient.ImageHeight / (float)DPI;
         // Current implementation assumes portrait mode.
         float xDivisions = width / 8.5f;
         // radDivisions is the smaller of width / 8.5 and height / 11. For a 6 x 9 inch image that
         // is min(0.706, 0.818) = 0.706, so a 0.67 cm circle radius becomes about 0.47 cm.
         float yDivisions = height / 11f;
         float radDivisions = Mathf.Min(xDivisions, yDivisions);
         circlePixelRadius = DrawingMath.ConvertToPixels(circleRadiusUnit, circleRadius * radDivisions, DPI);
         maximumContinuePathPixelDistance = DrawingMath.ConvertToPixels(maximumContinuePathDistanceUnit, maximumContinuePathDistance, DPI);

         // The radius is clamped between 2.5% and 5% of the shorter image side. With a 1200 px
         // side that is 30 to 60 px, so a computed 80 px becomes 60 px.
         float maxLength = Mathf.Min(drawingImageClient.ImageWidth, drawingImageClient.ImageHeight);
         float ratio = circlePixelRadius / maxLength;
         if(ratio > 0.05f) { // enforce maximum size of circle
            circlePixelRadius = maxLength * 0.05f;
         } else if(ratio < 0.025f) { // enforce minimum size of circle
            circlePixelRadius = maxLength * 0.025f;
         }
      }
      // When replaying, the logged pen and circle radii from the first event's CircleInfo replace
      // the local ones. The continue distance is scaled by the same ratio; for example, logged 40
      // px against a local 50 px gives a factor of 0.8.
      if(reconstructionEventData != null) {
         var info = (LightJson.JsonObject)((LightJson.JsonObject)reconstructionEventData[0])["CircleInfo"];
         penPixelRadius = (int)info["PenPixelRadius"];
         float reconstructionCirclePixelRadius = (int)info["CirclePixelRadius"];
         float reconstructionScaling = reconstructionCirclePixelRadius / circlePixelRadius;
         circlePixelRadius = reconstructionCirclePixelRadius;
         maximumContinuePathPixelDistance *= reconstructionScaling;
      }

      // InitTask relies on the radii computed above, because SetCircleGrid sizes the circle
      // objects from circlePixelRadius.
      InitTask();
   }

   /// <summary>
   /// Uses the DPI recorded in a reconstruction file when one is loaded, so replayed sizes match
   /// the recording; otherwise uses the screen's own DPI.
   /// </summary>
   float DPI {
      get {
         if(reconstructionOverrideDPI > 0) {
            return reconstructionOverrideDPI;
         } else {
            return Screen.dpi;
         }
      }
   }

   /// <summary>
   /// Returns whether a new stroke may begin at (x, y). Returning false makes the drawing client
   /// ignore the stroke; the checks below run in priority order.
   /// </summary>
   bool OnDragBegin(int x, int y) {
      if(quitting) {
         return false;
      }

      if(circleGrid == null) {
         return false;
      }

      if(circleGrid.Circles.Length == 0) {
         return false;
      }

      if(!stateAllowsDrawing) {
         return false;
      }

      if(summaryData == null) {
         return false;
      }

      // An error stop blocks new strokes unless a partner-prompt soft stop has reopened drawing.
      if(haveTooManyErrors && !haveSoftStopped) {
         return false;
      }

      var imageWidth = drawingImageClient.ImageWidth;
      var imageHeight = drawingImageClient.ImageHeight;

      // A zero-sized image would make CircleCalculator divide by zero.
      if(imageWidth < 1 || imageHeight < 1) {
         return false;
      }

      // Pause and touch statistics are recorded only for scored task stages.
      if(baseStageInfo is TrailMakingTaskStageInfo) {
         summaryData.InitPause(x, y);
         summaryData.RecordTouch();
      }

      var calculator = new CircleCalculator(this, x, y, imageWidth, imageHeight);

      // In case we are just starting the trail, the user can start at the first circle only.
      if(lastCorrectCircle < 0) {
         // Before any correct circle, a stroke may only start inside the padded first circle.
         return calculator.IsInside(circleGrid.Circles[0], true);
      }

      // If we are touching the last correct circle, then erase everything
      // that falls outside of the circle, indicating that the user
      // is going back to the start of their delta.
      //
      // Whats left is the portion of the line that
      // falls within the last correct circle.
      // I.e., we are erasing the incorrect part of the line.
      if(lastCorrectCircle < circleGrid.Circles.Length && calculator.IsInside(circleGrid.Circles[lastCorrectCircle], true)) {
         // Starting back inside the last correct circle always works: it ends any help episode,
         // lifts forceRestartDrawing and fades the red path.
         EndErrorHelp();
         return true;
      }

      // During a help episode, the only accepted start is the last correct circle (above).
      if(forceRestartDrawing) {
         return false;
      }

      // Otherwise, a touch close to the current unfinished path resumes it. A linear scan finds
      // the nearest path point; with a 25 px limit the squared threshold is 625, so a point 20 px
      // away (400) joins.
      if(currentPath != null && currentPath.Count > 0) {
         // Continue line if the user is close to it.
         Vector2Int closestPt = new Vector2Int(0, 0);
         float closestSqMag = float.MaxValue;
         foreach(Vector2Int pt in currentPath) {
            float xDif = pt.x - x;
            float yDif = pt.y - y;
            float sqMag = xDif * xDif + yDif * yDif;
            if(closestSqMag > sqMag) {
               closestPt = pt;
               closestSqMag = sqMag;
            }
         }
         if(closestSqMag <= maximumContinuePathPixelDistance * maximumContinuePathPixelDistance) {
            // Bridges the gap on the image so the resumed stroke looks continuous; the bridge
            // points are not added to currentPath.
            BezierCurves.PlotLine(closestPt.x, closestPt.y, x, y, drawingImageClient.DrawOnImage);
            return true;
         }
      }

      // Touches far from both the last correct circle and the path are rejected.
      return false;
   }

   /// <summary>
   /// Handles each accepted drag sample. It appends the sample to currentPath, records movement
   /// statistics, and then either processes entry into a circle or treats the sample as outside
   /// every circle.
   /// </summary>
   void OnDrag(int x, int y) {
      if(quitting) {
         return;
      }

      if(circleGrid == null) {
         return;
      }

      if(circleGrid.Circles.Length == 0) {
         return;
      }

      if(!stateAllowsDrawing) {
         return;
      }

      if(summaryData == null) {
         return;
      }

      // Unlike OnDragBegin, every sample is refused during a help episode, since the stroke was
      // ended by EndCurrentDrag.
      if(forceRestartDrawing) {
         return;
      }

      if(haveTooManyErrors && !haveSoftStopped) {
         return;
      }

      var imageWidth = drawingImageClient.ImageWidth;
      var imageHeight = drawingImageClient.ImageHeight;

      if(imageWidth < 1 || imageHeight < 1) {
         return;
      }

      if(baseStageInfo is TrailMakingTaskStageInfo) {
         summaryData.RecordPause(x, y);

         // Adds the distance from the previous path point, so the accumulated length is the sum of
         // sample-to-sample steps.
         if(currentPath.Count > 0) {
            summaryData.AppendBetweenCirclesDistanceTraveled(Vector2Int.Distance(currentPath.Last(), new Vector2Int(x, y)));
         }
      }

      // The path grows until MarkLastLine hands it to a fade and starts a new list.
      currentPath.Add(new Vector2Int(x, y));

      // Finds the first circle in array order whose ellipse, padded or strict, contains the point.
      int overCircleIndex = GetOverCircleIndex(x, y);

      if(overCircleIndex >= 0) { // over circle
         // EnteredCircle returns false only when a wrong circle is ignored inside the IsInSafeArea
         // corridor. lastIntersectedCircle then stays unchanged, so the next sample in that circle
         // is judged again.
         if(EnteredCircle(overCircleIndex, x, y)) {
            lastIntersectedCircle = overCircleIndex;
         }
      } else { // not over circle
         // Runs for every sample outside all circles. Because lastIntersectedCircle becomes -1
         // right after, the ExitCircle log is written once per exit.
         ExitedCircle(x, y);
         lastIntersectedCircle = -1;
      }
   }

   /// <summary>
   /// Records where the pen lifted. Once the final circle has been reached, further drawing is
   /// switched off.
   /// </summary>
   private void OnDragEnd(int x, int y) {
      if(summaryData != null && baseStageInfo is TrailMakingTaskStageInfo) {
         summaryData.RecordPause(x, y);
         summaryData.RecordLift();
      }
      if(circleGrid != null && lastCorrectCircle == circleGrid.Circles.Length - 1) {
         drawingImageClient.AllowDrawing = false;
      }
      lastIntersectedCircle = -1;
   }

   /// <summary>
   /// Makes sure only the first invalid pressure value is reported.
   /// </summary>
   bool loggedNaNPressure = false;

   /// <summary>
   /// Sees every raw pointer event for statistics and the event log. Unlike OnDrag it does not
   /// check stateAllowsDrawing, so raw events are logged even when scoring ignores them;
   /// summaryData calls are null-conditional.
   /// </summary>
   void OnRawDragEvent(DrawingImageClient.RawDragEventType type, PointerEventData eventData, int x, int y) {
      if(circleGrid == null) {
         return;
      }

      if(forceRestartDrawing) {
         return;
      }

      if(haveTooManyErrors && !haveSoftStopped) {
         return;
      }

      var imageWidth = drawingImageClient.ImageWidth;
      var imageHeight = drawingImageClient.ImageHeight;

      if(imageWidth < 1 || imageHeight < 1) {
         return;
      }

      double pressure = 0;

      // Pressure stays 0 unless the pointer id maps to an entry in Input.touches; Unity's mouse
      // pointer ids are negative, so mouse input keeps 0.
      if(eventData != null && eventData.pointerId >= 0 && eventData.pointerId < Input.touches.Length) {
         Touch touch = Input.touches[eventData.pointerId];
         pressure = touch.pressure;
         // NaN and infinite pressure values are stored as 0 so the statistics and JSON stay
         // numeric.
         if(double.IsNaN(pressure) || double.IsInfinity(pressure)) {
            double invalidPressure = pressure;
            pressure = 0;
            if(!loggedNaNPressure) {
               UnityDebug.LogError($"Trails encountered invalid pressure value: {invalidPressure}");
               loggedNaNPressure = true;
            }
         }
      }

      switch(type) {
         case DrawingImageClient.RawDragEventType.Down:
            if(baseStageInfo is TrailMakingTaskStageInfo) {
               summaryData?.InitRawStats(x, y);
               LogEvent("Down", new LightJson.JsonObject {
                  { "x", x },
                  { "y", y },
               });
            }
            break;
         case DrawingImageClient.RawDragEventType.Drag:
            // Uses the same padding rule as GetOverCircleIndex, padding only the last correct
            // circle and the next one, so the two agree on what is inside.
            bool isInsideCircle = false;
            {
               var calculator = new CircleCalculator(this, x, y, imageWidth, imageHeight);
               for(int i = 0; i < circleGrid.Circles.Length; ++i) {
                  Circle circle = circleGrid.Circles[i];
                  bool padded = i == lastCorrectCircle || i == lastCorrectCircle + 1;
                  if(calculator.IsInside(circle, padded)) {
                     isInsideCircle = true;
                     break;
                  }
               }
            }
            if(baseStageInfo is TrailMakingTaskStageInfo) {
               // Drag events carry pressure under "p"; Down and Up events carry only coordinates.
               summaryData?.RecordRawStats(x, y, pressure, isInsideCircle);
               LogEvent("Drag", new LightJson.JsonObject {
                  { "x", x },
                  { "y", y },
                  { "p", pressure },
               });
            }
            break;
         case DrawingImageClient.RawDragEventType.Up:
            if(baseStageInfo is TrailMakingTaskStageInfo) {
               // Raw stats are reset on lift; the next Down starts them again through
               // InitRawStats.
               summaryData?.ResetRawStats();
               LogEvent("Up", new LightJson.JsonObject {
                  { "x", x },
                  { "y", y },
               });
            }
            break;
      }
   }

   #endregion Task State Management tools

   #region Button pressed delegates

   /// <summary>
   /// Ends the current segment as correct or incorrect. Without a separate drawing color, correct
   /// strokes are already in correctColor, so the segment is only cut off and the running fades are
   /// sped up. Otherwise correct segments fade quickly from drawingColor to correctColor, and
   /// incorrect ones slowly from incorrectColor to incorrectFadedColor.
   /// </summary>
   void MarkLastLine(bool isCorrect) {
      if(isCorrect && !UseDrawingColor) {
         fadingManager.ApplyFasterFadeTime(fastFadeTimeMS);
         // Starts a new list so the next segment begins empty.
         currentPath = new List<Vector2Int>(currentPath.Count);
         return;
      }
      MarkLastLine(isCorrect ? drawingColor : incorrectColor, isCorrect ? correctColor : incorrectFadedColor, isCorrect);
   }
   /// <summary>
   /// applyFasterFadeTime both speeds up the fades already running and picks the fast duration for
   /// the new one.
   /// </summary>
   void MarkLastLine(Color startColor, Color endColor, bool applyFasterFadeTime) {
      if(applyFasterFadeTime) {
         fadingManager.ApplyFasterFadeTime(fastFadeTimeMS);
      }
      // An empty segment adds no fade.
      if(currentPath.Count > 0) {
         fadingManager.Add(new FadingPath(drawingImageClient, currentPath, startColor, endColor, applyFasterFadeTime ? fastFadeTimeMS : slowFadeTimeMS));
         currentPath = new List<Vector2Int>(currentPath.Count);
      }
   }

   /// <summary>
   /// Returns the index of the first circle containing (x, y), or -1. The last correct circle and
   /// its successor get the padded radius, so with lastCorrectCircle 3, circles 3 and 4 are padded.
   /// </summary>
   private int GetOverCircleIndex(int x, int y) {
      int overCircleIndex = -1;
      var calculator = new CircleCalculator(this, x, y, drawingImageClient.ImageWidth, drawingImageClient.ImageHeight);
      if(calculator.isValid) {
         Circle[] circles = circleGrid.Circles;
         for(int i = 0; i < circles.Length; ++i) {
            Circle circle = circles[i];
            bool padded = i == lastCorrectCircle || i == lastCorrectCircle + 1;
            if(calculator.IsInside(circle, padded)) {
               overCircleIndex = i;
               break;
            }
         }
      }
      return overCircleIndex;
   }

   /// <summary>
   /// Processes entry into circle overCircleIndex and returns true if the sample should count as
   /// being in that circle. Further samples in the same circle return at once.
   /// </summary>
   private bool EnteredCircle(int overCircleIndex, int x, int y) {
      if(lastIntersectedCircle == overCircleIndex) {
         return true;
      }

      // New circle entered.
      bool playSound = baseStageInfo is TrailMakingGridStageInfo gridStageInfo && gridStageInfo.PlaySound;

      // The logged "correct" flag uses the same rule as the branch below.
      if(baseStageInfo is TrailMakingTaskStageInfo) {
         LogEvent("EnterCircle", new LightJson.JsonObject {
            { "label", circleGrid.Circles[overCircleIndex].label },
            { "x", x },
            { "y", y },
            { "correct", lastCorrectCircle + 1 == overCircleIndex },
         });
      }
      // Correct means the circle right after the last correct one. For example, with
      // lastCorrectCircle 2, entering circle 3 is correct and entering 5 is an error.
      if(lastCorrectCircle + 1 == overCircleIndex) {
         if(baseStageInfo is TrailMakingTaskStageInfo) {
            // Passes whether the circle label starts with a letter to the summary statistics.
            summaryData?.RecordEnteredCorrectCircle(x, y, char.IsLetter(circleGrid.Circles[overCircleIndex].label[0]));
            summaryData?.IncrementCorrect();
         }

         // User entered the correct circle.
         // Sound/Visual feedback.
         if(lastCorrectCircle >= 0 && lastCorrectCircle < circleGameObjects.Count) {
            // The previous correct circle fades to black quickly once its successor is reached.
            FadeCircleImage(circleGameObjects[lastCorrectCircle], true);
         }
         SetCircleColor(circleGameObjects[overCircleIndex], correctCircleColor);
         // Mark the last line.
         MarkLastLine(true);
         // A correct entry ends the current run of errors counted toward help.
         errorCountForHelping = 0;

         // Advance or end the trail.
         if(overCircleIndex < circleGrid.Circles.Length - 1) {
            // The tone depends on the circle index, so each step in the trail sounds different.
            if(playSound) {
               clipPlayer.PlayStream(new HarmonicComplex(overCircleIndex, NoteProgression.Scale, 1, 3, 0.2).stream, false);
            }
         } else {
            // The final circle plays a fanfare and fades itself, since no later circle will fade
            // it.
            if(playSound) {
               clipPlayer.PlayStream(Fanfare.LevelCompleteFanfare().stream, false);
            }
            FadeCircleImage(circleGameObjects[overCircleIndex], true);
         }
         // Called after the feedback because it moves lastCorrectCircle, which the checks above
         // compare against. It also clears lastIncorrectCircle and may show Continue.
         SetLastCorrectCircle(overCircleIndex);
      } else if(lastCorrectCircle != overCircleIndex && lastIncorrectCircle != overCircleIndex) {
         // User entered an incorrect circle.

         if(safeAreaEnabled && IsInSafeArea(new Vector2Int(x, y))) {
            // With the IsInSafeArea option on, a wrong circle crossed near the line between the
            // current pair is ignored and not recorded as intersected.
            return false;
         }

         // Sound/Visual feedback.
         IncrementErrorCount();
         // Mark the last line.
         MarkLastLine(false);
         // The wrong circle turns to the incorrect color, then fades slowly to black.
         SetCircleColor(circleGameObjects[overCircleIndex], incorrectCircleColor);
         // Fade out the incorrect circle.
         FadeCircleImage(circleGameObjects[overCircleIndex], false);
         if(playSound) {
            clipPlayer.PlayStream(new FeedbackChords(false, overCircleIndex, NoteProgression.Scale, 1, 3).stream, false);
         }
         // Stops the same wrong circle from counting again while the pen stays on it or comes back
         // to it.
         lastIncorrectCircle = overCircleIndex;
      }

      // Re-entering the last correct circle or the same wrong circle lands here without changes.
      return true;
   }

   /// <summary>
   /// Handles a sample outside all circles: it logs the exit once, ends a correct segment when
   /// leaving the last correct circle, and locks drawing after the final circle.
   /// </summary>
   void ExitedCircle(int x, int y) {
      if(lastIntersectedCircle >= 0 && baseStageInfo is TrailMakingTaskStageInfo) {
         LogEvent("ExitCircle", new LightJson.JsonObject {
            { "label", circleGrid.Circles[lastIntersectedCircle].label },
            { "x", x },
            { "y", y },
         });
      }
      // Leaving the last correct circle commits the stroke so far as a correct segment, so only
      // the part drawn afterwards can later be marked wrong.
      if(lastIntersectedCircle == lastCorrectCircle) {
         MarkLastLine(true);
      }

      if(baseStageInfo is TrailMakingTaskStageInfo) {
         summaryData?.RecordExitedCorrectCircle(x, y);
      }

      // Once the final circle is reached, leaving it ends all further drawing.
      if(lastCorrectCircle == circleGrid.Circles.Length - 1) {
         drawingImageClient.AllowDrawing = false;
      }
   }

   /// <summary>
   /// Counts an error in the summary. After the trail has started, it also counts toward help and
   /// may start a help episode that forces the user back to the last correct circle.
   /// </summary>
   void IncrementErrorCount() {
      if(baseStageInfo is TrailMakingTaskStageInfo) {
         summaryData?.IncrementError();
      }

      // Errors before the first correct circle reset the help count instead of adding to it.
      if(lastCorrectCircle >= 0) {
         // Count how many times they've tried to trace from last correct circle.
         errorCountForHelping++;

         if(baseStageInfo is TrailMakingTaskStageInfo stageInfo) {
            // Help starts when the count reaches HelpOnErrorThreshold (0 disables it). With the
            // safe timer on, at least 1.5 times the average time between correct circles must also
            // have passed; an average of 4000 needs 6000.
            if(stageInfo.HelpOnErrorThreshold > 0 && errorCountForHelping >= stageInfo.HelpOnErrorThreshold
               && (!safeTimeEnabled || summaryData.TimeSinceLatestCorrectCircle >= summaryData.AverageTimeBetweenCorrectCircles * 1.5f)) {
               // Show how to complete trace from last correct circle.

               currentRedPath = currentPath;
               // The red path is kept in currentRedPath so EndErrorHelp can later fade it on to
               // correctColor.
               MarkLastLine(incorrectColor, incorrectFadedColor, true);

               summaryData?.IncrementHelp();

               LogEvent("ErrorHelp");

               // Ends the stroke. forceRestartDrawing then blocks drags until a touch starts in
               // the last correct circle.
               drawingImageClient.EndCurrentDrag();

               forceRestartDrawing = true;
               errorCountForHelping = 0;
               // Each help episode counts once toward the error-exit rule checked in Update.
               errorCountForExit++;
               // Elapsed time is passed as 0 so only the error count decides here whether to show
               // the arrow.
               TrailMakingStopType stop = stageInfo.TrailMakingErrorBehavior.ShouldStop(0, errorCountForExit, out bool isPartnerPrompt);

               // The restart arrow is placed on the last correct circle, except when this episode
               // will end the task for too many errors without a partner prompt.
               if(stop != TrailMakingStopType.TooManyErrors || isPartnerPrompt) {
                  RectTransform newParent = circleGameObjects[lastCorrectCircle].GetComponent<RectTransform>();
                  arrowGameObject.transform.SetParent(newParent, false);
                  arrowGameObject.SetActive(true);
                  arrowGameObjectLocalizedText.SetText(configurationOptions.RestartArrowText);
               }
            }
         } else if(baseStageInfo is TrailMakingDemonstrationStageInfo) {
            // Demonstration stages show help on every error after the start, with no threshold and
            // without forcing a restart.
            currentRedPath = currentPath;
            MarkLastLine(incorrectColor, incorrectFadedColor, true);

            RectTransform newParent = circleGameObjects[lastCorrectCircle].GetComponent<RectTransform>();
            arrowGameObject.transform.SetParent(newParent, false);
            arrowGameObject.SetActive(true);
            arrowGameObjectLocalizedText.SetText(configurationOptions.RestartArrowText);
         }
      } else {
         errorCountForHelping = 0;
      }
   }

   /// <summary>
   /// Ends a help episode: it clears the restart lock and counters, returns the arrow to the
   /// continue button or hides it, and fades the kept red path to correctColor.
   /// </summary>
   void EndErrorHelp() {
      forceRestartDrawing = false;
      errorCountForHelping = 0;
      lastIncorrectCircle = -1;
      AttachArrowGameObject();

      if(currentRedPath != null && currentRedPath.Count > 0) {
         fadingManager.Add(new FadingPath(drawingImageClient, currentRedPath, incorrectFadedColor, correctColor, fastFadeTimeMS));
         currentRedPath = null;
      }
   }

   /// <summary>
   /// Tints the first Image found among the circle's children; a missing object or image is
   /// ignored.
   /// </summary>
   void SetCircleColor(GameObject circleObject, Color color) {
      var image = circleObject != null ? circleObject.GetComponentInChildren<Image>() : null;
      if(image != null) {
         image.color = color;
      }
   }

   /// <summary>
   /// Fades from the image's current color to black, fast or slow, through the shared
   /// fadingManager.
   /// </summary>
   void FadeCircleImage(GameObject circleObject, bool fastFade) {
      var image = circleObject != null ? circleObject.GetComponentInChildren<Image>() : null;
      if(image == null) {
         return;
      }

      fadingManager.Add(new FadingImage(image, image.color, Color.black, fastFade ? fastFadeTimeMS : slowFadeTimeMS));
   }

   /// <summary>
   /// Asks for confirmation; only Yes proceeds, and an unexpected response is logged.
   /// </summary>
   private void QuitButtonPressed() {
      ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?",
      response => {
         switch(response) {
            case ModalDialog.Response.Yes:
               ConfirmQuit();
               break;
            case ModalDialog.Response.No:
               break;
            default:
               UnityDebug.LogError($"Unexpected ModalDialog.Response: {response}");
               break;
         }
      }, null, true);
   }

   /// <summary>
   /// Continue always finishes the stage, whatever state it is in.
   /// </summary>
   private void ContinueButtonPressed() {
      FinishTask();
   }

   /// <summary>
   /// Public so reconstruction can replay a "Restart" event through the same path.
   /// </summary>
   public void ReplayButtonPressed() {
      RestartTask();
   }

   /// <summary>
   /// Stops audio now, but the reset and battery abort wait for the next Update so they do not run
   /// inside the dialog callback.
   /// </summary>
   void ConfirmQuit() {
      clipPlayer.Stop(false);
      quitting = true;
   }
   #endregion Button pressed delegates

   /// <summary>
   /// Rebuilds the board for a grid, or for none. It orients the grid, resets all per-grid progress
   /// and flags, places pooled circle objects, sets up begin and end markers and the demo drawer,
   /// and draws the first guide line.
   /// </summary>
   public void SetCircleGrid(CircleGrid circleGrid, bool mirrorHorizontal, bool mirrorVertical) {
      RectTransform myRT = drawingImageClient.GetComponent<RectTransform>();

      // Orientation is chosen from the drawing rect's aspect; a wider-than-tall rect counts as
      // wide.
      Vector2 diSize = new Vector2(myRT.rect.width, myRT.rect.height);
      bool wideImageRatio = diSize.x > diSize.y;
      circleGrid = CircleGrid.FixCircleGridOrientation(circleGrid, wideImageRatio, mirrorHorizontal, mirrorVertical);

      // With no grid (instruction stages), Continue stays as InitTask set it.
      if(circleGrid != null) {
         continueButton.gameObject.SetActive(false);
      }

      // All pool objects go back first, then one is checked out for each circle, so leftover
      // circles from an earlier grid are hidden.
      circlePool.CheckInAll();
      beginText.SetActive(false);
      endText.SetActive(false);

      this.circleGrid = circleGrid;
      // Resets trail progress to "not started" and recomputes Continue visibility.
      SetLastCorrectCircle(-1);
      lastIncorrectCircle = -1;
      sampleDrawer = null;
      currentPath = new List<Vector2Int>();
      circleGameObjects.Clear();
      fadingManager.Clear();

      drawingImageClient.ClearImage();

      // Error and stop state is per grid, so a restart or a new grid starts clean.
      errorCountForExit = 0;
      errorCountForHelping = 0;
      forceRestartDrawing = false;
      haveTooManyErrors = false;
      haveEndedFromErrors = false;
      haveSoftStopped = false;

      title.gameObject.SetActive(true);

      if(circleGrid != null) {
         title.text = circleGrid.Label;

         // Circle objects are sized to the diameter in pixels.
         float circleObjectSize = 2 * circlePixelRadius;
         Vector2 circleNamedPixelSize = new Vector2(circleObjectSize, circleObjectSize);

         // For non-sample grids, the bounding box of all circles, widened by one normalized radius
         // on each side, is passed as minimum and extent to Circle.Rescaled. For example, x
         // centers 0.2 to 0.8 with a radius of 0.05 give 0.15 and 0.7.
         if(!circleGrid.IsSample) {
            float circleSizeX = circlePixelRadius / drawingImageClient.ImageWidth;   // normalized circle size given width of drawing image
            float circleSizeY = circlePixelRadius / drawingImageClient.ImageHeight;  // normalized circle size given height of drawing image
            float minX = circleGrid.Circles.Select(circle => circle.position.x - circleSizeX).Min();
            float maxX = circleGrid.Circles.Select(circle => circle.position.x + circleSizeX).Max();
            float minY = circleGrid.Circles.Select(circle => circle.position.y - circleSizeY).Min();
            float maxY = circleGrid.Circles.Select(circle => circle.position.y + circleSizeY).Max();

            circleGrid.ModifyCircles(circle => circle.Rescaled(minX, maxX - minX, minY, maxY - minY));
         }

         foreach(Circle circle in circleGrid.Circles) {
            string label = circle.label;
            // Single A–Z letters, in either case, are replaced by the letter at the same index in
            // the configured Alphabet. For example, "c" uses Alphabet[2]; if the Alphabet is
            // shorter, the label is kept.
            if(label.Length == 1) {
               char upperLabel = char.ToUpperInvariant(label[0]);
               if(upperLabel >= 'A' && upperLabel <= 'Z') {

                  int alphaIndex = upperLabel - 'A';
                  if(alphaIndex < configurationOptions.Alphabet.Length) {
                     label = configurationOptions.Alphabet[alphaIndex].ToString();
                  }
               }
            }

            GameObject circleObject = circlePool.CheckOut();

            RectTransform rt = circleObject.GetComponent<RectTransform>();
            rt.sizeDelta = circleNamedPixelSize;
            // Normalized positions are mapped to local coordinates around the rect's center; x
            // 0.75 in an 800 wide rect gives 200.
            rt.localPosition = new Vector3((circle.position.x - 0.5f) * myRT.rect.width, (circle.position.y - 0.5f) * myRT.rect.height);

            circleObject.GetComponentInChildren<Text>().text = label;
            // Every circle starts black; the fades on entry also go to black.
            circleObject.GetComponentInChildren<Image>().color = Color.black;

            circleGameObjects.Add(circleObject);
         }
         // Begin and end markers need at least two circles so they land on different circles.
         if(baseStageInfo is TrailMakingGridStageInfo gridStageInfo && gridStageInfo.ShowStartEnd) {
            if(circleGameObjects.Count > 1) {
               beginText.transform.SetParent(circleGameObjects.First().GetComponent<RectTransform>(), false);
               beginText.GetComponent<LocalizedText>().SetText(configurationOptions.BeginText);
               beginText.SetActive(true);
               endText.transform.SetParent(circleGameObjects.Last().GetComponent<RectTransform>(), false);
               endText.GetComponent<LocalizedText>().SetText(configurationOptions.EndText);
               endText.SetActive(true);
            }
         }

         if(baseStageInfo is TrailMakingDemonstrationStageInfo demoStageInfo) {
            // In demonstration stages, SampleDrawer produces the points and OnPointChanged runs
            // them through the same circle logic as OnDrag, while user drawing is disabled.
            sampleDrawer = new SampleDrawer(drawingImageClient, circleGrid, demoStageInfo.TimeBetweenNodes, demoStageInfo.DemoNodeCount, demoStageInfo.DemonstrateError) {
               OnPointChanged = (x, y) => {
                  currentPath.Add(new Vector2Int(x, y));

                  int overCircleIndex = GetOverCircleIndex(x, y);

                  if(overCircleIndex >= 0) { // over circle
                     if(lastIntersectedCircle != overCircleIndex) {
                        EnteredCircle(overCircleIndex, x, y);
                        // Coming back to the last correct circle in the demo ends the help episode
                        // at once, as a touch there would in OnDragBegin.
                        if(lastCorrectCircle == overCircleIndex) {
                           EndErrorHelp();
                        }
                     }
                  } else {
                     ExitedCircle(x, y);
                  }

                  // Unlike OnDrag, the intersected index is always updated, including -1 when
                  // outside.
                  lastIntersectedCircle = overCircleIndex;
               }
            };
            drawingImageClient.AllowDrawing = false;
         } else {
            sampleDrawer = null;
            drawingImageClient.AllowDrawing = true;
         }
      } else {
         title.GetComponent<LocalizedText>().SetText(configurationOptions.InstructionsTitleText);
         drawingImageClient.AllowDrawing = false;
      }

      // Draws the first guide segments, if the stage asks for any.
      DrawDemoLine();
   }

   /// <summary>
   /// Pool factory: new circles are parented under the drawing image with unit scale.
   /// </summary>
   GameObject BuildCircleObject() {
      GameObject circleObject = Instantiate(circlePrefab);
      circleObject.transform.SetParent(drawingImageClient.GetComponent<RectTransform>());
      circleObject.transform.localScale = Vector3.one;
      return circleObject;
   }
   void CheckIn(GameObject circleObject) {
      circleObject.SetActive(false);
   }
   void CheckOut(GameObject circleObject) {
      circleObject.SetActive(true);
   }

   /// <summary>
   /// Drops the stage references and per-stage timing flags. The grid, circle objects and
   /// summaryData are left for SetCircleGrid and FinishTask to handle.
   /// </summary>
   private void ResetTask() {
      taskScriptContext = null;
      baseStageInfo = null;
      fadingManager.Clear();

      taskStartTime = 0;
      stateAllowsDrawing = false;
      safeAreaEnabled = false;
      safeTimeEnabled = false;
      softContinueReached = false;
      lastCorrectCircleTime = 0;
      sampleDrawer = null;
   }

   /// <summary>
   /// Configures the UI for the current stage type and builds the grid. A still-open eventLog means
   /// this is a restart within the same stage, so the log continues instead of being created.
   /// </summary>
   private void InitTask() {
      bool continuingFromRestart = eventLog != null;

      switch (baseStageInfo) {
         case TrailMakingInstructionsStageInfo instructionsStageInfo:
            this.instructions.text = instructionsStageInfo.Instructions;
            instructionsFrame.SetActive(true);
            instructions.gameObject.SetActive(true);
            continueButton.gameObject.SetActive(true);
            break;
         // Demonstration setup is done entirely in SetCircleGrid.
         case TrailMakingDemonstrationStageInfo _:

            break;
         case TrailMakingTaskStageInfo _:
            // Replay is only offered in practice mode.
            replayButton.gameObject.SetActive(((TrailMakingTaskStageInfo)baseStageInfo).PracticeMode);
            stateAllowsDrawing = true;

            if(continuingFromRestart) {
               LogEvent("Restart");
            } else {
               // A new event log is opened with the serialized stage and script context.
               eventLog = LogManager.CreateGeneralLog("TrailMakingTaskEvents", baseStageInfo.Serialize(), taskScriptContext.Serialize());
            }

            // The IsInSafeArea and safe-timer options come only from the stop error behaviour,
            // whose ErrorVariable is cleared on each start.
            if(((TrailMakingTaskStageInfo)baseStageInfo).TrailMakingErrorBehavior is TrailMakingErrorBehaviorStop stopErrorBehavior) {
               safeAreaEnabled = stopErrorBehavior.SafeArea;
               safeTimeEnabled = stopErrorBehavior.SafeTimer;
               stopErrorBehavior.ErrorVariable = false;
            } else {
               safeAreaEnabled = false;
               safeTimeEnabled = false;
            }
            break;
         default:
            UnityDebug.LogError("Missing case statement for enum value " + baseStageInfo.GetType().Name);
            break;
      }

      // Only grid stages have a grid; other stages get a null grid, which shows the instructions
      // title.
      if(baseStageInfo is TrailMakingGridStageInfo stageInfo) {
         // Most stage infos will show instructions BEFORE this though. This instruction is just below the circle grid.
         if(!string.IsNullOrWhiteSpace(stageInfo.Instructions)) {
            shortInstructions.gameObject.SetActive(true);
            shortInstructions.text = stageInfo.Instructions;
         }

         // The grid is looked up by the stage's GridType label and mirrored as configured.
         SetCircleGrid(CircleGrid.GetCircleGridByLabel(stageInfo.GridType), stageInfo.MirrorHorizontal, stageInfo.MirrorVertical);
      } else {
         SetCircleGrid(null, false, false);
      }

      // The first logged event of a task carries the parameters and CircleInfo;
      // LoadReconstructionFile reads CircleInfo from it.
      if(!continuingFromRestart && baseStageInfo is TrailMakingTaskStageInfo) {
         LogEvent("Start",
            new LightJson.JsonObject {
               { "Parameters", baseStageInfo.Serialize() },
               { "CircleInfo", GetCircleInfo() },
            }
         );
      }

      // Puts the arrow on the continue button or hides it, and resets its text to the tap text.
      AttachArrowGameObject();
      // Taken after setup, so the battery log time excludes grid building.
      taskStartTime = Epoch.Time;
   }

   /// <summary>
   /// The arrow goes on the continue button only when the stage has ShowContinueArrow and a stage
   /// is active; otherwise it is hidden. Its text is reset either way.
   /// </summary>
   void AttachArrowGameObject() {
      RectTransform newParent = baseStageInfo != null && baseStageInfo.ShowContinueArrow ? continueButton.GetComponent<RectTransform>() : null;
      if(newParent != null) {
         arrowGameObject.transform.SetParent(newParent, false);
         arrowGameObject.SetActive(true);
      } else {
         arrowGameObject.SetActive(false);
      }

      arrowGameObjectLocalizedText.SetText(configurationOptions.TapArrowText);
   }

   /// <summary>
   /// Counts a reset in the summary and reruns InitTask, which keeps the open event log and the
   /// summary data.
   /// </summary>
   void RestartTask() {
      if(baseStageInfo is TrailMakingTaskStageInfo) {
         summaryData.IncrementReset();
      }
      InitTask();
   }

   /// <summary>
   /// Writes the stage's record and leaves the stage. Task stages log the summary, report stats,
   /// close the event log and take a screenshot before advancing in Update; other stages advance
   /// immediately.
   /// </summary>
   void FinishTask() {
      // Log everything is good, then reset task.
      // Record and then save data.
      switch(baseStageInfo) {
         case TrailMakingInstructionsStageInfo _:
            LogManager.GetBatteryLog().LogJsonObject("TrailMakingInstructions", taskStartTime,
               new LightJson.JsonObject {
                  { "Parameters", baseStageInfo.Serialize() },
               }
            );
            break;
         case TrailMakingDemonstrationStageInfo _:
            LogManager.GetBatteryLog().LogJsonObject("TrailMakingDemonstration", taskStartTime,
               new LightJson.JsonObject {
                  { "DemoEndTime", sampleDrawerEndTime },
                  { "Parameters", baseStageInfo.Serialize() },
                  { "CircleInfo", GetCircleInfo() },
               }
            );
            break;
         case TrailMakingTaskStageInfo _:
            // log per-stage data
            summaryData.Log(baseStageInfo.Serialize());
            (baseStageInfo as TrailMakingTaskStageInfo).NotifyStats(summaryData.TotalDrawTime, summaryData.GetErrorCount(), hasCompletedTask);
            // Cleared right after reporting so the next stage starts uncompleted.
            hasCompletedTask = false;

            // record final event
            LogEvent("End");

            // commit per-stage logs
            eventLog?.CloseFile(true);
            // Set to null so the next InitTask opens a new log instead of logging a restart.
            eventLog = null;

            // save a screenshot
            advanceAfterScreenshot = true;
            // The screenshot is saved by a coroutine; advanceAfterScreenshot defers the stage
            // advance until it finishes.
            string filePath = LogManager.GetBinaryFileWritePath(screenshotLogIndex++, "Screenshot", ".png");
            StartCoroutine(SaveScreenshot(filePath));
            break;
         default:
            UnityDebug.LogError("Missing state enum for logging task.");
            break;
      }

      // Outputs go to the script context before ResetTask drops the stage reference.
      baseStageInfo.PopulateScriptContextOutputs(taskScriptContext);
      // Progress to the next state in sequence, or change to a different one.
      summaryData = null;
      PlayerData.Save();
      ResetTask();
      // Prevents a second Continue press; FocusAcquired enables the button again.
      continueButton.interactable = false;

      // Stages without a screenshot advance now; task stages wait for Update.
      if(!advanceAfterScreenshot) {
         BatteryManager.AdvanceBatteryStage();
      }
   }

   /// <summary>
   /// Waits for the end of the frame so ReadPixels captures the fully rendered screen. It then
   /// encodes a screen-sized RGB24 capture to PNG and writes it through LogManager.
   /// </summary>
   IEnumerator SaveScreenshot(string filePath) {
      savingScreenshot = true;
      yield return new WaitForEndOfFrame();

      Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
      texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
      texture.Apply();

      byte[] bytes = texture.EncodeToPNG();
      // The texture is destroyed once its PNG bytes exist.
      Destroy(texture);

      LogManager.LogBinaryFile(bytes, filePath);
      savingScreenshot = false;
   }



   /// <summary>
   /// Moves trail progress to a new index and handles starting and completion. When the index
   /// changes, it restarts timing, clears soft-continue, and draws the next guide line. It always
   /// clears lastIncorrectCircle and recomputes Continue visibility.
   /// </summary>
   private void SetLastCorrectCircle(int newLastCorrectCircle) {
      bool changed = lastCorrectCircle != newLastCorrectCircle;
      lastCorrectCircle = newLastCorrectCircle;
      lastIncorrectCircle = -1;

      bool isComplete = circleGrid != null && lastCorrectCircle == circleGrid.Circles.Length - 1;
      if(changed) {
         // Reaching the first circle starts the timing in the summary.
         if(lastCorrectCircle == 0) {
            if(baseStageInfo is TrailMakingTaskStageInfo) {
               summaryData.FirstCorrectCircle();
            }
         }

         if(isComplete) {
            hasCompletedTask = true;
            if(baseStageInfo is TrailMakingTaskStageInfo) {
               summaryData.FinalCorrectCircle();
            }
            LocalizedText label = completeText.GetComponent<LocalizedText>();
            // A trail finished after time-up keeps the time-up text instead of showing the
            // complete text.
            if(baseStageInfo is TrailMakingTaskStageInfo && label.CurrentText != configurationOptions.TimesUpText) {
               completeText.GetComponent<LocalizedText>().SetText(configurationOptions.CompleteText);
            }
            continueButton.gameObject.SetActive(true);
         }

         softContinueReached = false;
         // Stored for the soft-continue timer and the per-grid elapsed time in Update.
         lastCorrectCircleTime = Epoch.Time;

         // Each advance past the first circle may draw the next guide segment.
         if(lastCorrectCircle > 0) {
            DrawDemoLine();
         }
      }
      if(circleGrid != null) {
         // Continue is visible after a soft stop, a soft-continue timeout, completion, or a
         // finished demo; otherwise it is hidden.
         continueButton.gameObject.SetActive(haveSoftStopped || softContinueReached || isComplete || sampleDrawerEndTime != 0);
      }
   }

   /// <summary>
   /// Draws gray dotted guide lines for task stages with DemonstrateCount. With DemonstrateCount 3
   /// and DemonstrateAllAtStart, the call at the start draws 0→1 and 1→2. Without it, each advance
   /// draws one more segment: 0→1, then 1→2, then 2→3, then nothing.
   /// </summary>
   void DrawDemoLine() {
      if(circleGrid == null) {
         return;
      }

      TrailMakingTaskStageInfo taskStageInfo = baseStageInfo as TrailMakingTaskStageInfo;
      int fromIndex = (lastCorrectCircle < 0) ? 0 : lastCorrectCircle;
      int toIndex = fromIndex + 1;
      // Guides stop at DemonstrateCount and at the last circle. With DemonstrateAllAtStart, every
      // call after the start does nothing because all segments were drawn up front.
      if(taskStageInfo == null || fromIndex >= taskStageInfo.DemonstrateCount || toIndex >= circleGrid.Circles.Length || (fromIndex > 0 && taskStageInfo.DemonstrateAllAtStart)) {
         return;
      }

      do {
         Vector2 img = new Vector2(drawingImageClient.ImageWidth, drawingImageClient.ImageHeight);
         Circle fromCircle = circleGrid.Circles[fromIndex];
         Circle toCircle = circleGrid.Circles[toIndex];
         Vector2 fromVector = fromCircle.position * img;
         Vector2 toVector = toCircle.position * img;
         Vector2Int fromIntVector = new Vector2Int(Mathf.RoundToInt(fromVector.x), Mathf.RoundToInt(fromVector.y));
         Vector2Int toIntVector = new Vector2Int(Mathf.RoundToInt(toVector.x), Mathf.RoundToInt(toVector.y));

         // The guide pen is one fiftieth of the image width; a 1000 px width gives 20 px strokes
         // with dots a third of that.
         float penSize = img.x / 50;
         float dotSize = penSize / 3;
         drawingImageClient.DrawDottedLine(fromIntVector, toIntVector, Color.gray, penSize, dotSize);

         fromIndex++;
         toIndex++;
      } while(taskStageInfo.DemonstrateAllAtStart && fromIndex + 1 < taskStageInfo.DemonstrateCount && toIndex < circleGrid.Circles.Length);
   }

   bool safeAreaEnabled = false;
   bool safeTimeEnabled = false;
   /// <summary>
   /// Half-width of the IsInSafeArea corridor as a fraction of image width.
   /// </summary>
   const float safeAreaHalfLength = 0.061f;
   /// <summary>
   /// Given in pixels; added to both the circle radius and the pen radius for padded hit tests and
   /// the corridor ends.
   /// </summary>
   const float circlePixelTolerance = 5; // padding envelope size around circle

   /// <summary>
   /// Epoch time of the latest change in correct circle; 0 before the first.
   /// </summary>
   double lastCorrectCircleTime = 0;

   /// <summary>
   /// Tests whether a point lies in a rectangle around the line from the last correct circle to the
   /// next one. The rectangle extends past both circle centers by the padded radius and reaches
   /// safeAreaHalfLength of the image width to each side; with a 1000 px width that is 61 px.
   /// </summary>
   bool IsInSafeArea(Vector2Int pt) {
      if(circleGrid == null
         || circleGrid.Circles.Length <= 1
         || drawingImageClient == null
         || drawingImageClient.ImageWidth == 0
         || lastCorrectCircle < 0
         || lastCorrectCircle >= circleGrid.Circles.Length - 1) {
         return false;
      }

      Vector2 img = new Vector2(drawingImageClient.ImageWidth, drawingImageClient.ImageHeight);
      float safeAreaHalfWidth = img.x * safeAreaHalfLength;

      Circle fromCircle = circleGrid.Circles[lastCorrectCircle];
      Circle toCircle = circleGrid.Circles[lastCorrectCircle + 1];
      Vector2 fromVector = fromCircle.position * img;
      Vector2 toVector = toCircle.position * img;
      Vector2 diff = toVector - fromVector;
      Vector2 unitDiff = diff.normalized;

      float padding = (circlePixelRadius + circlePixelTolerance + penPixelRadius);
      // Shifting the start back by the padding makes h_prime the center distance plus twice the
      // padding.
      fromVector -= padding * unitDiff;

      float h_prime = (toVector + padding * unitDiff - fromVector).magnitude; // h' the length of the line padded at both ends

      Vector2 pt_A = pt - fromVector;
      // Projection of the point onto the line's direction, measured from the shifted start.
      float pt_A_dist = Vector2.Dot(unitDiff, pt_A);

      if(pt_A_dist < 0 || pt_A_dist > h_prime) {
         return false;
      }

      Vector2 ptApproximation = pt_A_dist * unitDiff; // use the distance as a vector.
      // The perpendicular offset from the line is what gets compared against the half-width.
      Vector2 ptDiff = pt_A - ptApproximation;

      return ptDiff.magnitude <= safeAreaHalfWidth;
   }



   #region Optional Logging Stuff
   /// <summary>
   /// Open per-task event log; null outside task stages and after FinishTask or FocusLost, in which
   /// case LogEvent drops events.
   /// </summary>
   GeneralPartLog eventLog = null;
   #endregion Optional Logging Stuff

   #region Adding on menu scene Data
   // Data
   private TrailMakingTaskSummaryData summaryData = null;
   #endregion Adding on menu scene Data


   #region Processing and display of results

   /// <summary>
   /// errorCountForExit counts help episodes for the stop rule; errorCountForHelping counts errors
   /// since the last correct circle toward the next help episode.
   /// </summary>
   int errorCountForExit = 0;
   int errorCountForHelping = 0;

   bool forceRestartDrawing = false;
   /// <summary>
   /// Holds the stroke marked red at the start of a help episode until EndErrorHelp fades it to
   /// correctColor.
   /// </summary>
   List<Vector2Int> currentRedPath = new List<Vector2Int>();
   List<Vector2Int> currentPath = new List<Vector2Int>();

   ConfigurationOptions configurationOptions = null;


   /// <summary>
   /// Holds every running path and circle fade; advanced each frame in Update and cleared per grid
   /// and on reset.
   /// </summary>
   readonly FadingManager fadingManager = new FadingManager();

   CircleGrid circleGrid = null;
   RALNOFEN.DataStructures.Generic.ConstructingPool<GameObject> circlePool = null;

   GameObject beginText = null;
   GameObject endText = null;

   SampleDrawer sampleDrawer = null;
   /// <summary>
   /// Nonzero once a demo has finished, which keeps Continue visible in SetLastCorrectCircle; only
   /// BeginTask clears it.
   /// </summary>
   double sampleDrawerEndTime = 0;
   double lastSampleDrawerEndTime = 0;

   Bouncer arrowBouncer = null;

   /// <summary>
   /// haveTooManyErrors blocks input after an error stop; haveEndedFromErrors makes the stop fire
   /// once; haveSoftStopped reopens input after a partner prompt; hasCompletedTask is reported in
   /// FinishTask.
   /// </summary>
   bool haveTooManyErrors = false;
   bool haveEndedFromErrors = false;
   bool haveSoftStopped = false;
   bool hasCompletedTask = false;

   bool savingScreenshot = false;
   int screenshotLogIndex = 0;

   #endregion Processing and display of results

   #region Configuration

   /// <summary>
   /// Loads the current configuration and applies its button and begin texts; BeginTask calls this
   /// before anything reads configurationOptions.
   /// </summary>
   private void ApplyConfiguration() {
      configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();
      continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
      replayButton.GetComponent<LocalizedButton>().SetText(configurationOptions.RestartButtonText);
      beginText.GetComponent<LocalizedText>().SetText(configurationOptions.BeginText);
   }

   /// <summary>
   /// Describes the board for logs: resolution, DPI, radii, tolerance and each circle's label and
   /// pixel position. A grid position of 0.25 on a 1080 px wide image is logged as x 270. With no
   /// grid it returns an empty object.
   /// </summary>
   LightJson.JsonObject GetCircleInfo() {
      var json = new LightJson.JsonObject();
      if(circleGrid == null) {
         return json;
      }

      int width = drawingImageClient.ImageWidth;
      int height = drawingImageClient.ImageHeight;
      json["Label"] = circleGrid.Label;
      json["ResolutionWidth"] = width;
      json["ResolutionHeight"] = height;
      json["ScreenDPI"] = DPI;
      json["CircleCount"] = circleGrid.Circles.Length;
      json["CirclePixelRadius"] = circlePixelRadius;
      json["PenPixelRadius"] = penPixelRadius;
      json["CirclePixelTolerance"] = circlePixelTolerance;

      var circles = new LightJson.JsonArray();
      foreach(var circle in circleGrid.Circles) {
         var circleDescr = new LightJson.JsonObject();
         circleDescr["label"] = circle.label;
         circleDescr["x"] = Mathf.RoundToInt(circle.position.x * width);
         circleDescr["y"] = Mathf.RoundToInt(circle.position.y * height);
         circles.Add(circleDescr);
      }
      json["Circles"] = circles;

      return json;
   }
   #endregion Configuration

   /// <summary>
   /// Sets the frame rate to the display refresh rate until FocusLost restores it. It makes this
   /// image the active drawing target with the current pen radius and color, and enables Continue
   /// again.
   /// </summary>
   public override void FocusAcquired() {
      base.FocusAcquired();
      originalTargetFramerate = Application.targetFrameRate;
      Application.targetFrameRate = Screen.currentResolution.refreshRate;
      drawingImageClient.SetAsActiveImage();
      drawingImageClient.SetDrawRadius(SizeUnit.Pixels, penPixelRadius);
      drawingImageClient.DrawMode = DrawingImageClient.DrawModeEnum.Draw;
      // Without a separate drawing color the pen draws directly in correctColor, which
      // MarkLastLine relies on.
      drawingImageClient.OverrideColor = UseDrawingColor ? drawingColor : correctColor;
      continueButton.interactable = true;
   }

   /// <summary>
   /// Closing the log here means a later InitTask on the same stage opens a new log instead of
   /// logging a restart.
   /// </summary>
   public override void FocusLost() {
      base.FocusLost();
      Application.targetFrameRate = originalTargetFramerate;
      eventLog?.CloseFile(true);
      eventLog = null;
   }

   #region Reconstruction

   LightJson.JsonObject reconstructionPlayback;

   /// <summary>
   /// The logged event array; while it is non-null, CircleCalculator uses labels instead of
   /// geometry and PortraitAcquired uses the logged radii.
   /// </summary>
   LightJson.JsonArray reconstructionEventData;
   Vector2 reconstructionLastPointerLocation = Vector2.zero;
   Vector2 reconstructionLastEnterCircleLocation = Vector2.zero;
   int reconstructionNextEventIndex = 0;
   /// <summary>
   /// The offset makes timestamps replay with their original spacing, starting from the moment the
   /// file was loaded.
   /// </summary>
   double reconstructionEpochTimeOffset = 0; // to be added to Epoch.Time to match the original Epoch.Time of the timestamps
   /// <summary>
   /// Label of the circle the replayed pointer is in, as last logged; null when outside.
   /// </summary>
   string reconstructInsideCircleLabel = null;
   /// <summary>
   /// Logged ScreenDPI; 0 means DPI falls back to the screen's value.
   /// </summary>
   float reconstructionOverrideDPI = 0;

   /// <summary>
   /// Loads a logged event file whose "data" array starts with the Start event. It sets the time
   /// offset and DPI from that event, forces the drawing texture to the logged resolution, and
   /// letterboxes the drawing rect to the logged aspect. For example, a 1000x2000 texture (aspect
   /// 0.5) replaying 1200x1600 (0.75) uses height 1000/0.75/2000 = 0.667, so anchors y run from
   /// 0.167 to 0.833.
   /// </summary>
   private void LoadReconstructionFile(string filePath) {
      try {
         string json = File.ReadAllText(filePath);
         reconstructionPlayback = (LightJson.JsonObject)LightJson.JsonValue.Parse(json);
         reconstructionEventData = (LightJson.JsonArray)reconstructionPlayback["data"];

         var startEvent = (LightJson.JsonObject)reconstructionEventData[0];
         reconstructionEpochTimeOffset = startEvent["t"].AsNumber - Epoch.Time;

         var circleInfo = (LightJson.JsonObject)startEvent["CircleInfo"];

         reconstructionOverrideDPI = (int)circleInfo["ScreenDPI"];
         int width = (int)circleInfo["ResolutionWidth"];
         int height = (int)circleInfo["ResolutionHeight"];
         int drawingTextureWidth = drawingImageClient.ImageWidth;
         int drawingTextureHeight = drawingImageClient.ImageHeight;
         drawingImageClient.OverrideDrawingTextureSize = new Vector2Int(width, height);

         // Event 0 is consumed here, so replay starts at the next event.
         reconstructionNextEventIndex = 1;
         double drawingTextureAspect = (double)drawingTextureWidth / (double)drawingTextureHeight;
         double reconstructionImageAspect = (double)width / (double)height;

         var rt = drawingImageClient.GetComponent<RectTransform>();
         if(reconstructionImageAspect > drawingTextureAspect) {
            // wider, scale height down
            double reconstructHeightInTermsOfWidth = ((double)drawingTextureWidth * (1d / reconstructionImageAspect)) / (double)drawingTextureHeight;
            double cloth = 1d - reconstructHeightInTermsOfWidth;
            rt.anchorMin = new Vector2(0f, (float)(0.5d * cloth));
            rt.anchorMax = new Vector2(1f, (float)(1d - 0.5d * cloth));
         } else if(reconstructionImageAspect < drawingTextureAspect) {
            // narrower, scale width down
            double reconstructWidthInTermsOfHeight = ((double)drawingTextureHeight * reconstructionImageAspect) / (double)drawingTextureWidth;
            double cloth = 1d - reconstructWidthInTermsOfHeight;
            rt.anchorMin = new Vector2((float)(0.5d * cloth), 0f);
            rt.anchorMax = new Vector2((float)(1d - 0.5d * cloth), 1f);
         }
      } catch(System.Exception ex) {
         // Any parse or cast failure is logged, and the fields assigned before it keep their
         // values.
         UnityDebug.LogError($"Failed reconstructing file from path {filePath}: {ex}");
      }
   }

   /// <summary>
   /// Each frame, replays every logged event whose time has come, in log order, through fake
   /// pointer calls on the drawing client.
   /// </summary>
   private void UpdateReconstruction() {
      if(reconstructionEventData == null || reconstructionNextEventIndex >= reconstructionEventData.Count)
         return;

      double time = Epoch.Time + reconstructionEpochTimeOffset;
      // Several events can fire in one frame if their times have passed.
      while(reconstructionNextEventIndex < reconstructionEventData.Count && (double)reconstructionEventData[reconstructionNextEventIndex]["t"] <= time) {
         var obj = (LightJson.JsonObject)reconstructionEventData[reconstructionNextEventIndex++];
         string eventName = obj["Event"].AsString;
         switch(eventName) {
         // Peeks at the next event so a stroke that starts inside a circle has its label set
         // before the fake down reaches OnDragBegin's IsInside.
         case "Down": {
               if(reconstructionNextEventIndex < reconstructionEventData.Count) {
                  var nextObj = (LightJson.JsonObject)reconstructionEventData[reconstructionNextEventIndex];
                  if(nextObj["Event"].AsString == "EnterCircle")
                     reconstructInsideCircleLabel = (string)nextObj["label"];
               }

               // Coordinates are read as ints, as they were logged, and then widened to floats.
               float x = (int)obj["x"];
               float y = (int)obj["y"];
               var xy = new Vector2(x, y);
               drawingImageClient.FakePointerDown(xy);
               reconstructionLastPointerLocation = xy;
            }
            break;
         case "Drag": {
               float x = (int)obj["x"];
               float y = (int)obj["y"];
               var xy = new Vector2(x, y);
               drawingImageClient.FakePointerDrag(reconstructionLastPointerLocation, xy);
               reconstructionLastPointerLocation = xy;
            }
            break;
         case "Up": {
               float x = (int)obj["x"];
               float y = (int)obj["y"];
               var xy = new Vector2(x, y);
               drawingImageClient.FakePointerUp(xy);
               reconstructionLastPointerLocation = xy;
               // After a lift the pointer is no longer in any circle.
               reconstructInsideCircleLabel = null;
            }
            break;
         case "EnterCircle": {
               float x = (int)obj["x"];
               float y = (int)obj["y"];
               reconstructionLastEnterCircleLocation = new Vector2(x, y);
               reconstructInsideCircleLabel = (string)obj["label"];
            }
            break;
         case "ExitCircle":
            reconstructInsideCircleLabel = null;
            break;
         // Moves the fake pointer back to where the circle was last entered, with that circle's
         // label active, then lifts there and clears the label.
         case "ErrorHelp": {
               // We can't guarantee that the event to restart the drawing will only come at the moment once the entered event has appeared,
               // so replicate the case of lifting the pen early to trigger it instead. This case is simpler since it resets visually.
               if(reconstructInsideCircleLabel == null)
                  break;
               // The label is cleared during the move back so that drag is not treated as inside
               // the circle, then restored for the drag in place.
               string circleLabelBackup = reconstructInsideCircleLabel;
               reconstructInsideCircleLabel = null;
               drawingImageClient.FakePointerDrag(reconstructionLastPointerLocation, reconstructionLastEnterCircleLocation);
               reconstructionLastPointerLocation = reconstructionLastEnterCircleLocation;
               reconstructInsideCircleLabel = circleLabelBackup;
               drawingImageClient.FakePointerDrag(reconstructionLastPointerLocation, reconstructionLastPointerLocation);
               
               drawingImageClient.FakePointerUp(reconstructionLastPointerLocation);
               reconstructInsideCircleLabel = null;
            }
            break;
         // Replays a logged restart through the same path as the replay button.
         case "Restart":
            ReplayButtonPressed();
            break;
         }
      }
   }

   /// <summary>
   /// Clears all replay state so normal geometric hit testing and Screen.dpi apply again. It also
   /// removes the texture size override and stretches the drawing rect back to full anchors.
   /// </summary>
   private void ResetReconstruction() {
      reconstructionPlayback = null;
      reconstructionEventData = null;
      reconstructionLastPointerLocation = Vector2.zero;
      reconstructionLastEnterCircleLocation = Vector2.zero;
      reconstructionNextEventIndex = 0;
      reconstructionEpochTimeOffset = 0;
      reconstructInsideCircleLabel = null;
      reconstructionOverrideDPI = 0;

      drawingImageClient.OverrideDrawingTextureSize = Vector2Int.zero;
      var rt = drawingImageClient.GetComponent<RectTransform>();
      rt.anchorMin = Vector2.zero;
      rt.anchorMax = Vector2.one;
   }

   #endregion Reconstruction
}
