/*
 * Runs one swipe-card listening task, block by block, inside a battery panel. Unity's Update
 * drives a small state machine: a requested state in newTaskState is applied by
 * HandleTaskTransition on the next frame, before any other per-state logic. Each block can open
 * with standard and target cue cards, followed by TrialsPerBlock trial cards whose target/standard
 * identity is drawn from a bag. The listener drags the current card toward or away from the target
 * zone, and DropCallback passes that to CardInput. CardInput logs the trial, and once the block is
 * over it reports pass/fail to the adaptive algorithm. The task ends when the algorithm reports
 * done or the user quits, and both paths hand control back to BatteryManager.
 */
using Stimuli;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Audio;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using Random = System.Random;
using PreBuiltNoise = Stimuli.PreBuiltNoise;
using REABXTask = Stimuli.REABXTask;

/// <summary>
/// BeginTask must run before the first Update that can leave the Menu state, because Update and the
/// card helpers dereference _REABXTask, stim and algorithm. After FocusLost those references are
/// null again, so BeginTask has to be called once more.
/// </summary>
public class SwipeTaskEngine : ModePanel
{
    [Header("Engine References")]
    [SerializeField] RALNOFENClipPlayer clipPlayer;
    [Header("Task Displays")]
    [SerializeField] Text parameterDisplay;
    [SerializeField] StimulusContainerFrame stimulusContainer;
    [SerializeField] Image rightZone;
    [SerializeField] Image leftZone;
    [SerializeField] Image topZone;
    [SerializeField] Image bottomZone;
    [SerializeField] StimulusContainerFrame[] fakeStimulusContainers;
    [Header("Control Elements")]
    [SerializeField]
    Button replayButton;
    [SerializeField]
    Button playRightButton;
    [SerializeField]
    Button playLeftButton;
    [SerializeField]
    Button playTopButton;
    [SerializeField]
    Button playBottomButton;
    [SerializeField]
    Button quitButton;
    [SerializeField]
    Button nextReplayButton;

    /// <summary>
    /// Set from Epoch.Time when the task starts, and passed to the assessment log when the task
    /// finishes.
    /// </summary>
    double taskStartTime = -1;
    /// <summary>
    /// Epoch.Time at the moment the trial clip starts playing, logged alongside the response time.
    /// </summary>
    double presentationTime = -1;
    string assessmentName = "";
    AssessmentInfo assessment;
    /// <summary>
    /// Set to null when the assessment's TaskConfiguration is not an IREABXTask, and in that case
    /// BeginTask stops early.
    /// </summary>
    IREABXTask _REABXTask;
    IBinaryOutcomeAlgorithm algorithm;
    StimulusCollectionRenderer stim;
    GlobalRuntimeContext scriptContext;
    /// <summary>
    /// Refilled for every block with one entry per trial, TargetsPerBlock of them true. Each ISI
    /// pops one entry to decide whether the coming trial is a target.
    /// </summary>
    DepletableBag<bool> targetBag = new DepletableBag<bool>();
    bool quitting, showParams, showFeedback;

    GeneralPartLog trialLog;
    /// <summary>
    /// trialNum counts the cards answered so far in the current block, cue cards included.
    /// nextStimIndex selects the sound slot: 0 is the target reference, 1 is the standard
    /// reference, and 2 and 3 alternate between trial stimuli.
    /// </summary>
    int trialNum, blockNumber, trialsPerBlock, trialCorrectCount, correctTrialThreshold, nextStimIndex;
    double interStimInterval;

    enum TaskState { Menu, PrepareBlock, CueITI, TargetITI, ISI, AwaitingNextStim, Trial, MAX }
    /// <summary>
    /// MAX is a sentinel meaning no transition is pending. Any other value is applied on the next
    /// Update, or at the end of the current one.
    /// </summary>
    TaskState newTaskState = TaskState.MAX, taskState;
    /// <summary>
    /// Passed to stim.BuildSet at the start of every block.
    /// </summary>
    bool[] defaultTaskSet = new bool[] { true, false };
    bool stimTarget;
    SwipeTargetDirection targetDirection;
    enum TrialType { TargetCue, StandardCue, Trial, MAX }
    /// <summary>
    /// Deadline in Time.time seconds that ends the current inter-stimulus state.
    /// </summary>
    double stateTimer;

