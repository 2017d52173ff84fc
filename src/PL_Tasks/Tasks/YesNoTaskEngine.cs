/*
 * Runs a yes/no detection task as a timed state machine. BeginTask reads the task configuration,
 * opens a trial log and queues the inter-trial state; Update then moves through fixation, blanks,
 * presentation, response window, feedback and inter-trial interval whenever the current state's
 * timer runs out or a response arrives. HandleTaskTransition does the entry work of each state and
 * keeps per-trial stimulus values in fields, so later states can show, score and log them. Each
 * trial's correctness goes to the parameter algorithm, and when that algorithm reports done the
 * results are logged and the battery advances. FocusAcquired creates the three Gabor objects that
 * trials draw on, FocusLost destroys them, and a confirmed quit aborts the battery from any state.
 */
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Utility;
using LightJson;
using System;
using Stimuli.PL;
using Stimuli.PL.YesNoTask;
using UnityEngine;
using UnityEngine.UI;

namespace PL
{
    public class YesNoTaskEngine : LinearModePanel
    {
        /// <summary>
        /// The declared order of these states is the trial order. Update and ResponseClicked
        /// advance with taskState + 1, so inserting, removing or reordering a member changes which
        /// state follows which. MAX is not a real state: newTaskState holds it to mean that no
        /// transition is pending.
        /// </summary>
        public enum TaskState
        {
            Menu,
            Fixation,
            PostFixationBlank,
            Presentation,
            PostPresentationBlank,
            ResponseWindow,
            PostResponseBlank,
            Feedback,
            ITI,
            Loopback,
            MAX
        }

        /// <summary>
        /// These four start at MAX as an unset marker and are replaced from the task configuration
        /// in BeginTask. If a display method ran before that, it would reach its default branch and
        /// log an error.
        /// </summary>
        private FixationType fixationType = FixationType.MAX;
        private YesNoResponseType responseType = YesNoResponseType.MAX;
        private VisualFeedbackType visualFeedback = VisualFeedbackType.MAX;
        private AuditoryFeedbackType auditoryFeedback = AuditoryFeedbackType.MAX;

        /// <summary>
        /// The -1 values are placeholders until a run or trial sets them. responseTime is set back
        /// to -1 after every trial, so a trial with no response logs -1 for ResponseTime.
        /// </summary>
        private double taskStartTime = -1.0;

        private double fixationTime = -1.0;
        private double presentationTime = -1.0;
        private double responseTime = -1.0;

        /// <summary>
        /// These hold the current trial's stimulus values. They are drawn once on entry to Fixation
        /// and reused by Presentation and the Feedback log, so a trial's shown and logged values
        /// match.
        /// </summary>
        private double spatialFrequency = -1.0;
        private double contrast = -1.0;
        private double noise = -1.0;
        private double dither = -1.0;
        private double phase = -1.0;
        private double orientation = -1.0;

        private double flankerSeparation = -1.0;
        private double flankerSpatialFrequency = -1.0;
        private double flankerContrast = -1.0;
        private double flankerAOrientation = -1.0;
        private double flankerBOrientation = -1.0;
        private double flankerAPhase = -1.0;
        private double flankerBPhase = -1.0;

        /// <summary>
        /// gaborSize is the side length, in pixels, for the current trial. defaultGaborSize is the
        /// smaller side of the stimulus container, measured in FocusAcquired and passed to
        /// GetGaborSize as the baseline.
        /// </summary>
        private float gaborSize = -1f;
        private float defaultGaborSize = -1f;
        private string assessmentName = string.Empty;

        [Header("Engine References")]

        [SerializeField]
        private RALNOFENClipPlayer clipPlayer = null;

        [Header("Task Displays")]

        [SerializeField]
        private Text parameterDisplay = null;

        [SerializeField]
        private RectTransform stimulusContainer = null;

        [SerializeField]
        private NoiseZone noiseZone = null;

        [Header("Fixation Images")]

        [SerializeField]
        private GameObject fixationCross = null;

        [SerializeField]
        private GameObject fixationBullseye = null;

        [SerializeField]
        private GameObject fixationPoint = null;

