/*
 * Runs a face emotion-recognition task with five answer buttons as a Unity panel, driven by a
 * state machine that Update ticks every frame. The button listeners only set flags. Each state's
 * update method reads those flags and clears them, so clicks are acted on inside the state loop
 * rather than in the click handlers. The currentStage field moves from Greeting through practice,
 * an optional remedial round and the assessment to MAX, and the instructions and ITI states branch
 * on it to load trials and choose the next state. Only assessment trials are tallied and logged
 * one by one, and the done state writes the session totals to the battery log.
 */
using System.Collections.Generic;
using UnityEngine;
using RALNOFEN.StateMachine;
using RALNOFEN;
using UnityEngine.UI;
using TMPro;
using Utility = RALNOFEN.Utility;
using System;
using static ER40SetMaker;
using RALNOFEN.Scripting;
using Stimuli;
using Stimuli.ER40;
using LightJson;
using RALNOFEN.Mathematics;

/// <summary>
/// The engine for the ER40 Engine.
/// </summary>
public partial class ER40Engine : RALNOFEN.UI.Panels.ModePanel
{
    #region Types
    /// <summary>
    /// Order matters: the instructions state leaves Greeting with ++currentStage, and MAX marks
    /// that the assessment has finished.
    /// </summary>
    public enum Stage
    {
        Greeting,
        ER40Practice,
        ER40Remedial,
        ER40Assessment,
        MAX
    }

    /// <summary>
    /// Each value is the trigger that ConstructStateMachine wires to the transition into the
    /// matching state.
    /// </summary>
    public enum StateTrigger
    {
        Instructions,
        ITI,
        CueAndResponse,
        Feedback,
        Done
    }
    #endregion // Types

    #region ER40
    [SerializeField] private bool stateMachineVerbosity;
    private StateMachine<StateBool, StateTrigger> stateMachine;
    [SerializeField] private Image target;
    [SerializeField] private HorizontalLayoutGroup imagePanel;
    [SerializeField] private GameObject instructionsPanel;
    [SerializeField] private GameObject taskPanel;
    [SerializeField] private GameObject feedbackPanel;
    [SerializeField] private GameObject donePanel;
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text instructionsText;
    [SerializeField] private HorizontalLayoutGroup instructionsImagePanel;
    [SerializeField] private GameObject instructionsButtonPanel;
    [SerializeField] private Button playButton;
    [SerializeField] private Button menuButton;
    [SerializeField] private Button happyButton;
    [SerializeField] private Button sadButton;
    [SerializeField] private Button angryButton;
    [SerializeField] private Button fearfulButton;
    [SerializeField] private Button neutralButton;
    [SerializeField] private Image feedbackImage;
    [SerializeField] private Sprite feedbackHappy;
    [SerializeField] private Sprite feedbackSad;
    /// <summary>
    /// Click flags are set by the button listeners and consumed by state update methods, which
    /// reset them to false after use.
    /// </summary>
    private bool playButtonClicked;
    private bool happyButtonClicked;
    private bool sadButtonClicked;
    private bool angryButtonClicked;
    private bool fearfulButtonClicked;
    private bool neutralButtonClicked;
    /// <summary>
    /// Set in the feedback state when a round's errors exceed the allowed count. It is read only
    /// when the practice stage ends and is cleared after any stage ends.
    /// </summary>
    private bool tooManyPracticesWrong;

    private Stage currentStage;
    /// <summary>
    /// Counts wrong answers and timeouts in the current practice or remedial round, and is reset on
    /// every entry to the instructions state.
    /// </summary>
    private int practiceErrors;

    /// <summary>
    /// Deadline on Unity's Time.time, shared by the ITI, cue-and-response and feedback states; each
    /// of their enter methods overwrites it.
    /// </summary>
    private float endTime;
    /// <summary>
    /// Time at which the face is hidden during cue-and-response; answers are still accepted until
    /// endTime.
    /// </summary>
    private float endCueTime;
    private const float feedbackTime = 1.5f;
    private const float itiTime = 0.5f;
    private bool usingJitter = true;