    IBGCStream stimulus;
    /// <summary>
    /// Step between stacked preview cards, one for left/right layouts and one for up/down layouts.
    /// Both are computed once in InitialSetUpZones.
    /// </summary>
    Vector2 containerLROffset, containerUDOffset;

    void Awake()
    {
        quitButton.onClick.AddListener(QuitButtonPressed);
        replayButton.onClick.AddListener(ReplayClicked);
        playRightButton.onClick.AddListener(() => PlayReference(SwipeTargetDirection.Right));
        playLeftButton.onClick.AddListener(() => PlayReference(SwipeTargetDirection.Left));
        playTopButton.onClick.AddListener(() => PlayReference(SwipeTargetDirection.Up));
        playBottomButton.onClick.AddListener(() => PlayReference(SwipeTargetDirection.Down));
        // When the global data is locked, the quit button is hidden, so quitting is only possible
        // through the stimulus-error path.
        if (PlayerData.GlobalData.IsLocked) quitButton.gameObject.SetActive(false);
    }

    void Update()
    {
        // Pending transitions and quits take priority, and the frame ends straight after them. The
        // new state's polling therefore starts only on the following frame.
        if (quitting || newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
            return;
        }

        switch (taskState)
        {
            case TaskState.CueITI:
            case TaskState.TargetITI:
            case TaskState.ISI:
                // During the inter-stimulus wait the cards slide forward. Once the timer expires,
                // the engine checks the algorithm, then checks whether the next sound is ready.
                if (Time.time > stateTimer)
                {
                    // When the algorithm is done, outputs are logged and saved and Menu is
                    // requested. HandleTaskTransition then advances the battery, because quitting
                    // is false on this path.
                    if (algorithm.IsDone())
                    {
                        // Collects the assessment outputs from the script context so they can be
                        // written to the log next.
                        var results = assessment.PopulateOutputs(scriptContext);
                        LogManager.LogAssessment(assessmentName, taskStartTime, results, scriptContext.Serialize());
                        PlayerData.Save();
                        newTaskState = TaskState.Menu;
                        PreBuiltNoise.ContinuousClipPlayer.Stop();
                    }
                    else if (stim.SoundReady(nextStimIndex))
                    {
                        if (!string.IsNullOrEmpty(stim.errorReport))
                        {
                            ConfirmQuit();
                            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport);
                            stim.errorReport = null;
                        }
                        else if (stim.cachedExceptions.Count > 0) break;    // an exception was cached while building the sound
                        else
                        {
                            // Center is given the task's MinimumStimulusInterval. The result is
                            // stored in stimulus for playback in Trial and for the replay button.
                            stimulus = stim.GetClip(nextStimIndex).Center(_REABXTask.MinimumStimulusInterval);
                            newTaskState = TaskState.Trial;
                        }
                    }
                    else newTaskState = TaskState.AwaitingNextStim;
                }
                else AdvanceCards(1 - (stateTimer - Time.time) / interStimInterval);
                break;
            case TaskState.AwaitingNextStim:
                // Polled every frame until the sound slot finishes building. Errors are handled
                // the same way as when the timer expires.
                if (!stim.SoundReady(nextStimIndex)) break;
                if (!string.IsNullOrEmpty(stim.errorReport))
                {
                    ConfirmQuit();
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport);
                    stim.errorReport = null;
                }
                else if (stim.cachedExceptions.Count > 0) break;    // an exception was cached while building the sound
                else
                {
                    stimulus = stim.GetClip(nextStimIndex).Center(_REABXTask.MinimumStimulusInterval);
                    newTaskState = TaskState.Trial;
                }
                break;
            case TaskState.Menu:
                // no transitions
                break;
            case TaskState.Trial:
                // no transitions, awaiting input
                break;
            default:
                Debug.LogError(string.Format("Unexpected TaskState: {0}", taskState));
                break;
        }
        // Applies a transition requested in this frame without waiting for the next Update.
        if (newTaskState != TaskState.MAX) HandleTaskTransition();
    }

    /// <summary>
    /// A Cancel answer, or any unexpected answer, leaves the task running.
    /// </summary>
    void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.OKCancel, "Confirm Quit", "Are you sure you want to quit the current battery?", response =>
        {
            switch (response)
            {
                case ModalDialog.Response.OK:
                    ConfirmQuit();
                    break;
                case ModalDialog.Response.Cancel:
                    return;
                default:
                    Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                    return;
            }
        }, null);
    }

    /// <summary>
    /// Stops both players and sets quitting. The next Update sends HandleTaskTransition to Menu,
    /// which aborts the battery instead of advancing it.
    /// </summary>
    void ConfirmQuit()
    {
        clipPlayer.Stop();
        PreBuiltNoise.ContinuousClipPlayer.Stop();
        quitting = true;
    }

    /// <summary>
    /// Sets the draggable callback, hides the card and disables the buttons. It then copies the
    /// assessment and runs its initialization steps in the order shown: parameters, sound
    /// construction, scripts, algorithm, assessment. Finally it opens the log file and queues
    /// PrepareBlock.
    /// </summary>
    public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        stimulusContainer.GetComponent<Draggable>().InitializeDraggable(DropCallback);
        // I still am not sure why this hack is necessary
        stimulusContainer.gameObject.SetActive(true);
        stimulusContainer.gameObject.SetActive(false);
        SetTaskButtonState(false);

        this.scriptContext = scriptContext;

        // The run works on the copy returned by Clone(), and FocusLost calls Cleanup on that copy.
        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);

        _REABXTask = assessment.TaskConfiguration as IREABXTask;
        if (_REABXTask == null)
        {
            // On the wrong configuration type the task never starts, and closing the dialog
            // advances the battery.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Unknown Failure", "SwipeTaskEngine received inappropriate Stimulus type.  Report to developer.", _ => BatteryManager.AdvanceBatteryStage());
            return;
        }

        stim = assessment.StimulusCollection.ConstructSound();
        assessment.InitializeScripts(scriptContext);
        algorithm = _REABXTask.GetAlgorithm();
        // The algorithm is initialized with 0.5 before any trial result is submitted.
        algorithm.Initialize(0.5);
        assessment.InitializeAssessment();

        trialNum = 0;
        taskStartTime = Epoch.Time;
        assessmentName = assessment.Name;
        // Unnamed assessments are named after their stimuli. Titles "A" and "B" give "Custom_A_B",
        // which is then made filename-safe, with "CustomAssessment" as the fallback.
        if (string.IsNullOrEmpty(assessmentName)) assessmentName = "Custom_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
        assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomAssessment");
        trialLog = LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.REABX, assessment, scriptContext.Serialize());

        InitialSetUpZones();  // does not depend on block number

        showParams = assessment.TestingFeatures.GetDisplayParameters();
        showFeedback = assessment.TestingFeatures.GetDisplayFeedback();
        parameterDisplay.gameObject.SetActive(showParams);
        if (showParams) parameterDisplay.text = assessment.GetControlledParameterDisplay();

        // Starts at −1 because PrepareBlock increments it first, so the first block is numbered 0.
        blockNumber = -1;

        // set taskState
        taskState = TaskState.Menu;
        newTaskState = TaskState.PrepareBlock;
    }

    /// <summary>
    /// Only the replay and reference buttons are toggled. The quit button is not affected.
    /// </summary>
    void SetTaskButtonState(bool enabled)
    {
        replayButton.interactable = enabled;
        playRightButton.interactable = enabled;
        playLeftButton.interactable = enabled;
        playTopButton.interactable = enabled;
        playBottomButton.interactable = enabled;
    }

    /// <summary>
    /// Applies newTaskState, runs that state's one-time setup, then clears the request back to MAX.
    /// PrepareBlock is never stored as a state; it is resolved into CueITI, TargetITI or ISI within
    /// the same call.
    /// </summary>
    public void HandleTaskTransition()
    {
        if (quitting)
        {
            // Forcing Menu while quitting skips every other state's setup and leads to
            // AbortBattery.
            newTaskState = TaskState.Menu;  // special state to prevent further initialization of other states when quitting
        }
        if (newTaskState == TaskState.PrepareBlock)
        {
            // initialize variables in advance
            ++blockNumber;
            trialNum = 0;
            trialCorrectCount = 0;
            correctTrialThreshold = _REABXTask.CorrectTrialThreshold;
            trialsPerBlock = _REABXTask.TrialsPerBlock;
            targetBag.Clear();
            int numTargets = _REABXTask.TargetsPerBlock;
            // With TrialsPerBlock 5 and TargetsPerBlock 2, the bag holds true, true, false, false,
            // false.
            for (int i = 0; i < trialsPerBlock; ++i)
                targetBag.Add(i < numTargets);
            stim.BuildSet(defaultTaskSet);

            // The first card of a block is the standard cue if that cue is shown, otherwise the
            // target cue if shown, otherwise a trial.
            if (ShowStandardCue(blockNumber)) newTaskState = TaskState.CueITI;
            else if (ShowTargetCue(blockNumber)) newTaskState = TaskState.TargetITI;
            else newTaskState = TaskState.ISI;
        }

        switch (newTaskState)
        {
            case TaskState.Menu:
                SetTaskButtonState(false);
                taskState = newTaskState;
                newTaskState = TaskState.MAX;
                // quitting is cleared before AbortBattery so that a later task starts in a clean
                // state.
                if (quitting)
                {
                    quitting = false;
                    BatteryManager.AbortBattery();
                }
                else
                {
                    BatteryManager.AdvanceBatteryStage();
                }
                // Menu sets taskState and newTaskState itself, so it returns instead of reaching
                // the common assignment at the end.
                return; // no need to fall through to code below
            case TaskState.CueITI:
                stimTarget = false;
                // The standard cue plays reference slot 1 and is not a target. PlayReference uses
                // the same slot numbering.
                nextStimIndex = 1;
                interStimInterval = _REABXTask.InterStimulusInterval;
                stateTimer = Time.time + interStimInterval;
                SetTaskButtonState(false);
                PrepareToAdvanceCards();
                if (showParams) parameterDisplay.text = assessment.GetControlledParameterDisplay();
                break;
            case TaskState.TargetITI:
                stimTarget = true;
                // The target cue plays reference slot 0 and counts as a target.
                nextStimIndex = 0;
                interStimInterval = _REABXTask.InterStimulusInterval;
                stateTimer = Time.time + interStimInterval;
                SetTaskButtonState(false);
                PrepareToAdvanceCards();
                if (showParams) parameterDisplay.text = assessment.GetControlledParameterDisplay();
                break;
            case TaskState.ISI:
                // Each trial consumes one bag entry. The block's trial count matches the bag size,
                // so every entry is popped once per block.
                stimTarget = targetBag.PopNext();
                // Alternates between slots 2 and 3, so the previous clip's slot is never the one
                // being rebuilt. After a cue (slot 0 or 1) the next trial uses 2, then 3, 2, and
                // so on.
                nextStimIndex = nextStimIndex == 2 ? 3 : 2;
                stim.RebuildStimulus(stimTarget, nextStimIndex);
                interStimInterval = _REABXTask.InterStimulusInterval;
                stateTimer = Time.time + interStimInterval;
                SetTaskButtonState(false);
                PrepareToAdvanceCards();
                if (showParams) parameterDisplay.text = assessment.GetControlledParameterDisplay();
                break;
            // PopulateCards snaps every card back home before the current card is shown. Playback
            // starts at the same moment presentationTime is recorded.
            case TaskState.Trial:
                PopulateCards();
                SetTaskButtonState(true);
                stimulusContainer.gameObject.SetActive(true);
                presentationTime = Epoch.Time;
                clipPlayer.PlayStream(stimulus);
                break;
            case TaskState.AwaitingNextStim:
                // no initialization necessary
                break;
            default:
                Debug.LogError(string.Format("Some State not implemented: {0}", newTaskState));
                break;
        }

        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }

    /// <summary>
    /// Projects the drop position onto the target direction. With target Right, a drop at (60, 10)
    /// gives 60 and is answered as target, (−60, 0) as standard, and (30, 80) gives 30, which is
    /// within 40 and is ignored, so the card can be dragged again.
    /// </summary>
    void DropCallback(Vector2 position)
    {
        float offset = Vector2.Dot(GetTargetZoneDirection(), position);
        if (Math.Abs(offset) > 40) CardInput(offset > 0);
    }

    /// <summary>
    /// Each preview card slides from its home toward the home of the card ahead of it.
    /// fakeStimulusContainers[0] moves into the main card's place, and interp 1 means fully
    /// arrived.
    /// </summary>
    void AdvanceCards(double interp)
    {
        for (int i = 0; i < fakeStimulusContainers.Length; ++i)
        {
            StimulusContainerFrame target, home;
            if (i == 0) home = stimulusContainer;
            else home = fakeStimulusContainers[i - 1];
            target = fakeStimulusContainers[i];
            target.transform.localPosition = Vector3.Lerp(target.GetHome(), home.GetHome(), (float)interp);
        }
    }

    /// <summary>
    /// Colors and labels the preview cards for the upcoming slide while the main card stays hidden.
    /// Preview card i shows the card at index trialNum + i, so card 0 is the next one to be
    /// answered.
    /// </summary>
    void PrepareToAdvanceCards()
    {
        PrepareDropzones();
        Color row = new Color(1, 1, 1);
        for (int i = 0; i < fakeStimulusContainers.Length; ++i)
        {
            string title;
            string body;
            Color col;
            // Each card's type comes from its absolute position, which may run past the current
            // block into the next one.
            switch (GetTrialType(i + trialNum, blockNumber))
            {
                case TrialType.StandardCue:
                    title = _REABXTask.StandardLabel;
                    body = _REABXTask.StandardBody;
                    col = row * Theme.SwipeTasks.NonTargetColor;
                    break;
                case TrialType.TargetCue:
                    title = _REABXTask.TargetLabel;
                    body = _REABXTask.TargetBody;
                    col = row * Theme.SwipeTasks.TargetColor;
                    break;
                case TrialType.Trial:
                    title = _REABXTask.StimulusLabel;
                    body = _REABXTask.StimulusBody;
                    col = row * Theme.SwipeTasks.StandardColor;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected TrialType: {0}", GetTrialType(i + trialNum, blockNumber)));
                    goto case TrialType.Trial;
            }
            // Each card further back is multiplied by Shading once more, so deeper cards are
            // shaded progressively.
            row *= Theme.SwipeTasks.Shading;
            fakeStimulusContainers[i].background.color = col;
            if (fakeStimulusContainers[i].title != null) fakeStimulusContainers[i].title.text = title;
            if (fakeStimulusContainers[i].body != null) fakeStimulusContainers[i].body.text = body;
            fakeStimulusContainers[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Rebuilds the stack after the slide. The main card shows index trialNum and preview card i−1
    /// shows trialNum + i, one position further than in PrepareToAdvanceCards because the main card
    /// is visible again.
    /// </summary>
    void PopulateCards()
    {
        Color row = new Color(1, 1, 1);
        // Includes one extra iteration for the main card in front of the previews.
        for (int i = 0; i < fakeStimulusContainers.Length + 1; ++i)
        {
            string title;
            string body;
            Color col;
            switch (GetTrialType(i + trialNum, blockNumber))
            {
                case TrialType.StandardCue:
                    title = _REABXTask.StandardLabel;
                    body = _REABXTask.StandardBody;
                    col = row * Theme.SwipeTasks.NonTargetColor;
                    break;
                case TrialType.TargetCue:
                    title = _REABXTask.TargetLabel;
                    body = _REABXTask.TargetBody;
                    col = row * Theme.SwipeTasks.TargetColor;
                    break;
                case TrialType.Trial:
                    title = _REABXTask.StimulusLabel;
                    body = _REABXTask.StimulusBody;
                    col = row * Theme.SwipeTasks.StandardColor;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected TrialType: {0}", GetTrialType(i + trialNum, blockNumber)));
                    goto case TrialType.Trial;
            }
            row *= Theme.SwipeTasks.Shading;
            StimulusContainerFrame frame;
            if (i == 0) frame = stimulusContainer;
            else frame = fakeStimulusContainers[i - 1];
            frame.MoveHome();
            frame.background.color = col;
            if (frame.title != null) frame.title.text = title;
            if (frame.body != null) frame.body.text = body;
            frame.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Stops playback, scores and logs the response, then picks the next state: a new block, the
    /// target cue after the standard cue, or an ISI trial.
    /// </summary>
    void CardInput(bool target)
    {
        clipPlayer.Stop();
        int cueInds = GetTrialOffset(blockNumber);
        // Cue cards are never scored. Only responses at trialNum ≥ the number of cue cards add to
        // the correct count.
        if (trialNum >= cueInds && stimTarget == target) trialCorrectCount++;
        SetTaskButtonState(false);
        stimulusContainer.gameObject.SetActive(false);
        // Trial is logged relative to the first real trial, so cue cards appear with negative
        // numbers (−2 and −1 when both are shown). Category 0 means target and 1 means standard.
        trialLog.LogJsonObject(new LightJson.JsonObject
        {
            { "Block", blockNumber },
            { "Trial", trialNum - GetTrialOffset(blockNumber) },
            { "StimulusCategory", stimTarget ? 0 : 1 },
            { "ResponseCategory", target ? 0 : 1 },
            { "CorrectResponse", stimTarget == target },
            { "PresentationTime", presentationTime },
            { "ResponseTime", Epoch.Time },
            { "Parameters", assessment.GetLoggedParameters() }
        });

        trialNum++;
        // With both cues and TrialsPerBlock 10, cards 0–11 make up the block. Reaching 12 submits
        // a pass only if correct answers reach CorrectTrialThreshold.
        if (trialNum >= trialsPerBlock + cueInds)
        {
            algorithm.SubmitTrialResult(trialCorrectCount >= correctTrialThreshold);
            newTaskState = TaskState.PrepareBlock;
            return;
        }
        // When both cues are shown the standard cue is card 0, so after it is answered the target
        // cue follows, not a trial.
        if (trialNum == 1 && ShowStandardCue(blockNumber) && ShowTargetCue(blockNumber))
        {
            newTaskState = TaskState.TargetITI;
            return;
        }
        newTaskState = TaskState.ISI;
    }

    /// <summary>
    /// Recolors the zones only when the configured direction differs from the cached
    /// targetDirection. It colors the target zone and the zone for the inverted direction.
    /// </summary>
    void PrepareDropzones()
    {
        SwipeTargetDirection test = _REABXTask.SwipeTargetDirection;
        if (test != targetDirection)
        {
            targetDirection = test;
            GetZone(targetDirection).color = Theme.SwipeTasks.TargetColor;
            GetZone(targetDirection.Invert()).color = Theme.SwipeTasks.NonTargetColor;
        }
    }

    /// <summary>
    /// Rewinds the current trial stream and plays it from the start.
    /// </summary>
    void ReplayClicked()
    {
        stimulus.Reset();
        clipPlayer.PlayStream(stimulus);
    }

    void PlayReference(SwipeTargetDirection position)
    {
        // Pressing the button on the target side plays reference slot 0. Any other side plays slot
        // 1, the standard reference.
        int sound = targetDirection == position ? 0 : 1;
        var refStim = stim.GetClip(sound).Center(_REABXTask.MinimumStimulusInterval);
        refStim.Reset();
        clipPlayer.PlayStream(refStim);
    }

    Image GetZone(SwipeTargetDirection direction)
    {
        switch (direction)
        {
            case SwipeTargetDirection.Left:
                return leftZone;
            case SwipeTargetDirection.Right:
                return rightZone;
            case SwipeTargetDirection.Up:
                return topZone;
            case SwipeTargetDirection.Down:
                return bottomZone;
            default:
                Debug.LogError(string.Format("Unexpected SwipeTargetDirection: {0}", direction));
                return null;
        }
    }

    /// <summary>
    /// Unit vector used by DropCallback to score drags. Unexpected directions are logged and
    /// treated as Right.
    /// </summary>
    Vector2 GetTargetZoneDirection()
    {
        switch (targetDirection)
        {
            case SwipeTargetDirection.Left:
                return Vector2.left;
            case SwipeTargetDirection.Right:
                return Vector2.right;
            case SwipeTargetDirection.Up:
                return Vector2.up;
            case SwipeTargetDirection.Down:
                return Vector2.down;
            default:
                Debug.LogError(string.Format("Unexpected SwipeTargetDirection: {0}", targetDirection));
                return Vector2.right;
        }
    }

    // sets the position and orientation of the index cards and toggles the stim select buttons accordingly
    // precondition: _REABXTask is valid
    void InitialSetUpZones()
    {
        // MAX makes the cached direction differ from any configured one, so PrepareDropzones
        // always colors the zones on the first call.
        targetDirection = SwipeTargetDirection.MAX;
        PrepareDropzones();

        // set card advancement parameters
        Vector2 cSize = stimulusContainer.background.rectTransform.sizeDelta;
        // The per-card step grows with the gap between card size and 30% of the screen. For
        // example, cSize.y 400 on a 1000-pixel-high screen gives 0.1 × (400 − 300) = 10.
        containerLROffset = new Vector2(20, 0.1f * (cSize.y - 0.3f * Screen.height));
        containerUDOffset = new Vector2(0.1f * (0.3f * Screen.width - cSize.x), 10);

        // set zone activity
        bool leftRightTask = targetDirection == SwipeTargetDirection.Left || targetDirection == SwipeTargetDirection.Right;
        rightZone.gameObject.SetActive(leftRightTask);
        leftZone.gameObject.SetActive(leftRightTask);
        topZone.gameObject.SetActive(!leftRightTask);
        bottomZone.gameObject.SetActive(!leftRightTask);

        replayButton.gameObject.SetActive(_REABXTask.AllowStimReplay);
        nextReplayButton.gameObject.SetActive(_REABXTask.AllowStimReplay);

        switch (targetDirection)
        {
            case SwipeTargetDirection.Left:
                playRightButton.gameObject.SetActive(_REABXTask.AllowStandardCueReplay);
                playLeftButton.gameObject.SetActive(_REABXTask.AllowTargetCueReplay);
                playTopButton.gameObject.SetActive(false);
                playBottomButton.gameObject.SetActive(false);
                break;
            case SwipeTargetDirection.Right:
                playRightButton.gameObject.SetActive(_REABXTask.AllowTargetCueReplay);
                playLeftButton.gameObject.SetActive(_REABXTask.AllowStandardCueReplay);
                playTopButton.gameObject.SetActive(false);
                playBottomButton.gameObject.SetActive(false);
                break;
            case SwipeTargetDirection.Up:
                playRightButton.gameObject.SetActive(false);
                playLeftButton.gameObject.SetActive(false);
                playTopButton.gameObject.SetActive(_REABXTask.AllowTargetCueReplay);
                playBottomButton.gameObject.SetActive(_REABXTask.AllowStandardCueReplay);
                break;
            case SwipeTargetDirection.Down:
                playRightButton.gameObject.SetActive(false);
                playLeftButton.gameObject.SetActive(false);
                playTopButton.gameObject.SetActive(_REABXTask.AllowStandardCueReplay);
                playBottomButton.gameObject.SetActive(_REABXTask.AllowTargetCueReplay);
                break;
            default:
                throw new Exception(string.Format("Unexpected SwipeTargetDirection: {0}", targetDirection));
        }

        // set card positions
        Vector2 offset = leftRightTask ? containerLROffset : containerUDOffset;
        // Card i sits at (i + 1) × offset from the main card, and that position is stored as its
        // home for later lerps and MoveHome.
        for (int i = 0; i < fakeStimulusContainers.Length; ++i)
        {
            fakeStimulusContainers[i].transform.localPosition = (i + 1) * offset;
            fakeStimulusContainers[i].UpdateHomeLocation();
        }

        // ensure last card is off-screen all the time
        StimulusContainerFrame lastCard = fakeStimulusContainers[fakeStimulusContainers.Length - 1];
        // Pushes the last preview card out at least far enough that it stays hidden during slides.
        RectTransform rt = lastCard.GetComponent<RectTransform>();
        if (leftRightTask)
        {
            // The offset is scaled so its y component has magnitude 1. With offset (20, 10),
            // cSize.y 400 and a screen height of 1000, the required position is 1050 × (2, 1) =
            // (2100, 1050).
            Vector2 requisiteOffset = (0.85f * Screen.height + 0.5f * cSize.y) * (offset / Math.Abs(offset.y));
            if (Math.Abs(rt.localPosition.y) < Math.Abs(requisiteOffset.y))
            {
                rt.localPosition = requisiteOffset;
                lastCard.UpdateHomeLocation();
            }
        }
        else
        {
            // Same idea along x for up/down layouts, scaled by offset.x.
            Vector2 requisiteOffset = (0.85f * Screen.width + 0.5f * cSize.x) * (offset / offset.x);
            if (rt.localPosition.x < requisiteOffset.x)
            {
                rt.localPosition = requisiteOffset;
                lastCard.UpdateHomeLocation();
            }
        }
    }

    /// <summary>
    /// Returns the number of cue cards at the start of the given block, from 0 to 2.
    /// </summary>
    int GetTrialOffset(int block)
    {
        int result = 0;
        if (ShowStandardCue(block)) ++result;
        if (ShowTargetCue(block)) ++result;
        return result;
    }

    /// <summary>
    /// Maps a card index to its type. Cues come first when shown, then trials; indices past the end
    /// recurse into the next block. With TrialsPerBlock 3 and both cues always shown, index 5 is
    /// block + 1's standard cue.
    /// </summary>
    TrialType GetTrialType(int trial, int block)
    {
        if (trial < 0)
        {
            Debug.LogError(string.Format("Unexpected trialNumber: {0}", trial));
            return TrialType.Trial;
        }
        if (ShowStandardCue(block))
        {
            if (trial == 0) return TrialType.StandardCue;
            else --trial;
        }
        if (ShowTargetCue(block))
        {
            if (trial == 0) return TrialType.TargetCue;
            else --trial;
        }
        if (trial < trialsPerBlock) return TrialType.Trial;
        // Because FirstBlock cues return false for later blocks, a look-ahead into block 1 starts
        // directly with trials.
        return GetTrialType(trial - trialsPerBlock, block + 1);
    }

    /// <summary>
    /// Always, FirstBlock (block 0 only) or Never. Unknown values are logged and treated as Always.
    /// </summary>
    bool ShowTargetCue(int block)
    {
        switch (_REABXTask.ShowTargetCue)
        {
            case REABXTask.PrecursorDisplay.Always:
                return true;
            case REABXTask.PrecursorDisplay.FirstBlock:
                return block == 0;
            case REABXTask.PrecursorDisplay.Never:
                return false;
            default:
                Debug.LogError(string.Format("Unexpected PrecursorDisplay: {0}", _REABXTask.ShowTargetCue));
                goto case REABXTask.PrecursorDisplay.Always;
        }
    }

    /// <summary>
    /// Uses the same rule as ShowTargetCue, but is driven by the ShowStandardCue setting.
    /// </summary>
    bool ShowStandardCue(int block)
    {
        switch (_REABXTask.ShowStandardCue)
        {
            case REABXTask.PrecursorDisplay.Always:
                return true;
            case REABXTask.PrecursorDisplay.FirstBlock:
                return block == 0;
            case REABXTask.PrecursorDisplay.Never:
                return false;
            default:
                Debug.LogError(string.Format("Unexpected PrecursorDisplay: {0}", _REABXTask.ShowTargetCue));
                goto case REABXTask.PrecursorDisplay.Always;
        }
    }

    public override void FocusAcquired()
    {
    }

    /// <summary>
    /// Clears both players, lets the assessment release its resources, and drops every per-run
    /// reference. Update must not run task states again until BeginTask has been called.
    /// </summary>
    public override void FocusLost()
    {
        clipPlayer.Clear();
        PreBuiltNoise.ContinuousClipPlayer.Clear();
        assessment.Cleanup();

        // destroy task variables
        trialLog = null;
        stimulus = null;
        stim = null;
        assessment = null;
        algorithm = null;
        _REABXTask = null;
    }
}