        [SerializeField]
        private GameObject fixationTarget = null;

        [Header("Feedback Images")]

        [SerializeField]
        private Image happyEmoticon = null;

        [SerializeField]
        private Image sadEmoticon = null;

        [SerializeField]
        private Image solidCircle = null;

        [Header("Control Elements")]

        [SerializeField]
        private Button quitButton = null;

        [SerializeField]
        private Button yesButton = null;

        [SerializeField]
        private Button noButton = null;

        [SerializeField]
        private Text yesButtonText = null;

        [SerializeField]
        private Text noButtonText = null;

        /// <summary>
        /// Added in Awake. It ties the response buttons to keyboard keys and is disabled as soon as
        /// a response is registered.
        /// </summary>
        private ButtonModifier mod;

        /// <summary>
        /// When true, the response buttons stay visible outside the response window but are still
        /// not clickable there.
        /// </summary>
        private bool alwaysShowResponseButtons = false;

        [Header("Prefabs")]

        [SerializeField]
        private GameObject gaborTemplate = null;

        private GeneralPartLog trialLog = null;
        private bool targetPresent = false;
        private bool response = false;
        private bool lastTrialCorrect = false;
        /// <summary>
        /// Counts correct trials for the Counting sound. It is reset in BeginTask and only grows on
        /// correct trials with that feedback type.
        /// </summary>
        private int hitCount = 0;
        private bool showParams = false;

        private PLAssessmentInfo assessment = null;
        private IYesNoTask yesNoTaskParameters = null;
        private IBinaryOutcomeAlgorithm algorithm = null;
        private GlobalRuntimeContext scriptContext = null;

        private Gabor mainStimulus = null;
        private Gabor flankerA = null;
        private Gabor flankerB = null;
        private int trialNum = 0;

        private TaskState taskState = TaskState.Menu;
        /// <summary>
        /// Holds a queued transition, or MAX when none is pending. It is written by Update,
        /// ResponseClicked and BeginTask, and consumed by HandleTaskTransition.
        /// </summary>
        private TaskState newTaskState;
        private bool quitting = false;

        /// <summary>
        /// The Time.time value after which the current timed state ends. Each timed state sets it
        /// on entry.
        /// </summary>
        private float stateTimer = 0f;

        private void Awake()
        {
            taskState = TaskState.Menu;
            newTaskState = TaskState.MAX;
            trialNum = 0;

            // The lock check appears twice in Awake with the same effect: while player data is
            // locked, the quit button is hidden.
            quitButton.onClick.AddListener(QuitButtonPressed);
            if (RALNOFEN.Users.PlayerData.GlobalData.IsLocked)
            {
                quitButton.gameObject.SetActive(false);
            }

            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);

            yesButton.onClick.AddListener
                (
                    () =>
                    {
                        ResponseClicked(true);
                    }
                );
            noButton.onClick.AddListener
                (
                    () =>
                    {
                        ResponseClicked(false);
                    }
                );
            if (RALNOFEN.Users.PlayerData.GlobalData.IsLocked)
            {
                quitButton.gameObject.SetActive(false);
            }

            // Left arrow or A also answers yes, and right arrow or D answers no. Both routes call
            // ResponseClicked, like a click.
            mod = gameObject.AddComponent<ButtonModifier>();
            mod.MakeButton(
                yesButton,
                () => ResponseClicked(true),
                new KeyCode[] { KeyCode.LeftArrow, KeyCode.A });
            mod.MakeButton(
                noButton,
                () => ResponseClicked(false),
                new KeyCode[] { KeyCode.RightArrow, KeyCode.D });
        }