    // Internal info variables.
    private List<Emotion> trials = new List<Emotion>();
    /// <summary>
    /// Starts at -1 because ITIStateUpdate increments before use, so the first trial shown is index
    /// 0.
    /// </summary>
    private int currentTrialIndex = -1;
    /// <summary>
    /// One entry per finished trial in trial order, with Emotion.MAX for a trial that timed out.
    /// </summary>
    private List<Emotion> responses = new List<Emotion>();
    private int totalHits;
    private int totalMisses;
    private int totalNoResponses;
    /// <summary>
    /// Reaction times of correct assessment answers only, averaged in the done state.
    /// </summary>
    private List<double> allHitReactionTimes = new List<double>();
    /// <summary>
    /// startTime and presentationTime come from Utility.Epoch.Time, while the state deadlines use
    /// Time.time; no calculation mixes the two clocks.
    /// </summary>
    private double startTime;
    private double presentationTime;
    private Sprite[] faceStimuliHappy;
    private Sprite[] faceStimuliSad;
    private Sprite[] faceStimuliAngry;
    private Sprite[] faceStimuliFearful;
    private Sprite[] faceStimuliNeutral;

    // State transition variables.
    private readonly string entryStateName = "Entry";
    private readonly string instructionsStateName = "Instructions";
    private readonly string itiStateName = "ITI";
    private readonly string cueAndResponseStateName = "CueAndResponse";
    private readonly string feedbackStateName = "Feedback";
    private readonly string doneStateName = "Done";

    // Stage
    public ER40StageInfo baseStageInfo;

    private GlobalRuntimeContext scriptContext;
    public GeneralPartLog trialLog;
    #endregion //ER40

    #region Events
    private void Start()
    {
        playButton.onClick.AddListener(PlayButtonClicked);
        happyButton.onClick.AddListener(HappyButtonClicked);
        sadButton.onClick.AddListener(SadButtonClicked);
        angryButton.onClick.AddListener(AngryButtonClicked);
        fearfulButton.onClick.AddListener(FearfulButtonClicked);
        neutralButton.onClick.AddListener(NeutralButtonClicked);

        stateMachine = ConstructStateMachine();
        stateMachine.Start();

        // The face arrays are loaded once and read by CueAndResponseStateEnter, which picks a
        // random sprite from the array for the trial's emotion; the happy array is also indexed at
        // 0 below, so it needs at least one sprite.
        faceStimuliHappy = ER40Library.GetER40Stimuli(Emotion.Happy);
        faceStimuliSad = ER40Library.GetER40Stimuli(Emotion.Sad);
        faceStimuliAngry = ER40Library.GetER40Stimuli(Emotion.Angry);
        faceStimuliFearful = ER40Library.GetER40Stimuli(Emotion.Fearful);
        faceStimuliNeutral = ER40Library.GetER40Stimuli(Emotion.Neutral);

        // Preload the stimuli.
        target.sprite = faceStimuliHappy[0];
   }

    /// <summary>
    /// All timeouts and click handling run inside this per-frame call.
    /// </summary>
    private void Update()
    {
        stateMachine.Update();
    }
    #endregion // Events


