/*
 * Runs a flanker task inside a battery panel. Unity's Update drives a trigger-based state machine
 * through Entry, Instructions, ITI, CueAndResponse, Feedback and Done. Button callbacks only raise
 * flags, which the active state's update reads and clears. BeginTask supplies the stage parameters
 * and opens the trial log, and Start builds and starts the machine. Each stage (Greeting,
 * MixedPractice, an optional MixedRemedial, MixedAssessment) rebuilds the trial list on entering
 * Instructions, and ITI advances through it. Only assessment trials are scored and logged per
 * trial, and Done writes a summary to the battery log.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RALNOFEN.StateMachine;
using RALNOFEN.DataStructures.Generic;
using UnityEngine.UI;
using TMPro;
using LightJson;
using static RALNOFEN.Mathematics.GeneralMath;
using static RALNOFEN.DataStructures.Extensions;
using RALNOFEN.Utility;
using Stimuli;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Panels;
using RALNOFEN.Parameters;


public partial class FlankerEngine : ModePanel
{
    /// <summary>
    /// Passed to the StateMachine constructor in ConstructStateMachine.
    /// </summary>
    [SerializeField] private bool stateMachineVerbosity = false;

    #region GameObject Properties

    #region Private

    /// <summary>
    /// On each trial every image here gets the same sprite: the target's sprite on congruent
    /// trials, the opposite-facing sprite on incongruent ones.
    /// </summary>
    [SerializeField] private Image[] distractors;
    /// <summary>
    /// Shows the sprite for the current trial's correct direction; distractors are set from or
    /// against it.
    /// </summary>
    [SerializeField] private Image target;
    [SerializeField] private Sprite leftArrow;
    [SerializeField] private Sprite rightArrow;
    /// <summary>
    /// The dog and cat sprite pairs are used only with StimType.CatsAndDogs, where dogOrCatCounter
    /// picks the animal.
    /// </summary>
    [SerializeField] private Sprite leftFacingDog;
    [SerializeField] private Sprite rightFacingDog;
    [SerializeField] private Sprite leftFacingCat;
    [SerializeField] private Sprite rightFacingCat;
    [SerializeField] private TMP_Dropdown stimulusSelectDropdown;
    [SerializeField] private Slider cueDisplayTimeSlider;
    [SerializeField] private TMP_Text cueDisplayTimeSliderNumber;
    [SerializeField] private Toggle usingJitterToggle;
    /// <summary>
    /// Its childAlignment is reassigned from jitterDirectionBag on each trial when jitter is on, so
    /// the stimulus row shifts position.
    /// </summary>
    [SerializeField] private HorizontalLayoutGroup imagePanel;
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private GameObject instructionsPanel;
    [SerializeField] private GameObject taskPanel;
    [SerializeField] private GameObject feedbackPanel;
    [SerializeField] private GameObject donePanel;
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text instructionsText;
    [SerializeField] private HorizontalLayoutGroup instructionsImagePanel;
    [SerializeField] private Button playButton;
    [SerializeField] private Button menuButton;
    [SerializeField] private Button leftButton;
    [SerializeField] private Button rightButton;
    [SerializeField] private Image feedbackImage;
    [SerializeField] private Sprite feedbackHappy;
    [SerializeField] private Sprite feedbackSad;

    #endregion

    #endregion

    #region Parameter properties

    /// <summary>
    /// These defaults hold until SetParameters overwrites them from FlankerStageInfo.
    /// </summary>
    private bool usingJitter = true;
    private bool skipEnd = true;
    /// <summary>
    /// Not a constant despite the casing: SetParameters replaces it with the stage's
    /// AssessmentRoundsPerStim, and the assessment trial set is built from it.
    /// </summary>
    private int ASSESSMENT_ROUNDS_PER_STIM = 16;
    private const int PRACTICE_ROUNDS_PER_STIM = 1;
    /// <summary>
    /// Feedback marks remediation needed only when practiceErrors goes above this, so the fourth
    /// wrong practice answer triggers it.
    /// </summary>
    private const int numberOfPermissibleErrors = 3;

    #endregion

    #region Run-Time Properties

    /// <summary>
    /// Set by the button listeners and cleared by whichever state update consumes them, which keeps
    /// UI events off the state machine's own timing.
    /// </summary>
    private bool playButtonClicked;
    private bool leftButtonClicked;
    private bool rightButtonClicked;
    /// <summary>
    /// Each entry pairs the trial type with the direction the target faces, which is also the
    /// correct response.
    /// </summary>
    private List<(FlankerSetMaker.TrialType, FlankerSetMaker.Direction)> trials = new List<(FlankerSetMaker.TrialType, FlankerSetMaker.Direction)>();
    /// <summary>
    /// Minus one means no trial shown yet; ITIStateUpdate pre-increments, so the first trial shown
    /// is index 0.
    /// </summary>
    private int currentTrialIndex = -1;
    /// <summary>
    /// Valid only while currentTrialIndex points into trials, that is, from the first ITI advance
    /// until the list is rebuilt.
    /// </summary>
    FlankerSetMaker.TrialType CurrentTrialType => trials[currentTrialIndex].Item1;
    // The trial is considered a switch trial if the index is greater than 0, and also follows a different trial type (congruent / incongruent) as the previous.
    bool TrialIsSwitch => trials.Count > 1 && currentTrialIndex > 0 &&
                            !(trials[currentTrialIndex].Item1 == trials[currentTrialIndex - 1].Item1);
    /// <summary>
    /// Set from the stage parameters and read when choosing sprites and when formatting logged
    /// directions.
    /// </summary>
    private StimType currentStimType;
    private Stage currentStage;

    /// <summary>
    /// Seconds the stimulus row stays visible; responses are still accepted after it hides, until
    /// the response limit.
    /// </summary>
    private float cueTime = 0.5f;

    /// <summary>
    /// Filled with every TextAnchor value at Entry exit when jitter is on, and popped once per
    /// trial.
    /// </summary>
    private DepletableBag<TextAnchor> jitterDirectionBag = new();

    /// <summary>
    /// Its parity chooses cat or dog for the next trial. It is incremented once per presented trial
    /// and never reset, so the animal alternates trial to trial across all stages.
    /// </summary>
    private int dogOrCatCounter = 0;

    // Contains the participant's responses to all the trials.
    private List<FlankerSetMaker.Direction> responses = new List<FlankerSetMaker.Direction>();

    // Keep track of how many practices the participant got wrong.
    private int practiceErrors = 0;
    // If too many practices are wrong, the participant will be remediated with a new Mixed Remedial stage.
    private bool tooManyPracticesWrong = false;

    /// <summary>
    /// One deadline shared by the ITI, CueAndResponse and Feedback states, in Time.time seconds;
    /// each state's enter method overwrites it.
    /// </summary>
    private float endTime;
    /// <summary>
    /// Time.time at which the stimulus row is hidden during CueAndResponse.
    /// </summary>
    private float endCueTime;
    private const float feedbackTime = 1.5f;
    private const float itiTime = 0.5f;
    /// <summary>
    /// Seconds a participant has to respond before the trial counts as a no-response.
    /// </summary>
    private const float responseTime = 15f;

    #endregion

    #region State Machine

    /// <summary>
    /// State names for the UpdatingLambdaState instances built in ConstructStateMachine.
    /// </summary>
    private readonly string entryStateName = "Entry";
    private readonly string instructionsStateName = "Instructions";
    private readonly string itiStateName = "ITI";
    private readonly string cueAndResponseStateName = "CueAndResponse";
    private readonly string feedbackStateName = "Feedback";
    private readonly string doneStateName = "Done";

    /// <summary>
    /// Each value is fired by the matching private helper below; ConstructStateMachine decides
    /// which states accept it.
    /// </summary>
    public enum StateTrigger
    {
        Instructions, ITI, CueAndResponse, Feedback, Done
    }

    StateMachine<StateBool, StateTrigger> stateMachine;

    #endregion

    #region Scoring

    /// <summary>
    /// Each scored assessment trial increments one hit/miss/no-response counter in each of three
    /// groupings: congruency, switch status and total. So congruent plus incongruent counts always
    /// equal the totals, and so do switch plus non-switch. With types Congruent, Congruent,
    /// Incongruent, only the third trial is a switch.
    /// </summary>
    private int congruentHits = 0, congruentMisses = 0, congruentNoResponses = 0,
                incongruentHits = 0, incongruentMisses = 0, incongruentNoResponses = 0,
                switchHits = 0, switchMisses = 0, switchNoResponses = 0,
                nonSwitchHits = 0, nonSwitchMisses = 0, nonSwitchNoResponses = 0,
                totalHits = 0, totalMisses = 0, totalNoResponses = 0;
    /// <summary>
    /// Reaction times are Epoch.Time differences recorded for hits only, so misses and timeouts
    /// never enter the averages.
    /// </summary>
    private List<double> congruentHitReactionTimes = new List<double>();
    private List<double> incongruentHitReactionTimes = new List<double>();
    private List<double> switchHitReactionTimes = new List<double>();
    private List<double> nonswitchHitReactionTimes = new List<double>();
    private List<double> allHitReactionTimes = new List<double>();
    /// <summary>
    /// Set when Entry is entered and used as the timestamp of the Done summary in the battery log.
    /// </summary>
    private double startTime;
    /// <summary>
    /// Epoch.Time when the current trial's stimulus appeared; reaction time is measured from it.
    /// </summary>
    private double presentationTime;
    #endregion
    #region Base Battery

    #region Private Parameters

    /// <summary>
    /// Stores parameters for the task
    /// </summary>
    public FlankerStageInfo baseStageInfo;

    /// <summary>
    /// Stores the Runtime context provided by the Scripting module. Can be used to access Subject, SubjectSession, BatterySession,
    /// and PlaythroughSession ids.
    /// </summary>
    private GlobalRuntimeContext scriptContext;
    public GeneralPartLog trialLog;

    #endregion

    #endregion

    #region Public Methods

    /// <summary>
    /// Read-only view of the options fetched in ApplyConfiguration.
    /// </summary>
    public ConfigurationOptions Configuration => configuration;
    private ConfigurationOptions configuration;

    #endregion
    #region Unity Methods

    // Start is called before the first frame update
    void Start()
    {
        // Configuration is loaded before the machine starts, because Entry and Instructions read
        // its strings for button and title text.
        ApplyConfiguration();

        // Listeners only set flags; the states poll them on the next Update.
        playButton.onClick.AddListener(PlayButtonClicked);
        leftButton.onClick.AddListener(LeftButtonClicked);
        rightButton.onClick.AddListener(RightButtonClicked);

        // The machine is built and started here, so Update has a machine to drive from the first
        // frame.
        stateMachine = ConstructStateMachine();
        stateMachine.Start();
    }

    // Update is called once per frame
    void Update()
    {
        // All task progress happens through the current state's update method, called once per
        // frame.
        stateMachine.Update();
    }

    #endregion

    #region UI Callbacks

    private void PlayButtonClicked()
    {
        playButtonClicked = true;
    }

    private void LeftButtonClicked()
    {
        leftButtonClicked = true;
    }

    private void RightButtonClicked()
    {
        rightButtonClicked = true;
    }

    /// <summary>
    /// These helpers fire triggers on the machine; a trigger moves the state only if
    /// ConstructStateMachine added a transition for it from the current state.
    /// </summary>
    private void Instructions()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Instructions);
    }

    private void ITI()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.ITI);
    }

    private void CueAndResponse()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.CueAndResponse);
    }

    private void Feedback()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Feedback);
    }

    private void Done()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Done);
    }

    #endregion
    #region Logging

    /// <summary>
    /// Entry point into the task for Battery. Sets parameters and starts the logs.
    /// </summary>
    public void BeginTask(FlankerStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
    {
        // The stage info is kept so it can be serialized into the Start event and into the Done
        // summary.
        this.baseStageInfo = baseStageInfo;
        this.scriptContext = scriptContext;
        // Begin game logs
        trialLog = LogManager.CreateGeneralLog("Flanker", baseStageInfo.Serialize(), scriptContext.Serialize());
        trialLog.LogJsonObject(new JsonObject
        {
            { "Event", "Start"},
            { "Time", Epoch.Time },
            { "parameters", baseStageInfo.Serialize() }
        });

        // Called after the log is opened; it copies stim type, cue time, assessment length, jitter
        // and end-screen choice into the fields the states read.
        SetParameters(baseStageInfo);

    }

    #endregion

    #region Response Handling
    // Takes the user's response, and the current trial info, and logs it during the assessment stage.
    private void LogResponse(FlankerSetMaker.Direction responseDirection)
    {
        // Practice and remedial responses are not scored or logged; they only drive the Feedback
        // state.
        if (currentStage == Stage.MixedAssessment)
        {
            // This local shadows the 15-second responseTime constant: here it is the epoch
            // timestamp of the answer.
            double responseTime = Epoch.Time;
            double reactionTime = responseTime - presentationTime;

            // A response equal to the trial's direction is a hit. Direction.MAX marks a timeout.
            // Any other value is a miss.
            if (responseDirection == trials[currentTrialIndex].Item2)    // Correct
            {
                if (CurrentTrialType == FlankerSetMaker.TrialType.Congruent)
                {
                    congruentHits++;
                    congruentHitReactionTimes.Add(reactionTime);
                }
                else
                {
                    incongruentHits++;
                    incongruentHitReactionTimes.Add(reactionTime);
                }
                if (TrialIsSwitch)
                {
                    switchHits++;
                    switchHitReactionTimes.Add(reactionTime);
                }
                else
                {
                    nonSwitchHits++;
                    nonswitchHitReactionTimes.Add(reactionTime);
                }
                totalHits++;
                allHitReactionTimes.Add(reactionTime);
            }
            else if (responseDirection == FlankerSetMaker.Direction.MAX)  // No response
            {
                if (CurrentTrialType == FlankerSetMaker.TrialType.Congruent)
                {
                    congruentNoResponses++;
                }
                else
                {
                    incongruentNoResponses++;
                }
                if (TrialIsSwitch)
                {
                    switchNoResponses++;
                }
                else
                {
                    nonSwitchNoResponses++;
                }
                totalNoResponses++;
            }
            else      // Incorrect
            {
                if (CurrentTrialType == FlankerSetMaker.TrialType.Congruent)
                {
                    congruentMisses++;
                }
                else
                {
                    incongruentMisses++;
                }
                if (TrialIsSwitch)
                {
                    switchMisses++;
                }
                else
                {
                    nonSwitchMisses++;
                }

                totalMisses++;
            }
            // Item2 is the correct direction, so IsCorrect compares the response with it. For cats
            // and dogs both Target and Response are written in animal form.
            trialLog.LogJsonObject(new JsonObject
            {
                {"Event", "Trial"},
                // stage
                {"Stage", currentStage.ToString()},
                {"Trial", currentTrialIndex },
                {"ProblemType", trials[currentTrialIndex].Item1.ToString()},
                // target:output
                {"Target", currentStimType == StimType.Arrows ? trials[currentTrialIndex].Item2.ToString() : ToCatsAndDogsString(trials[currentTrialIndex].Item2)},
                {"Response", currentStimType == StimType.Arrows ? responseDirection.ToString() : ToCatsAndDogsString(responseDirection)},
                {"IsCorrect",  responseDirection == trials[currentTrialIndex].Item2},
                {"IsSwitchTrial", TrialIsSwitch },
                {"PresentationTime", presentationTime},
                {"ResponseTime", responseTime },
                {"ReactionTime", responseTime - presentationTime }
            });
        }
    }

    /// <summary>
    /// Yucky helper method for recording responses for Cats and Dogs by converting our backend (trialtype, direction) into one log-able string.
    /// </summary>
    /// <param name="directionStimulus"></param>
    /// <returns></returns>
    string ToCatsAndDogsString(FlankerSetMaker.Direction directionStimulus)
    {
        // Reads dogOrCatCounter after CueAndResponseStateEnter has incremented it, so the parity
        // test is the reverse of the one used for drawing. A counter of 3 at presentation shows a
        // cat and becomes 4, and 4 % 2 == 0 logs "Cat".
        string direction = "";
        string animal = "";
        
        // For Direction.MAX (a timeout) both parts stay empty, so only the joining word " Facing "
        // is returned. Other values outside Left and Right log an error and return an empty
        // string.
        if (directionStimulus != FlankerSetMaker.Direction.MAX) 
        {
            switch (directionStimulus)
            {
                case FlankerSetMaker.Direction.Left:
                    direction = "Left";
                    if (dogOrCatCounter % 2 == 0)
                    {
                        animal = "Cat";
                    }
                    else
                    {
                        animal = "Dog";
                    }
                    break;
                case FlankerSetMaker.Direction.Right:
                    direction = "Right";
                    if (dogOrCatCounter % 2 == 0)
                    {
                        animal = "Cat";
                    }
                    else
                    {
                        animal = "Dog";
                    }
                    break;
                default:
                    Debug.LogError("Unknown direction to log");
                    return "";
            }
        }

        return direction + " Facing " + animal;
    }
    
    #endregion

    /// <summary>
    /// Chooses where a finished trial goes: practice and remedial stages show feedback first, and
    /// assessment goes straight to the next ITI.
    /// </summary>
    private void PostResponseTransition()
    {
        // If this is a practice, we need to show the participant whether they got it right or wrong.
        if (currentStage == Stage.MixedPractice || currentStage == Stage.MixedRemedial)
        {
            Feedback();
        }
        else // Otherwise display next problem.
        {
            ITI();
        }
    }

    #region State Methods

    // Since the task doesn't have any states that are skipped, we can assume as the task progresses, it'll move from state to state
    // in the below order:
    //  Entry
    //      - sets the welcome text.
    //  Instructions       <------------------------------------------------ counter that goes from 0 to N by increments of 1.
    //      Input: 
    //          play button -> sets instructions text with new text, as well as new game elements.
    //          once the last instructions series is displayed, pressing the play button transitions us into the first ITI.
    //  ITI                <--------------------------                      <
    //      Input:                                     | indicates trial over
    //          none -> move to cue and response after a duration.
    //  CueAndResponse
    //      Input:
    //          Left Button, Right Button, or Time out -> move to a ITI
    //  Done
    //      Input:
    //          none -> save the logs and end the task.
    //  
    //
    private void EntryStateEnter()
    {
        // Start time of the whole task, later used to stamp the summary log entry.
        startTime = Epoch.Time;
        // Fires the trigger for Entry to Instructions; EntryStateUpdate fires it again when play
        // is pressed.
        Instructions();
        menuButton.GetComponentInChildren<TMP_Text>().text = configuration.QuitButton;
        playButton.gameObject.SetActive(true);
    }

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
        // EntryStateExit reads usingJitter, so the value at that moment decides whether the bag is
        // filled. AutoRefill lets PopNext keep supplying anchors across every trial.
        if (usingJitter)
        {
            // Fill bag with possible combinations of jitter directions.
            foreach (TextAnchor anchor in Enum.GetValues(typeof(TextAnchor)))
            {
                jitterDirectionBag.Add(anchor);
            }
            jitterDirectionBag.AutoRefill = true;
        }
        // The options panel is only available before the first instructions screen.
        optionsPanel.SetActive(false);
    }

    private void InstructionsStateEnter()
    {
        // Each stage, including the Greeting to MixedPractice self-transition, starts from index
        // -1 with empty trial and response lists and zero practice errors. The scoring counters
        // are not reset here.
        currentTrialIndex = -1;
        practiceErrors = 0;
        trials.Clear();
        responses.Clear();
        jitterDirectionBag.Reset();

        instructionsImagePanel.gameObject.SetActive(false);
        instructionsPanel.SetActive(true);
        menuButton.GetComponentInChildren<TMP_Text>().text = configuration.QuitButton;
        playButton.gameObject.SetActive(true);

        // currentStage picks the screen text and builds the stage's trial list; Greeting builds no
        // trials.
        switch (currentStage)
        {
            case Stage.Greeting:
                title.text = configuration.IntroTitleField;
                instructionsText.text = configuration.IntroWelcome;
                playButton.GetComponentInChildren<Text>().text = configuration.ContinueButton;
                break;
            case Stage.MixedPractice:
                title.text = configuration.PracticeMixedTitle;
                instructionsText.text = configuration.PracticeMixedInstructions;
                instructionsImagePanel.gameObject.SetActive(true);
                playButton.GetComponentInChildren<Text>().text = configuration.PracticeMixedPlayButton;

                // Practice and remedial build the same three sets, each from a different pair of
                // ConstructSet flags, appended in this order.
                trials.AddRange(FlankerSetMaker.ConstructSet(true, false, PRACTICE_ROUNDS_PER_STIM));
                trials.AddRange(FlankerSetMaker.ConstructSet(false, true, PRACTICE_ROUNDS_PER_STIM));
                trials.AddRange(FlankerSetMaker.ConstructSet(true, true, PRACTICE_ROUNDS_PER_STIM));
                break;
            case Stage.MixedRemedial:
                title.text = configuration.PracticeMixedRemedialTitle;
                instructionsText.text = configuration.PracticeMixedRemedialInstructions;

                instructionsImagePanel.gameObject.SetActive(true);
                playButton.GetComponentInChildren<Text>().text = configuration.PracticeMixedRemedialPlayButton;

                trials.AddRange(FlankerSetMaker.ConstructSet(true, false, PRACTICE_ROUNDS_PER_STIM));
                trials.AddRange(FlankerSetMaker.ConstructSet(false, true, PRACTICE_ROUNDS_PER_STIM));
                trials.AddRange(FlankerSetMaker.ConstructSet(true, true, PRACTICE_ROUNDS_PER_STIM));
                break;
            case Stage.MixedAssessment:
                title.text = configuration.AssessmentMixedTitle;
                instructionsText.text = configuration.AssessmentMixedInstructions;
                instructionsImagePanel.gameObject.SetActive(true);
                playButton.GetComponentInChildren<Text>().text = configuration.AssessmentMixedPlayButton;
                // Assigned instead of appended, so the assessment list is exactly what
                // ConstructSet returns for ASSESSMENT_ROUNDS_PER_STIM.
                trials = FlankerSetMaker.ConstructSet(true, true, ASSESSMENT_ROUNDS_PER_STIM);
                break;
            default:
                Debug.LogError("Stage unsupported: " + currentStage.ToString());
                break;
        }
    }

    public void ApplyConfiguration()
    {
        // Called from Start and public, so the options can be reloaded from BatteryManager.
        configuration = BatteryManager.GetConfiguration<ConfigurationOptions>();
    }

    private void InstructionsStateUpdate()
    {
        
        // If it's greeting, the button does not start ITI
        if (currentStage == Stage.Greeting && playButtonClicked)
        {
            currentStage++;
            playButtonClicked = false;
            Instructions();
            return;
        }
        // handle exit
        if (playButtonClicked)
        {
            playButtonClicked = false;
            // Starts the trial loop for the current stage; the first ITI advance moves the index
            // from -1 to 0.
            ITI();
        }
    }

    private void InstructionsStateExit()
    {
        // Hides the instructions and play button before trials start, so play clicks cannot be
        // raised during trials.
        instructionsPanel.SetActive(false);
        menuButton.GetComponentInChildren<TMP_Text>().text = configuration.QuitButton;
        playButton.gameObject.SetActive(false);
    }

    private void ITIStateEnter()
    {
        // Each trial, including the first of a stage, is preceded by itiTime seconds of blank
        // screen.
        endTime = Time.time + itiTime;
    }

    private void ITIStateUpdate()
    {
        // Waits out the inter-trial interval before advancing.
        if (Time.time < endTime)
            return;

        // If the current trial is finished, move on to next one.
        if (++currentTrialIndex < trials.Count)
        {
            // The index was just advanced, so CueAndResponse reads the new trial. When the index
            // reaches trials.Count the stage ends instead.
            CueAndResponse();
        }
        else // Otherwise move on to next stage.
        {
            // Once practice has completed, conditionally move to remedial if user messed up a lot.
            switch (currentStage)
            {
                // Practice goes to remedial only when feedback marked too many errors. Remedial
                // always goes on to assessment, so it happens at most once per run.
                case Stage.MixedPractice:
                    if (tooManyPracticesWrong)
                    {
                        currentStage = Stage.MixedRemedial;
                    }
                    else
                    {
                        currentStage = Stage.MixedAssessment;
                    }
                    break;
                case Stage.MixedRemedial:
                    currentStage = Stage.MixedAssessment;
                    break;
                case Stage.MixedAssessment:
                    currentStage = Stage.MAX;
                    break;
                default:
                    Debug.LogError("Stage unsupported: " + currentStage.ToString());
                    break;
            }
            // Cleared after the choice so remedial errors never force a second remedial round.
            tooManyPracticesWrong = false;

            // leaving states...
            if (currentStage == Stage.MAX)
            {
                // The task panel is hidden on both paths; Done ends the task, and any other stage
                // goes back to Instructions to rebuild trials.
                taskPanel.SetActive(false);
                Done();
            }
            else
            {
                // whack display
                taskPanel.SetActive(false);
                // begin instructions
                Instructions();
            }
        }
    }

    private void ITIStateExit()
    {
    }

    private void CueAndResponseStateEnter()
    {
        // Shown per trial, since the end of a stage hides it.
        taskPanel.SetActive(true);

        if (usingJitter)
        {
            // Each trial takes the next anchor from the bag, moving the stimulus row to a
            // different position in the panel.
            imagePanel.childAlignment = jitterDirectionBag.PopNext();
        }
        imagePanel.gameObject.SetActive(true);
        // Buttons are enabled only while a response is expected; CueAndResponseStateUpdate
        // disables them once a response or timeout is handled.
        leftButton.interactable = true;
        rightButton.interactable = true;
        title.text = "";

        // what are we showing?
        (FlankerSetMaker.TrialType trialType, FlankerSetMaker.Direction direction) = trials[currentTrialIndex];
        // logic to show the correct images.
        if (direction == FlankerSetMaker.Direction.Left)
        {
            switch (currentStimType)
            {
                case StimType.Arrows: target.sprite = leftArrow; ; break;
                // An odd counter draws a cat and an even counter draws a dog; the counter is
                // incremented at the end of this method.
                case StimType.CatsAndDogs: target.sprite = (dogOrCatCounter % 2 == 1) ? leftFacingCat : leftFacingDog; break;
                default: target.sprite = leftArrow; Debug.Log("Unrecognized StimType: " + currentStimType); break;
            }
        }
        else
        {
            switch (currentStimType)
            {
                case StimType.Arrows: target.sprite = rightArrow; break;
                case StimType.CatsAndDogs: target.sprite = (dogOrCatCounter % 2 == 1) ? rightFacingCat : rightFacingDog; break;
                default: target.sprite = rightArrow; Debug.Log("Unrecognized StimType: " + currentStimType); break;
            }
        }

        // Congruent trials copy the target sprite to every distractor. Incongruent trials use the
        // opposite direction with the same animal choice, so only facing differs.
        if (trialType == FlankerSetMaker.TrialType.Congruent)
        {
            foreach (Image distractor in distractors)
            {
                distractor.sprite = target.sprite;
            }
        }
        else // Incongruent
        {
            if (direction == FlankerSetMaker.Direction.Left)
            {
                switch (currentStimType)
                {
                    case StimType.Arrows:
                        foreach (Image distractor in distractors)
                        {
                            distractor.sprite = rightArrow;
                        }
                        break;
                    case StimType.CatsAndDogs:
                        foreach (Image distractor in distractors)
                        {
                            distractor.sprite = (dogOrCatCounter % 2 == 1) ? rightFacingCat : rightFacingDog;
                        }
                        break;
                    default:
                        foreach (Image distractor in distractors)
                        {
                            distractor.sprite = rightArrow;
                        }
                        Debug.Log("Unrecognized StimType: " + currentStimType);
                        break;
                }

            }
            else
            {
                switch (currentStimType)
                {
                    case StimType.Arrows:
                        foreach (Image distractor in distractors)
                        {
                            distractor.sprite = leftArrow;
                        }
                        break;
                    case StimType.CatsAndDogs:
                        foreach (Image distractor in distractors)
                        {
                            distractor.sprite = (dogOrCatCounter % 2 == 1) ? leftFacingCat : leftFacingDog;
                        }
                        break;
                    default:
                        foreach (Image distractor in distractors)
                        {
                            distractor.sprite = leftArrow;
                        }
                        Debug.Log("Unrecognized StimType: " + currentStimType);
                        break;
                }
            }
        }

        // Incremented after drawing, so the next trial switches animal, and ToCatsAndDogsString
        // sees the already-advanced value.
        dogOrCatCounter++;

        // Reaction time uses Epoch.Time, while the cue and response deadlines use Time.time.
        presentationTime = Epoch.Time;
        endCueTime = Time.time + cueTime;
        endTime = Time.time + responseTime;
    }

    private void SetGameModes(StimType flankerMode = StimType.Arrows)
    {
        currentStimType = flankerMode;
    }

    private void CueAndResponseStateUpdate()
    {
        // We want to hide the textures after the presentation time.
        if (Time.time >= endCueTime)
        {
            // Hiding the row does not end the trial; a response is still accepted until endTime.
            imagePanel.gameObject.SetActive(false);
        }
        // If no action is taken by stimout, that means no responses, so we move on to next trial and log an unaltered response.
        if (Time.time >= endTime)
        {
            // On timeout the buttons are disabled and both click flags cleared, so a late click
            // cannot count for the next trial.
            leftButton.interactable = false;
            rightButton.interactable = false;
            leftButtonClicked = false;
            rightButtonClicked = false;
            // Direction.MAX in responses marks no response; in practice it never matches a trial
            // direction, so Feedback counts it as an error.
            responses.Add(FlankerSetMaker.Direction.MAX);
            PostResponseTransition();
            // Logged after the transition call; the ITI trigger only resets endTime, so the
            // current trial index and presentation time are unchanged when scored here.
            LogResponse(FlankerSetMaker.Direction.MAX);
            return;
        }

        // Left is checked before right, so if both flags are set in one frame, left is recorded.
        if (leftButtonClicked)
        {
            leftButton.interactable = false;
            rightButton.interactable = false;
            responses.Add(FlankerSetMaker.Direction.Left);
            LogResponse(FlankerSetMaker.Direction.Left);
            leftButtonClicked = false;
            
            PostResponseTransition();
            imagePanel.gameObject.SetActive(false);
        }
        else if (rightButtonClicked)
        {
            leftButton.interactable = false;
            rightButton.interactable = false;
            responses.Add(FlankerSetMaker.Direction.Right);
            LogResponse(FlankerSetMaker.Direction.Right);
            rightButtonClicked = false;
            
            PostResponseTransition();
            imagePanel.gameObject.SetActive(false);
        }
    }

    private void FeedbackStateEnter()
    {
        // Only practice and remedial trials reach this state, through PostResponseTransition.
        feedbackPanel.SetActive(true);
        // How did we fair?
        if (responses.Count == 0 || responses[responses.Count - 1] != trials[currentTrialIndex].Item2)
        {
            feedbackImage.sprite = feedbackSad;

            // If someone is doing awful at practice, we remedial them.
            if (++practiceErrors > numberOfPermissibleErrors)
            {
                // With three permissible errors, the fourth wrong practice answer raises the flag
                // that ITIStateUpdate reads at stage end.
                tooManyPracticesWrong = true;
            }
        }
        else
        {
            feedbackImage.sprite = feedbackHappy;
        }
        // Feedback stays up for feedbackTime seconds before the next ITI.
        endTime = Time.time + feedbackTime;
    }

    private void FeedbackStateUpdate()
    {
        // Goes back to ITI, which advances to the next trial or ends the stage.
        if (Time.time >= endTime)
            ITI();
    }

    private void FeedbackStateExit()
    {
        // Hidden on exit, so the panel shows only during feedback.
        feedbackPanel.SetActive(false);
    }

    private void DoneStateEnter()
    {
        // Compute stats
        double congruentAccuracy = Accuracy(congruentHits, congruentHits + congruentMisses + congruentNoResponses);
        // Each accuracy uses hits over hits plus misses plus no-responses for its grouping, and
        // each average covers hit reaction times only, all from assessment trials.
        double congruentHitAverage = SafeAverage(congruentHitReactionTimes);
        double incongruentAccuracy = Accuracy(incongruentHits, incongruentHits + incongruentMisses + incongruentNoResponses);
        double incongruentHitAverage = SafeAverage(incongruentHitReactionTimes);
        double switchAccuracy = Accuracy(switchHits, switchHits + switchMisses + switchNoResponses);
        double switchHitAverage = SafeAverage(switchHitReactionTimes);
        double nonSwitchAccuracy = Accuracy(nonSwitchHits, nonSwitchHits + nonSwitchMisses + nonSwitchNoResponses);
        double nonSwitchHitAverage = SafeAverage(nonswitchHitReactionTimes);
        double totalAccuracy = Accuracy(totalHits, totalHits + totalMisses + totalNoResponses);
        double totalAverage = SafeAverage(allHitReactionTimes);

        // Log summary
        LogManager.GetBatteryLog().LogJsonObject("Flanker", startTime, new JsonObject
        {
            {"Parameters", baseStageInfo.Serialize()},
            {"CongruentHits", congruentHits },
            {"CongruentMisses", congruentMisses },
            {"CongruentNoResponses", congruentNoResponses },
            {"CongruentHitAccuracy", congruentAccuracy },
            {"CongruentHitAverageReactionTime", congruentHitAverage },
            {"IncongruentHits", incongruentHits },
            {"IncongruentMisses", incongruentMisses },
            {"IncongruentNoResponses", incongruentNoResponses },
            {"IncongruentHitAccuracy", incongruentAccuracy },
            {"IncongruentHitAverageReactionTime", incongruentHitAverage },
            {"SwitchHits", switchHits },
            {"SwitchMisses", switchMisses },
            {"SwitchNoResponses", switchNoResponses },
            {"SwitchHitAccuracy", switchAccuracy },
            {"SwitchHitAverageReactionTime", switchHitAverage },
            {"NonSwitchHits", nonSwitchHits },
            {"NonSwitchMisses", nonSwitchMisses },
            {"NonSwitchNoResponses", nonSwitchNoResponses },
            {"NonSwitchHitAccuracy", nonSwitchAccuracy },
            {"NonSwitchHitAverageReactionTime", nonSwitchHitAverage },
            {"TotalHits", totalHits },
            {"TotalMisses", totalMisses },
            {"TotalNoResponses", totalNoResponses },
            {"TotalHitAccuracy", totalAccuracy },
            {"TotalHitAverageReactionTime", totalAverage }
        });

        // Writes the End event to the trial log before the battery moves on.
        FinishTask();
        // skipEnd skips the done panel and advances the battery at once; otherwise the menu button
        // becomes the way to continue.
        if (skipEnd)
        {
            BatteryManager.AdvanceBatteryStage();
        }
        else 
        {
            donePanel.SetActive(true);
            menuButton.GetComponentInChildren<TMP_Text>().text = configuration.ContinueButton;
            // finish menu button
            menuButton.gameObject.SetActive(true);
        }
    }

    private void DoneStateUpdate()
    {

    }

    private void DoneStateExit()
    {

    }

    private StateMachine<StateBool, StateTrigger> ConstructStateMachine()
    {
        // All transitions are trigger-driven, so states change only when a state method fires a
        // trigger.
        var fsm = new StateMachine<StateBool, StateTrigger>(stateMachineVerbosity);
        
        // states
        var entryState = new UpdatingLambdaState(entryStateName, EntryStateEnter, EntryStateExit, EntryStateUpdate);
        var instructionsState = new UpdatingLambdaState(instructionsStateName, InstructionsStateEnter, InstructionsStateExit, InstructionsStateUpdate);
        var itiState = new UpdatingLambdaState(itiStateName, ITIStateEnter, ITIStateExit, ITIStateUpdate);
        var feedbackState = new UpdatingLambdaState(feedbackStateName, FeedbackStateEnter, FeedbackStateExit, FeedbackStateUpdate);
        // CueAndResponse has no exit action; its update hides the row and disables the buttons
        // itself.
        var cueAndResponseState = new UpdatingLambdaState(cueAndResponseStateName, CueAndResponseStateEnter, null, CueAndResponseStateUpdate);
        var doneState = new UpdatingLambdaState(doneStateName, DoneStateEnter, DoneStateExit, DoneStateUpdate);

        // entry to instructions
        fsm.AddEntryState(entryState);
        fsm.AddState(instructionsState);
        fsm.AddState(itiState);
        fsm.AddState(feedbackState);
        fsm.AddState(cueAndResponseState);
        fsm.AddState(doneState);

        // trigger transitions        
        // entry --> instructions is immediate
        fsm.AddTransition(entryState, instructionsState, fsm.CreateTriggerCondition(StateTrigger.Instructions));
        // instructions --> same is immediate
        fsm.AddTransition(instructionsState, instructionsState, fsm.CreateTriggerCondition(StateTrigger.Instructions));
        // instructions --> iti is immediate
        fsm.AddTransition(instructionsState, itiState, fsm.CreateTriggerCondition(StateTrigger.ITI));

        // iti --> CueAndResonse is immediate
        fsm.AddTransition(itiState, cueAndResponseState, fsm.CreateTriggerCondition(StateTrigger.CueAndResponse));

        // Cue and Response --> Feedback
        fsm.AddTransition(cueAndResponseState, feedbackState, fsm.CreateTriggerCondition(StateTrigger.Feedback));

        // Feedback --> ITI
        fsm.AddTransition(feedbackState, itiState, fsm.CreateTriggerCondition(StateTrigger.ITI));

        // Cue and Respoonse Immediate ITI (NON Practice)
        fsm.AddTransition(cueAndResponseState, itiState, fsm.CreateTriggerCondition(StateTrigger.ITI));

        // iti --> instructions. will happen if we had another stage after this one within the same task
        fsm.AddTransition(itiState, instructionsState, fsm.CreateTriggerCondition(StateTrigger.Instructions));

        // iti --> Done

        fsm.AddTransition(itiState, doneState, fsm.CreateTriggerCondition(StateTrigger.Done));

        // The returned machine is stored by Start, which starts it.
        return fsm;
    }

    #endregion
    
    #region GameObject Game Logic
    /// <summary>
    /// Stage order is relied on: InstructionsStateUpdate uses currentStage++ to go from Greeting to
    /// MixedPractice, and MAX marks that the task is complete.
    /// </summary>
    public enum Stage
    {
        Greeting, MixedPractice, MixedRemedial, MixedAssessment, MAX
    }

    /// <summary>
    /// CatsDogs is an alias with the same value as CatsAndDogs.
    /// </summary>
    public enum StimType
    {
        Arrows, CatsAndDogs, MAX, CatsDogs = CatsAndDogs
    }

    #endregion
    #region Base Battery Methods

    private void FinishTask()
    {
        // Marks the end of the per-trial log opened in BeginTask.
        trialLog.LogJsonObject(new JsonObject
        {
            { "Event", "End"},
            { "Time", Epoch.Time }
        });
    }

    private void SetParameters(FlankerStageInfo flankParams)
    {
        SetGameModes(flankParams.StimType);
        // CueTime is narrowed to float to match Time.time.
        cueTime = (float)flankParams.CueTime;
        ASSESSMENT_ROUNDS_PER_STIM = flankParams.AssessmentRoundsPerStim;
        usingJitter = flankParams.UsingJitter;
        skipEnd = flankParams.SkipEndScreen;
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
        // Drops the reference to the per-trial log when the panel loses focus.
        trialLog = null;
    }

    #endregion
    #region Parameters

    /// <summary>
    /// Each StringFieldDisplay entry gives a key, a label and default text, and each property below
    /// is bound to one of these keys through DisplayInputField.
    /// </summary>
    [PropertyChoiceTitle("Flanker Options", "FlankerOptions")]
    [StringFieldDisplay("IntroTitleField", "Intro Title Field", "Flanker")]
    [StringFieldDisplay("IntroWelcome", "Intro Welcome", "Welcome to Flanker! Please press Continue to learn how to play.")]
    [StringFieldDisplay("ContinueButton", "Continue Button", "Continue")]
    [StringFieldDisplay("QuitButton", "Quit Button", "Quit")]
    [StringFieldDisplay("PracticeMixedTitle", "Practice Mixed Title", "Practice")]
    [StringFieldDisplay("PracticeMixedInstructions", "Practice Mixed Instructions", "Tap on the button that corresponds to the direction of the middle arrow. Try to answer before the arrows go away!")]
    [StringFieldDisplay("PracticeMixedPlayButton", "Practice Mixed Play Button", "Practice")]
    [StringFieldDisplay("PracticeMixedRemedialTitle", "Practice Mixed Remedial Title", "Practice")]
    [StringFieldDisplay("PracticeMixedRemedialInstructions", "Practice Mixed Remedial Instructions", "It looks like you got some wrong. Remember: tap on the button that corresponds to the direction of the middle arrow. Try to answer before the arrows go away!")]
    [StringFieldDisplay("PracticeMixedRemedialPlayButton", "Practice Mixed Remedial Play Button", "Try Again")]
    [StringFieldDisplay("AssessmentMixedTitle", "Assessment Mixed Title", "")]
    [StringFieldDisplay("AssessmentMixedInstructions", "Assessment Mixed Instructions", "Now you will play the task for real. Remember: tap on the button that corresponds to the direction of the middle arrow. Try to answer before the arrows go away!")]
    [StringFieldDisplay("AssessmentMixedPlayButton", "Assessment Mixed Play Button", "Play")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        // Name under which this configuration is associated with the Flanker battery stage.
        public string BatteryStageName => "Flanker";
        [DisplayInputField("IntroTitleField")]
        public string IntroTitleField { get; set; }
        [DisplayInputField("IntroWelcome")]
        public string IntroWelcome { get; set; }
        [DisplayInputField("QuitButton")]
        public string QuitButton { get; set; }
        [DisplayInputField("ContinueButton")]
        public string ContinueButton { get; set; }
        [DisplayInputField("PracticeMixedTitle")]
        public string PracticeMixedTitle { get; set; }
        [DisplayInputField("PracticeMixedInstructions")]
        public string PracticeMixedInstructions { get; set; }
        [DisplayInputField("PracticeMixedPlayButton")]
        public string PracticeMixedPlayButton { get; set; }
        [DisplayInputField("PracticeMixedRemedialTitle")]
        public string PracticeMixedRemedialTitle { get; set; }
        [DisplayInputField("PracticeMixedRemedialInstructions")]
        public string PracticeMixedRemedialInstructions { get; set; }
        [DisplayInputField("PracticeMixedRemedialPlayButton")]
        public string PracticeMixedRemedialPlayButton { get; set; }
        [DisplayInputField("AssessmentMixedTitle")]
        public string AssessmentMixedTitle { get; set; }
        [DisplayInputField("AssessmentMixedInstructions")]
        public string AssessmentMixedInstructions { get; set; }
        [DisplayInputField("AssessmentMixedPlayButton")]
        public string AssessmentMixedPlayButton { get; set; }
    }
    #endregion
}