        private void Update()
        {
            // A quit request or an already queued transition, such as one from ResponseClicked or
            // BeginTask, is handled before any timer check. So a click takes effect on the next
            // frame even if the state's time has not run out.
            if (quitting || newTaskState != TaskState.MAX)
            {
                HandleTaskTransition();
            }
            else
            {
                switch (taskState)
                {
                    case TaskState.Fixation:
                    case TaskState.PostFixationBlank:
                    case TaskState.Presentation:
                    case TaskState.PostPresentationBlank:
                    case TaskState.ResponseWindow:
                    case TaskState.PostResponseBlank:
                    case TaskState.Feedback:
                    case TaskState.ITI:
                        // The comparison is strict and Time.time is fixed within a frame. Even a
                        // state with zero duration therefore lasts until at least the next frame.
                        // For example, a timer set to 3.0 at time 3.0 expires on the first frame
                        // after 3.0. ITI + 1 gives Loopback.
                        if (Time.time > stateTimer)
                        {
                            newTaskState = taskState + 1;
                        }
                        break;

                    // In Menu no timer runs. Only BeginTask or a quit can move the engine out of
                    // it.
                    case TaskState.Menu:
                        break;

                    case TaskState.Loopback:
                    default:
                        Debug.LogError(string.Format("Unexpected TaskState: {0}", taskState));
                        break;
                }

                if (newTaskState != TaskState.MAX)
                {
                    HandleTaskTransition();
                }
            }
        }

        /// <summary>
        /// Performs the entry work for newTaskState, then commits it as taskState and clears the
        /// queue at the bottom. goto case lets one call pass through several states: each jump
        /// first updates newTaskState, so the final assignment records the state actually reached.
        /// Menu returns early because it clears the queue itself.
        /// </summary>
        public void HandleTaskTransition()
        {
            // A quit overrides whatever transition was queued, from any state.
            if (quitting)
            {
                newTaskState = TaskState.Menu;
            }

            float lastStateDuration;
            switch (newTaskState)
            {
                case TaskState.Menu:
                    taskState = newTaskState;
                    newTaskState = TaskState.MAX;
                    // A confirmed quit aborts the battery; a normal finish from Loopback advances
                    // it instead.
                    if (quitting)
                    {
                        quitting = false;
                        BatteryManager.AbortBattery();
                    }
                    else
                    {
                        BatteryManager.AdvanceBatteryStage();
                    }
                    return;

                case TaskState.Fixation:
                    // Everything for the trial is decided here, before anything is shown, so the
                    // blank and presentation states only display precomputed values.
                    assessment.PrepareTrial();
                    lastStateDuration = (float)yesNoTaskParameters.FixationDuration;
                    stateTimer = Time.time + lastStateDuration;
                    fixationTime = Epoch.Time;

                    ShowFixation(true);

                    targetPresent = yesNoTaskParameters.GetResponse;
                    spatialFrequency = yesNoTaskParameters.SpatialFrequency;
                    contrast = yesNoTaskParameters.StimulusContrast;
                    noise = yesNoTaskParameters.StimulusNoiseContrast;
                    dither = yesNoTaskParameters.StimulusDither;
                    phase = yesNoTaskParameters.GaborPhase;
                    // The orientation is the center plus or minus the delta, with about equal
                    // chance of each. For example, a center of 0.25 and a delta of 0.05 gives 0.30
                    // or 0.20. The flanker orientations and phases are derived from the chosen
                    // value.
                    orientation = yesNoTaskParameters.OrientationCenter + (UnityEngine.Random.value <= 0.5f ? yesNoTaskParameters.OrientationDelta : -yesNoTaskParameters.OrientationDelta);
                    (flankerAOrientation, flankerBOrientation) = yesNoTaskParameters.GetFlankerOrientation(orientation);
                    flankerContrast = yesNoTaskParameters.GetFlankerContrast(contrast);
                    flankerSpatialFrequency = yesNoTaskParameters.GetFlankerSpatialFrequency(spatialFrequency);
                    flankerSeparation = yesNoTaskParameters.GetFlankerSeparation();
                    (flankerAPhase, flankerBPhase) = yesNoTaskParameters.GetFlankerPhases(phase);

                    // Worked example: 4 cycles/degree × 0.02 degrees/pixel = 0.08 cycles/pixel,
                    // whose inverse is 12.5 pixels/cycle. All three Gabors get the same size.
                    double gaborSpatialFrequencyPixels = 1.0 / (spatialFrequency * VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Custom)); // spatial frequency is always in cycles/degrees, so this gives pixels/cycle.
                    gaborSize = (float)yesNoTaskParameters.GetGaborSize(defaultGaborSize, gaborSpatialFrequencyPixels);
                    mainStimulus.RectTransform.sizeDelta = new Vector2(gaborSize, gaborSize);
                    flankerA.RectTransform.sizeDelta = new Vector2(gaborSize, gaborSize);
                    flankerB.RectTransform.sizeDelta = new Vector2(gaborSize, gaborSize);

                    // Dividing by cycles per pixel multiplies by pixels per cycle, so the
                    // separation is measured in carrier wavelengths. For example, a separation of
                    // 3 at 12.5 pixels/cycle is 37.5 pixels.
                    double flankerSeparationPixels = flankerSeparation / (spatialFrequency * VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Custom)); // just like spatial frequency
                    // The flankers sit on opposite sides of the center along the line at
                    // π·orientation radians, with the y term negated. For orientation 0, flanker A
                    // is at (+sep, 0) and flanker B at (-sep, 0). For 0.5, A is at (0, -sep) and B
                    // at (0, +sep).
                    flankerA.RectTransform.localPosition = new Vector2((float)(flankerSeparationPixels * Math.Cos(Math.PI * orientation)), (float)(-flankerSeparationPixels * Math.Sin(Math.PI * orientation)));
                    flankerB.RectTransform.localPosition = new Vector2((float)(-flankerSeparationPixels * Math.Cos(Math.PI * orientation)), (float)(flankerSeparationPixels * Math.Sin(Math.PI * orientation)));