    /// <summary>
    /// Invokes the trigger for the instructions.
    /// </summary>
    private void Instructions()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Instructions);
    }

    /// <summary>
    /// Invokes the trigger for the intertrial interval.
    /// </summary>
    private void ITI()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.ITI);
    }

    /// <summary>
    /// Invokes the trigger for cue and response.
    /// </summary>
    private void CueAndResponse()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.CueAndResponse);
    }

    /// <summary>
    /// Invokes the trigger for feedback.
    /// </summary>
    private void Feedback()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Feedback);
    }

    /// <summary>
    /// Invokes the trigger for done.
    /// </summary>
    private void Done()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Done);
    }

    #region Button clicked
    /// <summary>
    /// These handlers only record the click; whichever state update runs next decides what it means
    /// and clears the flag.
    /// </summary>
    private void PlayButtonClicked()
    {
        playButtonClicked = true;
    }

    private void HappyButtonClicked()
    {
        happyButtonClicked = true;
    }

    private void SadButtonClicked()
    {
        sadButtonClicked = true;
    }

    private void AngryButtonClicked()
    {
        angryButtonClicked = true;
    }

    private void FearfulButtonClicked()
    {
        fearfulButtonClicked = true;
    }

    private void NeutralButtonClicked()
    {
        neutralButtonClicked = true;
    }
    #endregion // Button clicked

    /// <summary>
    /// Only assessment trials are scored and logged; practice and remedial answers are judged only
    /// in the feedback state. Emotion.MAX means no answer and is tallied apart from misses.
    /// Example: presentation at 100.0 and a click at 101.25 give a reaction time of 1.25, which
    /// joins allHitReactionTimes only when the response matches the trial's emotion.
    /// </summary>
    private void LogResponse(Emotion responseEmotion)
    {
        if(currentStage == Stage.ER40Assessment)
        {
            var responseTime = Utility.Epoch.Time;
            var trialReactionTime = responseTime - presentationTime; 
            if (responseEmotion == trials[currentTrialIndex])
            {
                ++totalHits;
                allHitReactionTimes.Add(trialReactionTime);
            }
            else if (responseEmotion == Emotion.MAX)
            {
                ++totalNoResponses;
            }
            else
            {
                ++totalMisses;
            }

            trialLog.LogJsonObject(new JsonObject()
            {
                { "Event", "Trial" },
                { "Stage", currentStage.ToString() },
                { "Trial", currentTrialIndex },
                { "Target", trials[currentTrialIndex].ToString() },
                { "Response", responseEmotion.ToString() },
                { "IsCorrect", responseEmotion == trials[currentTrialIndex] },
                { "PresentationTime", presentationTime },
                { "ResponseTime", responseTime },
                { "ReactionTime", responseTime - presentationTime }
            });
        }
    }

    /// <summary>
    /// Practice and remedial answers pass through the feedback screen before the next interval,
    /// while assessment answers go straight to the ITI; the cue-and-response state has transitions
    /// to both.
    /// </summary>
    private void PostResponseTransition()
    {
        if(currentStage == Stage.ER40Practice || currentStage == Stage.ER40Remedial)
        {
            Feedback();
        }
        else
        {
            ITI();
        }
    }

    #region Entry state
    /// <summary>
    /// Records the session start for the battery log and fires the Instructions trigger at once, so
    /// the entry state passes straight on to instructions.
    /// </summary>
    private void EntryStateEnter()
    {
        startTime = Utility.Epoch.Time;
        Instructions();

        menuButton.GetComponentInChildren<TMP_Text>().text = "Quit";
        playButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// A Play click seen while still in this state also moves on, and the flag is cleared so the
    /// instructions state does not read it again.
    /// </summary>
    private void EntryStateUpdate()
    {
        if (playButtonClicked)
        {
            Instructions();
            playButtonClicked = false;
        }
    }

    private void EntryStateExit()
    {
    }
    #endregion // Entry state

    #region Instructions state
    /// <summary>
    /// Resets the per-round counters and fills the trial list for the current stage. Greeting
    /// leaves the list empty and only shows the welcome text.
    /// </summary>
    private void InstructionsStateEnter()
    {
        // Reset.
        currentTrialIndex = -1;
        practiceErrors = 0;

        trials.Clear();
        responses.Clear();

        // Set the UI.
        ToggleInstructionPanels(false);
        instructionsPanel.SetActive(true);

        menuButton.GetComponentInChildren<TMP_Text>().text = "Quit";
        playButton.gameObject.SetActive(true);

        switch (currentStage)
        {
            case Stage.Greeting:
                title.text = "ER40";
                instructionsText.text = "Welcome to the ER40 task! Please press Continue to learn how to play.";
                playButton.GetComponentInChildren<Text>().text = "Continue";
                break;

            case Stage.ER40Practice:
                title.text = "Practice";
                instructionsText.text = "Tap on the button that corresponds to the emotion of the person on the screen. An example of what you will see is below. Press \"Continue\" to start.";
                ToggleInstructionPanels(true);
                playButton.GetComponentInChildren<Text>().text = "Continue";
                // PracticeRoundsPerStim copies of each of the five emotions make up a practice or
                // remedial round.
                trials.AddRange(ER40SetMaker.ConstructSet(baseStageInfo.PracticeRoundsPerStim));
                break;

            case Stage.ER40Remedial:
                title.text = "Practice";
                instructionsText.text = 
                    "It looks like you got some wrong. Remember: tap on the button that corresponds to the emotion of the person you see on screen. Try to answer in time!";
                ToggleInstructionPanels(true);
                playButton.GetComponentInChildren<Text>().text = "Try Again";
                trials.AddRange(ER40SetMaker.ConstructSet(baseStageInfo.PracticeRoundsPerStim));
                break;

            case Stage.ER40Assessment:
                title.text = "";
                instructionsText.text =
                    "Now you will play the task for real. Remember: tap on the button that corresponds to the emotion of the person you see on screen.  Try to answer in time!";
                ToggleInstructionPanels(true);
                playButton.GetComponentInChildren<Text>().text = "Play";
                // The assessment replaces the list with a new set sized by AssessmentRoundsPerStim
                // instead of appending to the cleared one.
                trials = ER40SetMaker.ConstructSet(baseStageInfo.AssessmentRoundsPerStim);
                break;

            default:

                Debug.LogError("Stage unsupported: " + currentStage);
                break;
        }
    }

    /// <summary>
    /// Shows or hides the example images and example buttons together; only the greeting keeps them
    /// hidden.
    /// </summary>
    private void ToggleInstructionPanels(bool togglePanels)
    {
        instructionsImagePanel.gameObject.SetActive(togglePanels);
        instructionsButtonPanel.gameObject.SetActive(togglePanels);
    }

    /// <summary>
    /// On Greeting, Play advances the stage and fires Instructions again, which the
    /// instructions-to-instructions transition accepts, so this state sets up the practice text and
    /// trials. On any later stage, Play starts the first interval.
    /// </summary>
    private void InstructionsStateUpdate()
    {
        if (currentStage == Stage.Greeting && playButtonClicked)
        {
            // Relies on ER40Practice following Greeting directly in the Stage enum.
            ++currentStage;
            playButtonClicked = false;
            Instructions();
        }
        else if (playButtonClicked)
        {
            playButtonClicked = false;
            ITI();
        }
    }

    private void InstructionsStateExit()
    {
        instructionsPanel.SetActive(false);

        menuButton.GetComponentInChildren<TMP_Text>().text = "Quit";
        // Hiding Play keeps playButtonClicked from being set while trials run.
        playButton.gameObject.SetActive(false);
    }
    #endregion // Instructions state

    #region ITI state
    private void ITIStateEnter()
    {
        // Each trial follows a fixed half-second pause.
        endTime = Time.time + itiTime;
    }

    /// <summary>
    /// When the pause ends, the index moves to the next trial, and when it passes the last trial
    /// the stage ends instead. Example: with 10 trials the index reaches 10 after the tenth trial,
    /// and the stage switch runs.
    /// </summary>
    private void ITIStateUpdate()
    {
        if (Time.time < endTime)
        {
            return;
        }

        ++currentTrialIndex;

        // Transition to someplace appropriate.
        if (currentTrialIndex < trials.Count)
        {
            CueAndResponse();
        }
        else
        {
            switch (currentStage)
            {
                case Stage.ER40Practice:
                        // A practice round that raised tooManyPracticesWrong is followed by a
                        // remedial round; otherwise the assessment comes next.
                        if(tooManyPracticesWrong)
                        {
                            currentStage = Stage.ER40Remedial;
                        }
                        else
                        {
                            currentStage = Stage.ER40Assessment;
                        }
                    break;

                case Stage.ER40Remedial:
                    // A remedial round always leads to the assessment, whatever its error count.
                    currentStage = Stage.ER40Assessment;
                    break;

                case Stage.ER40Assessment:
                    currentStage = Stage.MAX;
                    break;

                default:
                    Debug.LogError("Stage unsupported: " + currentStage);
                    break;
            }
            // Cleared after every stage ends, so a flag raised in one round does not carry into
            // the next.
            tooManyPracticesWrong = false;

            // MAX means the assessment is over, and the ITI state holds the only transition to the
            // done state.
            if (currentStage == Stage.MAX)
            {
                taskPanel.SetActive(false);
                Done();
            }
            else
            {
                taskPanel.SetActive(false);
                Instructions();
            }
        }
    }

    private void ITIStateExit()
    {
    }
    #endregion // ITI state

    #region CueAndResponse state

    /// <summary>
    /// Shows a random face for the current trial's emotion, enables the answer buttons and sets
    /// both deadlines from the stage info. The face stays up for CueTime seconds, and answers are
    /// accepted for ResponseTime seconds, both counted from entry.
    /// </summary>
    private void CueAndResponseStateEnter()
    {
        // Get the trial.
        taskPanel.SetActive(true);
        imagePanel.gameObject.SetActive(true);
        EnableResponseButtons();
        
        title.text = "";

        switch (trials[currentTrialIndex])
        {
            case Emotion.Happy:
                target.sprite = faceStimuliHappy[UnityEngine.Random.Range(0, faceStimuliHappy.Length)];
                break;

            case Emotion.Sad:
                target.sprite = faceStimuliSad[UnityEngine.Random.Range(0, faceStimuliSad.Length)];
                break;

            case Emotion.Angry:
                target.sprite = faceStimuliAngry[UnityEngine.Random.Range(0, faceStimuliAngry.Length)];
                break;

            case Emotion.Fearful:
                target.sprite = faceStimuliFearful[UnityEngine.Random.Range(0, faceStimuliFearful.Length)];
                break;

            case Emotion.Neutral:
                target.sprite = faceStimuliNeutral[UnityEngine.Random.Range(0, faceStimuliNeutral.Length)];
                break;

            // An emotion outside the five cases is replaced with Happy in the trial list and the
            // method runs again, so the logged target matches the face shown.
            default:
                Debug.LogError("No valid face stimuli given. Defaulting to happy.");
                trials[currentTrialIndex] = Emotion.Happy;
                CueAndResponseStateEnter();
                break;
        }

        // Taken after the sprite is assigned, and the reaction time in LogResponse is measured
        // from this value.
        presentationTime = Utility.Epoch.Time;

        endCueTime = Time.time + (float)baseStageInfo.CueTime;
        endTime = Time.time + (float)baseStageInfo.ResponseTime;
    }

    /// <summary>
    /// Each frame hides the face once the cue time passes. It then either ends the trial on timeout
    /// or handles the first set flag, in the order happy, sad, angry, fearful, neutral. Every
    /// ending branch disables the buttons, so no further clicks are registered for this trial.
    /// </summary>
    private void CueAndResponseStateUpdate()
    {
        if (Time.time >= endCueTime)
        {
            imagePanel.gameObject.SetActive(false);
        }

        // The timeout is checked before the click flags, so a click first seen on the frame the
        // deadline passes is discarded.
        if (Time.time >= endTime)
        {
            DisableResponseButtons();
            // Every click flag is cleared, so a click from this trial cannot be read as an answer
            // to the next one.
            happyButtonClicked = sadButtonClicked = angryButtonClicked = fearfulButtonClicked = neutralButtonClicked = false;
            // Emotion.MAX stands for no answer: LogResponse counts it as a no-response, and the
            // feedback state treats it as an error.
            responses.Add(Emotion.MAX);
            PostResponseTransition();
            LogResponse(Emotion.MAX);
        }
        else if (happyButtonClicked)
        {
            DisableResponseButtons();
            LogResponse(Emotion.Happy);
            responses.Add(Emotion.Happy);
            happyButtonClicked = false;

            PostResponseTransition();

            // The face is hidden as soon as an answer arrives, even before the cue time has
            // elapsed.
            imagePanel.gameObject.SetActive(false);
        }
        else if (sadButtonClicked)
        {
            DisableResponseButtons();
            LogResponse(Emotion.Sad);
            responses.Add(Emotion.Sad);
            sadButtonClicked = false;
            PostResponseTransition();

            imagePanel.gameObject.SetActive(false);
        }
        else if (angryButtonClicked)
        {
            DisableResponseButtons();
            LogResponse(Emotion.Angry);
            responses.Add(Emotion.Angry);
            angryButtonClicked = false;
            PostResponseTransition();
            imagePanel.gameObject.SetActive(false);
        }
        else if (fearfulButtonClicked)
        {
            DisableResponseButtons();
            LogResponse(Emotion.Fearful);
            responses.Add(Emotion.Fearful);
            fearfulButtonClicked = false;
            PostResponseTransition();
            imagePanel.gameObject.SetActive(false);
        }
        else if (neutralButtonClicked)
        {
            DisableResponseButtons();
            LogResponse(Emotion.Neutral);
            responses.Add(Emotion.Neutral);
            neutralButtonClicked = false;
            PostResponseTransition();
            imagePanel.gameObject.SetActive(false);
        }
    }

    private void DisableResponseButtons()
    {
        happyButton.interactable = false;
        sadButton.interactable = false;
        angryButton.interactable = false;
        fearfulButton.interactable = false;
        neutralButton.interactable = false;
    }

    private void EnableResponseButtons()
    {
        happyButton.interactable = true;
        sadButton.interactable = true;
        angryButton.interactable = true;
        fearfulButton.interactable = true;
        neutralButton.interactable = true;
    }

    #endregion // CueAndResponse state

    #region feedback state
    /// <summary>
    /// Compares the last recorded response with the current trial to choose the happy or sad image.
    /// A wrong answer or a timeout counts as an error. For example, with
    /// PracticeNumberOfPossibleErrors at 2, the third error in a round sets tooManyPracticesWrong.
    /// </summary>
    private void FeedbackStateEnter()
    {
        // Display the feedback.
        feedbackPanel.SetActive(true);
        // The empty-list check keeps the last-element lookup from indexing at -1.
        if (responses.Count == 0 || responses[responses.Count - 1] != trials[currentTrialIndex])
        {
            feedbackImage.sprite = feedbackSad;
            
            // Check if they goofed too much.
            if (++practiceErrors > baseStageInfo.PracticeNumberOfPossibleErrors)
            {
                tooManyPracticesWrong = true;
            }
        }
        else
        {
            feedbackImage.sprite = feedbackHappy;
        }
        
        // The feedback image stays for 1.5 seconds before the next interval.
        endTime = Time.time + feedbackTime;
    }

    private void FeedbackStateUpdate()
    {
        if (Time.time >= endTime)
        {
            ITI();
        }
    }

    private void FeedbackStateExit()
    {
        feedbackPanel.SetActive(false);
    }
    #endregion // feedback state

    #region Done state
    /// <summary>
    /// Shows the finish screen and writes one battery-log entry with totals over assessment trials
    /// only, because LogResponse tallies nothing in other stages. The accuracy is given all
    /// assessment trials as its total, including those with no response, while the mean reaction
    /// time covers correct answers only.
    /// </summary>
    private void DoneStateEnter()
    {
        title.text = "ER40";
        donePanel.SetActive(true);
        donePanel.GetComponentInChildren<TMP_Text>().text = "Congratulations! You have finished ER40.";
        menuButton.GetComponentInChildren<TMP_Text>().text = "Continue";
        menuButton.gameObject.SetActive(true);

        // Local session logging.
        var totalHitAccuracy = GeneralMath.Accuracy(totalHits, totalHits + totalMisses + totalNoResponses);
        var totalMeanReactionTime = GeneralMath.SafeAverage(allHitReactionTimes);

        LogManager.GetBatteryLog().LogJsonObject("ER40", startTime, new JsonObject() {
        { "Parameters", baseStageInfo.Serialize() },
        { "TotalHits", totalHits },
        { "TotalMisses", totalMisses },
        { "TotalNoResponses", totalNoResponses },
        { "TotalHitAccuracy", totalHitAccuracy },
        { "TotalHitAverageReactionTime", totalMeanReactionTime }});

        // Closes the per-trial log with an End event after the session totals are written.
        FinishTask();
    }

    private void DoneStateUpdate()
    {

    }

    private void DoneStateExit()
    {
    }
    #endregion // Done state

    #region State machine
    /// <summary>
    /// Builds the six states and their trigger transitions. Done is reachable only from ITI, and
    /// ITI is entered from instructions, feedback and cue-and-response. The cue-and-response state
    /// has no exit action, so its update method disables the buttons and hides the face itself.
    /// </summary>
    private StateMachine<StateBool, StateTrigger> ConstructStateMachine()
    {
        StateMachine<StateBool, StateTrigger> stateMachine =
            new StateMachine<StateBool, StateTrigger>(stateMachineVerbosity);

        State entryState =
            new UpdatingLambdaState(entryStateName, EntryStateEnter, EntryStateExit, EntryStateUpdate);

        State instructionsState =
            new UpdatingLambdaState(instructionsStateName, InstructionsStateEnter, InstructionsStateExit, InstructionsStateUpdate);

        State itiState =
            new UpdatingLambdaState(itiStateName, ITIStateEnter, ITIStateExit, ITIStateUpdate);

        State feedbackState =
            new UpdatingLambdaState(feedbackStateName, FeedbackStateEnter, FeedbackStateExit, FeedbackStateUpdate);

        State cueAndResponseState =
            new UpdatingLambdaState(cueAndResponseStateName, CueAndResponseStateEnter, null, CueAndResponseStateUpdate);

        State doneState =
            new UpdatingLambdaState(doneStateName, DoneStateEnter, DoneStateExit, DoneStateUpdate);

        stateMachine.AddEntryState(entryState);
        stateMachine.AddState(instructionsState);
        stateMachine.AddState(itiState);
        stateMachine.AddState(feedbackState);
        stateMachine.AddState(cueAndResponseState);
        stateMachine.AddState(doneState);

        stateMachine.AddTransition(entryState, instructionsState, stateMachine.CreateTriggerCondition(StateTrigger.Instructions));
        // Lets the Instructions trigger fire while already in this state, as the greeting step in
        // InstructionsStateUpdate does.
        stateMachine.AddTransition(instructionsState, instructionsState, stateMachine.CreateTriggerCondition(StateTrigger.Instructions));
        stateMachine.AddTransition(instructionsState, itiState, stateMachine.CreateTriggerCondition(StateTrigger.ITI));

        stateMachine.AddTransition(itiState, cueAndResponseState, stateMachine.CreateTriggerCondition(StateTrigger.CueAndResponse));
        stateMachine.AddTransition(cueAndResponseState, feedbackState, stateMachine.CreateTriggerCondition(StateTrigger.Feedback));
        stateMachine.AddTransition(feedbackState, itiState, stateMachine.CreateTriggerCondition(StateTrigger.ITI));

        stateMachine.AddTransition(cueAndResponseState, itiState, stateMachine.CreateTriggerCondition(StateTrigger.ITI));
        stateMachine.AddTransition(itiState, instructionsState, stateMachine.CreateTriggerCondition(StateTrigger.Instructions));

        stateMachine.AddTransition(itiState, doneState, stateMachine.CreateTriggerCondition(StateTrigger.Done));

        return stateMachine;
    }
    #endregion // State machine

    #region Necessary overrides
    /// <summary>
    /// Stores the stage settings and opens the per-trial log with a Start event. With the tutorial
    /// disabled, the stage is set to ER40Assessment and the instructions setup runs directly, so
    /// greeting and practice are skipped.
    /// </summary>
    public void BeginTask(ER40StageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
    {
        this.baseStageInfo = baseStageInfo;
        this.scriptContext = scriptContext;
        if (!baseStageInfo.EnableTutorial)
        {
            currentStage = Stage.ER40Assessment;
            InstructionsStateEnter();
        }
        trialLog =
            LogManager.CreateGeneralLog(
                "ER40",
                baseStageInfo.Serialize(),
                scriptContext.Serialize());
        trialLog.LogJsonObject(new JsonObject()
            {
                { "Event", "Start" },
                { "Time", Utility.Epoch.Time},
                { "parameters", baseStageInfo.Serialize() }
            });

    }

    private void FinishTask()
    {
        trialLog.LogJsonObject(new JsonObject()
        {
            { "Event", "End" },
            { "Time", Utility.Epoch.Time},
        });
    }

    public override void FocusAcquired() { }

    public override void FocusLost()
    {
        // Drops the reference to the per-trial log when the panel loses focus.
        trialLog = null;
    }
    #endregion // Necessaary overrides
}