                    // If fixation duration is 0 we can skip right to the next state
                    if (lastStateDuration == 0)
                    {
                        // Setting newTaskState before the jump keeps the final commit on the state
                        // actually reached.
                        newTaskState = TaskState.PostFixationBlank;
                        goto case TaskState.PostFixationBlank;
                    }

                    break;

                case TaskState.PostFixationBlank:

                    // Fixation is hidden here whether or not the fixation state was skipped. With
                    // a fixation type of None, this call does nothing.
                    ShowFixation(false);

                    // If post-fixation blank duration is 0 we can skip right to the next state
                    float postFixationBlankDuration = (float)yesNoTaskParameters.PostFixationBlankDuration;
                    if (postFixationBlankDuration == 0)
                    {
                        newTaskState = TaskState.Presentation;
                        goto case TaskState.Presentation;
                    }
                    else
                    {
                        stateTimer = Time.time + postFixationBlankDuration;
                    }
                    break;

                case TaskState.Presentation:

                    // Unlike the blank states, presentation has no zero-duration skip. Its timer
                    // check keeps it on screen for at least one frame.
                    presentationTime = Epoch.Time;
                    stateTimer = Time.time + (float)yesNoTaskParameters.PresentationDuration;

                    // gaborSize × cycles/degree × degrees/pixel gives cycles across the whole
                    // Gabor, not per pixel. For example, 200 pixels × 4 × 0.02 = 16 cycles. The
                    // flankers use their own frequency the same way.
                    float spatialFrequencyPix = (float)(gaborSize * spatialFrequency * VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Custom));
                    float flankerSpatialFrequencyPix = (float)(gaborSize * flankerSpatialFrequency * VisualCalibration.GetDegreesPerPixel(VisualCalibration.Source.Custom));
                    noiseZone.SetNewFeatures(((float)noise));
                    mainStimulus.SetFeatures((float)dither, (float)contrast, (float)orientation, (float)phase, spatialFrequencyPix);
                    flankerA.SetFeatures((float)dither, (float)flankerContrast, (float)flankerAOrientation, (float)flankerAPhase, flankerSpatialFrequencyPix);
                    flankerB.SetFeatures((float)dither, (float)flankerContrast, (float)flankerBOrientation, (float)flankerBPhase, flankerSpatialFrequencyPix);

                    noiseZone.gameObject.SetActive(true);
                    flankerA.gameObject.SetActive(true);
                    flankerB.gameObject.SetActive(true);

                    // The noise and both flankers appear on every trial. Only the central target
                    // depends on targetPresent, which is what the participant must detect.
                    if (targetPresent)
                    {
                        mainStimulus.gameObject.SetActive(true);
                    }

                    break;

                case TaskState.PostPresentationBlank:
                    // Everything Presentation may have enabled is hidden. Hiding the target on a
                    // target-absent trial just has no effect.
                    mainStimulus.gameObject.SetActive(false);
                    flankerA.gameObject.SetActive(false);
                    flankerB.gameObject.SetActive(false);
                    noiseZone.gameObject.SetActive(false);

                    float postPresentationBlankDuration = (float)yesNoTaskParameters.PostPresentationBlankDuration;
                    if (postPresentationBlankDuration == 0)
                    {
                        newTaskState = TaskState.ResponseWindow;
                        goto case TaskState.ResponseWindow;
                    }
                    stateTimer = Time.time + postPresentationBlankDuration;
                    break;

                case TaskState.ResponseWindow:
                    // Buttons become clickable here. If the window times out with no response,
                    // Update moves on and the trial keeps response = false and lastTrialCorrect =
                    // false, so it is scored and logged as incorrect.
                    stateTimer = Time.time + (float)yesNoTaskParameters.ResponseWindowDuration;
                    ShowResponses(true);
                    break;

                case TaskState.PostResponseBlank:
                    ShowResponses(false);

                    float postResponseBlankDuration = (float)yesNoTaskParameters.PostResponseBlankDuration;
                    if (postResponseBlankDuration == 0)
                    {
                        newTaskState = TaskState.Feedback;
                        goto case TaskState.Feedback;
                    }
                    stateTimer = Time.time + postResponseBlankDuration;
                    break;

                case TaskState.Feedback:
                    // The trial is logged before trialNum is incremented, so logged trial numbers
                    // start at 0. A trial with no response logs ResponseTime -1.
                    GeneralPartLog log = trialLog;
                    log.LogJsonObject(
                        new JsonObject()
                            .Add("Trial", trialNum)
                            .Add("Target", targetPresent)
                            .Add("Response", response)
                            .Add("Correct", lastTrialCorrect)
                            .Add("SpatialFrequency", spatialFrequency)
                            .Add("Contrast", contrast)
                            .Add("Noise", noise)
                            .Add("Dither", dither)
                            .Add("Phase", phase)
                            .Add("FlankerSpatialFrequency", flankerSpatialFrequency)
                            .Add("FlankerContrast", flankerContrast)
                            .Add("FlankerSeparation", flankerSeparation)
                            .Add("FlankerAOrientation", flankerAOrientation)
                            .Add("FlankerBOrientation", flankerBOrientation)
                            .Add("FlankerAPhase", flankerAPhase)
                            .Add("FlankerBPhase", flankerBPhase)
                            .Add("FixationTime", fixationTime)
                            .Add("PresentationTime", presentationTime)
                            .Add("ResponseTime", responseTime)
                            .Add("FeedbackTime", Epoch.Time)
                            .Add("Parameters", assessment.GetLoggedParameters())
                        );

                    trialNum++;
                    // The algorithm gets the result after logging, so the Parameters entry above
                    // reflects the values used on this trial, not the updated ones.
                    algorithm.SubmitTrialResult(lastTrialCorrect);
                    stateTimer = Time.time + (float)yesNoTaskParameters.FeedbackDuration;
                    // ShowFeedback reads lastTrialCorrect. That is why the per-trial results are
                    // reset only in the ITI state that follows.
                    ShowFeedback(true);

                    break;

                // BeginTask queues this state first. As a result, the first trial is also preceded
                // by an inter-trial interval and starts with cleared response fields.
                case TaskState.ITI:
                    ShowFeedback(false);
                    stateTimer = Time.time + (float)yesNoTaskParameters.InterTrialInterval;
                    response = false;
                    responseTime = -1.0;
                    lastTrialCorrect = false;
                    if (showParams)
                    {
                        // Refreshing here shows the controlled parameter values after the
                        // algorithm has taken the last result.
                        parameterDisplay.text = assessment.GetControlledParameterDisplay();
                    }
                    break;

                case TaskState.Loopback:
                    // Loopback has no timer of its own. It decides right away between ending the
                    // run and starting the next trial at Fixation.
                    if (algorithm.IsDone())
                    {
                        // Run-level results, with outputs filled from the script context, are
                        // logged and player data is saved before Menu advances the battery.
                        LogManager.LogPLAssessment(
                            assessmentName,
                            PLTaskType.YesNoTask,
                            taskStartTime,
                            assessment.PopulateOutputs(scriptContext),
                            scriptContext.Serialize());
                        RALNOFEN.Users.PlayerData.Save();

                        newTaskState = TaskState.Menu;
                        goto case TaskState.Menu;
                    }
                    else
                    {
                        newTaskState = TaskState.Fixation;
                        goto case TaskState.Fixation;
                    }

                default:
                    Debug.LogError(string.Format("Unexpected TaskState: {0}", newTaskState));
                    break;
            }

            taskState = newTaskState;
            newTaskState = TaskState.MAX;
        }

        /// <summary>
        /// Sets up one run and queues ITI; the next Update starts the trial loop. If the
        /// configuration is not a yes/no task, a modal alert is shown and the battery advances once
        /// it is dismissed. Nothing is queued in that case, so no trial starts.
        /// </summary>
        public void BeginTask(PLAssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
        {
            this.scriptContext = scriptContext;
            // The engine works on the result of Clone() rather than on assessmentInfo directly.
            // Parameter and script initialization must happen before the task configuration is
            // read and cast.
            assessment = assessmentInfo.Clone();
            assessment.InitializeParameters(scriptContext);
            yesNoTaskParameters = assessment.PLTaskConfiguration as IYesNoTask;
            if (yesNoTaskParameters == null)
            {
                ModalDialog.ShowSimpleModal(
                    ModalDialog.Mode.Alert,
                    "Unknown Failure",
                    "YesNoTask received inappropriate Task Parameters type.  Report to developer.",
                    (r) => BatteryManager.AdvanceBatteryStage());
                return;
            }
            assessment.InitializeScripts(scriptContext);
            algorithm = yesNoTaskParameters.GetAlgorithm();
            algorithm.Initialize(0.5);
            assessment.InitializeAssessment();
            trialNum = 0;
            hitCount = 0;
            taskStartTime = Epoch.Time;
            assessmentName = assessment.Name;
            // An empty name falls back to a default. The sanitized name is then used both for the
            // trial log file and for the final assessment log.
            if (string.IsNullOrEmpty(assessmentName))
            {
                assessmentName = "CustomYesNoTask";
            }
            assessmentName = FilePath.SanitizeForFilename(
                assessmentName, ' ', "CustomYesNoTask");
            trialLog = LogManager.CreateNewAssessmentLogFile(
                assessmentName,
                PLTaskType.YesNoTask,
                assessment,
                scriptContext.Serialize());
            newTaskState = TaskState.ITI;
            showParams = assessment.PLTestingFeatures.GetDisplayParameters();

            fixationType = yesNoTaskParameters.FixationType;
            responseType = yesNoTaskParameters.ResponseType;
            visualFeedback = yesNoTaskParameters.VisualFeedbackType;
            auditoryFeedback = yesNoTaskParameters.AuditoryFeedbackType;
            alwaysShowResponseButtons = yesNoTaskParameters.AlwaysShowResponseButtons;

            parameterDisplay.gameObject.SetActive(showParams);
            if (showParams)
            {
                parameterDisplay.text = assessment.GetControlledParameterDisplay();
            }
            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);
            // The buttons stay unclickable until a response window opens. Whether they are visible
            // in the meantime depends on alwaysShowResponseButtons.
            yesButton.interactable = false;
            noButton.interactable = false;
            yesButton.gameObject.SetActive(alwaysShowResponseButtons);
            noButton.gameObject.SetActive(alwaysShowResponseButtons);
            // The response type only relabels the buttons. Either way, the left button means
            // target present and the right button means target absent.
            switch (responseType)
            {
                case YesNoResponseType.YesNo:
                    yesButtonText.text = "Yes";
                    noButtonText.text = "No";
                    break;
                case YesNoResponseType.PresentAbsent:
                    yesButtonText.text = "Present";
                    noButtonText.text = "Absent";
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected ResponseType: {0}", responseType));
                    break;
            }
        }

        private void QuitButtonPressed()
        {
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.OkayCancel,
                "Confirm Quit",
                "Are you sure you want to quit the current battery?",
                (response) =>
                {
                    // Only Okay quits; Cancel leaves the task running unchanged.
                    switch (response)
                    {
                        case ModalDialog.Response.Okay:
                            ConfirmQuit();
                            break;
                        case ModalDialog.Response.Cancel:
                            break;
                        default:
                            Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                            break;
                    }
                });
        }

        /// <summary>
        /// Stops any playing sound and raises the flag. The actual return to Menu and the battery
        /// abort happen on the next Update through HandleTaskTransition.
        /// </summary>
        private void ConfirmQuit()
        {
            clipPlayer.Stop();
            quitting = true;
        }

        /// <summary>
        /// Callback function used by UI buttons that represent responses made
        /// by the participant.  It registers the response, disables the
        /// response buttons, and advances to the next state.
        /// </summary>
        /// <remarks>
        /// Public so that it can be accessed by button click events in the
        /// editor.
        /// </remarks>
        /// <param name="response">The participant's response.</param>
        public void ResponseClicked(bool response)
        {
            // newTaskState = taskState + 1 assumes this runs during ResponseWindow, which makes
            // the next state PostResponseBlank. The queued state is acted on at the next Update.
            clipPlayer.Stop();
            mod.DisableAllButtons();
            this.response = response;
            responseTime = Epoch.Time;
            lastTrialCorrect = response == targetPresent;
            newTaskState = taskState + 1;
        }

        /// <summary>
        /// Shows or hides the selected fixation image.
        /// </summary>
        /// <param name="show">Show or hide the fixation image.</param>
        private void ShowFixation(bool show)
        {
            switch (fixationType)
            {
                case FixationType.Cross:
                    fixationCross.SetActive(show);
                    break;
                case FixationType.Bullseye:
                    fixationBullseye.SetActive(show);
                    break;
                case FixationType.Point:
                    fixationPoint.SetActive(show);
                    break;
                case FixationType.Target:
                    fixationTarget.SetActive(show);
                    break;
                case FixationType.None:
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected FixationType: {0}", fixationType));
                    break;
            }
        }

        private void ShowResponses(bool show)
        {
            // For example, with alwaysShowResponseButtons true and show false, the buttons stay
            // visible but cannot be clicked. With both false, they are hidden.
            yesButton.gameObject.SetActive(alwaysShowResponseButtons | show);
            noButton.gameObject.SetActive(alwaysShowResponseButtons | show);
            yesButton.interactable = show;
            noButton.interactable = show;
        }

        /// <summary>
        /// Shows the selected type of feedback.  Feedback can include an
        /// emoticon, solid circle, or audio feedback.
        /// </summary>
        /// <param name="show">Show or hide feedback.</param>
        private void ShowFeedback(bool show)
        {
            switch (visualFeedback)
            {
                case VisualFeedbackType.Color:
                    if (show)
                    {
                        // The color is set only when showing. When hiding, only the circle object
                        // is turned off.
                        solidCircle.color = lastTrialCorrect ? Color.green : Color.red;
                    }
                    solidCircle.gameObject.SetActive(show);
                    break;
                case VisualFeedbackType.Emoticon:
                    if (show)
                    {
                        if (lastTrialCorrect)
                        {
                            // Only the emoticon matching the result is shown. The hide branch
                            // turns both off, whichever was shown.
                            happyEmoticon.gameObject.SetActive(show);
                        }
                        else
                        {
                            sadEmoticon.gameObject.SetActive(show);
                        }
                    }
                    else
                    {
                        happyEmoticon.gameObject.SetActive(false);
                        sadEmoticon.gameObject.SetActive(false);
                    }
                    break;
                case VisualFeedbackType.None:
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected FeedbackType: {0}", visualFeedback));
                    break;
            }

            if (show)
            {
                switch (auditoryFeedback)
                {
                    case AuditoryFeedbackType.Counting:
                        if (lastTrialCorrect)
                        {
                            // hitCount is incremented after use, so the first correct trial passes
                            // 0. The count is passed through GeneralMath.PingPong with 21 to pick
                            // the complex tone, and incorrect trials leave it unchanged.
                            clipPlayer.PlayStream((new HarmonicComplex(GeneralMath.PingPong(hitCount++, 21), NoteProgression.Scale)).stream);
                        }
                        else
                        {
                            clipPlayer.PlayStream(TwoTone.TwoToneFailure().stream);
                        }
                        break;
                    case AuditoryFeedbackType.TwoTone:
                        if (lastTrialCorrect)
                        {
                            clipPlayer.PlayStream(TwoTone.TwoToneSuccess().stream);
                        }
                        else
                        {
                            clipPlayer.PlayStream(TwoTone.TwoToneFailure().stream);
                        }
                        break;
                    case AuditoryFeedbackType.None:
                        break;
                    default:
                        Debug.LogError(string.Format("Unexpected AuditoryFeedbackType: {0}", auditoryFeedback));
                        break;
                }
            }
        }

        public override void FocusAcquired()
        {
            base.FocusAcquired();

            // Taking the smaller side makes the default Gabor square and keeps it inside the
            // container's shorter dimension. For example, an 800 × 600 container gives 600.
            defaultGaborSize = Math.Min(stimulusContainer.rect.width, stimulusContainer.rect.height);

            // The target and both flankers are separate instances of one template, each centered
            // and hidden. The Fixation and Presentation states resize, move and configure these
            // instances, so they must exist before a trial runs.
            GameObject clone = Instantiate(gaborTemplate, stimulusContainer, false);
            mainStimulus = clone.GetComponent<Gabor>();
            mainStimulus.RectTransform.sizeDelta = new Vector2(defaultGaborSize, defaultGaborSize);
            mainStimulus.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            mainStimulus.RectTransform.localPosition = Vector2.zero;
            mainStimulus.gameObject.SetActive(false);
            noiseZone.gameObject.SetActive(false);

            GameObject flankerAClone = Instantiate(gaborTemplate, stimulusContainer, false);
            flankerA = flankerAClone.GetComponent<Gabor>();
            flankerA.RectTransform.sizeDelta = new Vector2(defaultGaborSize, defaultGaborSize);
            flankerA.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            flankerA.RectTransform.localPosition = Vector2.zero;
            flankerA.gameObject.SetActive(false);

            GameObject flankerBClone = Instantiate(gaborTemplate, stimulusContainer, false);
            flankerB = flankerBClone.GetComponent<Gabor>();
            flankerB.RectTransform.sizeDelta = new Vector2(defaultGaborSize, defaultGaborSize);
            flankerB.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            flankerB.RectTransform.localPosition = Vector2.zero;
            flankerB.gameObject.SetActive(false);

            happyEmoticon.gameObject.SetActive(false);
            sadEmoticon.gameObject.SetActive(false);
            solidCircle.gameObject.SetActive(false);
            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);
        }

        /// <summary>
        /// Sound is cleared and the assessment cleaned up before references are dropped. The three
        /// Gabor instances are destroyed and set to null, so they are recreated on the next
        /// FocusAcquired, and feedback and fixation images are hidden again.
        /// </summary>
        public override void FocusLost()
        {
            clipPlayer.Clear();

            assessment.Cleanup();
            trialLog = null;
            assessment = null;
            algorithm = null;
            yesNoTaskParameters = null;
            Destroy(mainStimulus.gameObject);
            mainStimulus = null;

            Destroy(flankerA.gameObject);
            flankerA = null;

            Destroy(flankerB.gameObject);
            flankerB = null;

            happyEmoticon.gameObject.SetActive(false);
            sadEmoticon.gameObject.SetActive(false);
            solidCircle.gameObject.SetActive(false);
            fixationCross.SetActive(false);
            fixationBullseye.SetActive(false);
            fixationPoint.SetActive(false);
            fixationTarget.SetActive(false);
            base.FocusLost();
        }
    }
}
