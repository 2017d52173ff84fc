/*
 * Runs a timed cancellation task: rows of D2Button stimuli are shown and the participant taps the
 * targets, with a state machine built in Awake and moved forward by triggers. BeginTask must be
 * called first: it stores the stage settings, creates the action and trial logs, copies the block
 * counts and row time, then calls Play to leave the current state. Taps arrive through
 * OnPointerClick, which raycasts to find the button under the pointer and sends it to practice
 * marking (guidance messages, error counting, a tap hint) or to assessment marking. The Next
 * button or a timeout ends a row through Next, which clears the row and, after a one-second blank,
 * either settles the practice outcome or asks for another assessment row. EndAssessment counts
 * down blocks and can restart the machine, and FinishTask writes the closing log entries and
 * releases both logs.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.StateMachine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using RALNOFEN.UI.Panels;
using RALNOFEN.Utility;
using RALNOFEN.Scripting;
using Stimuli;
using LightJson;
using static Stimuli.CancellationTaskStageInfo;

public partial class D2Engine : ModePanel, IPointerClickHandler
{
    [Header("Debugging")]
    [SerializeField] bool stateMachineVerbosity;

    [Header("Engine References")]
    [SerializeField] D2StimulusSet stimulusSet;
    [SerializeField] D2TrialBuilder trialBuilder;

    [Header("Task Behavior")]
    [SerializeField] StimSet stimSet;
    [Header("UI References")]
    [SerializeField] Canvas canvas;
    [SerializeField] GameObject assessmentPanel;
    [SerializeField] GameObject overlayPanel;
    [SerializeField] GameObject statsTextArea;
    [SerializeField] GameObject gameModePanel;
    [Header("Instructional Elements")]
    [SerializeField] GameObject statsPanel;
    [SerializeField] GameObject practiceMessage;
    [SerializeField] Text statsTitleField;
    [SerializeField] Font textFont;
    [Header("Flow Buttons")]
    [SerializeField] Button nextButton;
    [SerializeField] Button playButton;
    [SerializeField] Button menuButton;
    [SerializeField] Button hiddenMenuButton;
    [Header("Tutorial Animations")]
    [SerializeField] TutorialAnimationController tutorialTapAnim;
    [SerializeField] AnimationClip dogTutorial;
    [SerializeField] AnimationClip monkeyTutorial;
    [SerializeField] AnimationClip mixedTutorial;
    [SerializeField] AnimationClip letterTutorial;
    [Header("Feedback")]
    [SerializeField] Image blankIcon;
    [SerializeField] Image smileyFace;
    [SerializeField] Image sadFace;
    [Header("Assessment Timers")]
    [SerializeField] AssessmentTimer screenBlankTimer;
    [SerializeField] AssessmentTimer sequentialRevealTimer;
    [SerializeField] AssessmentTimer sequentialRevealCheckmarkTimer;
    [SerializeField] AssessmentTimer endBufferTimer;
    [SerializeField] AssessmentTimer shortTimer;
    [SerializeField] AssessmentTimer longTimer;
    [Header("Prefabs")]
    [SerializeField] Button clickableInstructionButton;
    [SerializeField] D2Button cancellationButton;
    [SerializeField] GameObject floatingScreenTapper;
    /// <summary>
    /// Tap-hint instance; MarkPractice and Next destroy it and clear tapperActive together, so that
    /// a new hint can be created later.
    /// </summary>
    GameObject tempTapper;
    /// <summary>
    /// If this is set when Play runs, it is destroyed, and the instructions-disabled shortcut in
    /// Play is not taken.
    /// </summary>
    Button currentInstructionButton;
    Text hiddenTextField;

    double assessmentStartTime; //so far not sent
    /// <summary>
    /// Written into every action record by LogAction.
    /// </summary>
    int row;

    #region  Log Results Variables
    #region Variables we don't need to log directly but help to calculate logged variables
    /// <summary>
    /// Main assessment tallies; ConcentrationPerformance and TotalPerformance are derived from the
    /// hits, misses and false alarms.
    /// </summary>
    int mainAssessmentHits;
    int mainAssessmentMisses;
    int mainAssessmentFalseAlarms;
    int mainAssessmentCorrectRejections;

    /// <summary>
    /// perfectMainAssessmentRows is counted in Next, and both values are shown by the hidden stats
    /// menu.
    /// </summary>
    int perfectMainAssessmentRows;
    int totalMainAssessmentRows;

    /// <summary>
    /// Practice errors in the current row, raised by wrong taps and by pressing Next while targets
    /// remain; HandlePracticeNextClick turns any nonzero value into one imperfect row.
    /// </summary>
    int rowErrors;
    int imperfectRows;
    #endregion

    #region Things we log
    int trialNumber;
    int hiddenMenuCnt;

    /// <summary>
    /// lastGlyph and previousGlyph hold the highest glyph index reached and the one before it;
    /// ConfirmCoordinate uses them to limit how far back a selection may go, and MarkPractice
    /// compares taps against lastGlyph.
    /// </summary>
    int lastGlyph;
    int previousGlyph;
    public int lastSelectionPosition; //so far not sent
    public double lastSelectionTimeorStartOfRow; //so far not sent

    int assessmentNumItems; //Cannot set this because the experimenter can end the task before all rows are completed.
    int assessmentHits;
    int assessmentMisses;
    int assessmentCorrectRejections;
    int assessmentFalseAlarms;
    int assessmentNumRows;
    #endregion
    #endregion

    private RALNOFEN.StateMachine.StateMachine<D2StateEnums.StateBool, D2StateEnums.StateTrigger> d2stateMachine;
    public Dictionary<D2StimulusSet.D2Stim, UnityEngine.Sprite> d2StimSpritePairs;

    float fullAssessmentTimeLimit;
    public CancellationTaskStageInfo baseStageInfo;
    GlobalRuntimeContext scriptContext;
    /// <summary>
    /// Remaining block counts, copied from the stage settings in BeginTask and decremented as
    /// blocks finish; they decide whether practice repeats and whether another assessment block
    /// restarts.
    /// </summary>
    int practiceBlockAmount;
    int singleBlockAmount;
    int mixedBlockAmount;

    //CSV Log
    public GeneralPartLog eventLog;
    public GeneralPartLog trialLog;

    #region State Names
    /// <summary>
    /// State names are the values CurrentState.Name is compared against. Play also checks the text
    /// of smileyMonkeyState2Name written as a literal, so renaming that constant alone leaves that
    /// check unchanged.
    /// </summary>
    public const string titleStateName = "Title";
    public const string initStateName = "Init";
    public const string explanationStateName = "Explanation";
    public const string dogInstructionStateName = "Dog Instructions";

    public const string dogRemedialInstructionStateName = "Dog Remedial Instructions";
    public const string dogPracticeStateName = "Dog Practice";
    public const string dogPreAssessmentInstructionStateName = "Dog Pre-Assessment Instructions";
    public const string dogAssessmentStateName = "Dog Assessment";

    public const string monkeyInstructionStateName = "Monkey Instructions";
    public const string monkeyRemedialInstructionStateName = "Monkey Remedial Instructions";
    public const string monkeyPracticeStateName = "Monkey Practice";
    public const string monkeyPreAssessmentInstructionStateName = "Monkey Pre-Assessment Instructions";
    public const string monkeyAssessmentStateName = "Monkey Assessment";

    public const string mixedInstructionStateName = "Mixed Instructions";
    public const string mixedRemedialInstructionStateName = "Mixed Remedial Instructions";
    public const string mixedPracticeStateName = "Mixed Practice";
    public const string mixedPreAssessmentInstructionStateName = "Mixed Pre-Assessment Instructions";
    public const string mixedAssessmentStateName = "Mixed Assessment";

    public const string letterExplanationStateName = "Letter Explanation";
    public const string letterInstructionStateName = "Letter Instructions";
    public const string letterRemedialInstructionStateName = "Letter Remedial Instructions";
    public const string letterPracticeStateName = "Letter Practice";
    public const string letterPreAssessmentInstructionStateName = "Letter Pre-Assessment Instructions";
    public const string letterAssessmentStateName = "Letter Assessment";

    public const string doneStateName = "Done";

    public const string smileyDogStateName = "Smiley Dog";
    public const string smileyDogState2Name = "Smiley Dog2";
    public const string sadDogStateName = "Sad Dog";

    public const string smileymonkeyStateName = "Smiley monkey";
    public const string smileyMonkeyState2Name = "Smiley monkey2";
    public const string sadmonkeyStateName = "Sad monkey";

    public const string smileyMixedStateName = "Smiley Mixed";
    public const string smileyMixedState2Name = "Smiley Mixed2";
    public const string sadMixedStateName = "Sad Mixed";

    public const string smileyLetterStateName = "Smiley Letter";
    public const string smileyLetterState2Name = "Smiley Letter2";
    public const string sadLetterStateName = "Sad Letter";
    #endregion
    const float INTENDED_SCREEN_HEIGHT = 1536f;
    /// <summary>
    /// Once trialNumber reaches this count, HandlePracticeNextClick ends the practice block instead
    /// of asking for another row.
    /// </summary>
    const int PRACTICE_TRIALS = 2;

    #region Stims and Glyph Lists
    public List<string> NonTargets
    {
        get;
        private set;
    }
    /// <summary>
    /// Practice and row checks look only at index 0, so the current row must sit there, and the
    /// list must hold a row whenever FindNextTarget or CurrentRowPerfect runs.
    /// </summary>
    public List<List<D2Button>> D2Buttons
    {
        get;
        private set;
    }

    public Sprite DogTarget
    {
        get
        {
            // Each sprite property is a lookup in d2StimSpritePairs. It can only be read after
            // Awake has filled the dictionary, and a key missing from the set raises
            // KeyNotFoundException.
            return d2StimSpritePairs[D2StimulusSet.D2Stim.DogTarget];
        }
    }
    public Sprite MonkeyTarget {
        get
        {
            return d2StimSpritePairs[D2StimulusSet.D2Stim.MonkeyTarget];
        }
    }
    public Sprite DogDistractor1
    {
        get
        {
            return d2StimSpritePairs[D2StimulusSet.D2Stim.DogDistractor1];
        }
    }
    public Sprite DogDistractor2
    {
        get
        {
            return d2StimSpritePairs[D2StimulusSet.D2Stim.DogDistractor2];
        }
    }
    public Sprite DogDistractor3
    {
        get
        {
            return d2StimSpritePairs[D2StimulusSet.D2Stim.DogDistractor3];
        }
    }
    public Sprite MonkeyDistractor1
    {
        get
        {
            return d2StimSpritePairs[D2StimulusSet.D2Stim.MonkeyDistractor1];
        }
    }
    public Sprite MonkeyDistractor2
    {
        get
        {
            return d2StimSpritePairs[D2StimulusSet.D2Stim.MonkeyDistractor2];
        }
    }
    public Sprite MonkeyDistractor3
    {
        get
        {
            return d2StimSpritePairs[D2StimulusSet.D2Stim.MonkeyDistractor3];
        }
    }
    #endregion

    #region Public read-only
    public State CurrentState
    {
        get
        {
            return d2stateMachine.CurrentState;
        }
    }
    public StimulusType CurrentStimulusType
    {
        get;
        private set;
    }
    /// <summary>
    /// Chooses between practice and assessment handling in OnPointerClick and Next.
    /// </summary>
    private bool InPracticeState
    {
        get;
        set;
    }
    public float AvgRowsPerPractice
    {
        get
        {
            // One second is added to each row's time before dividing: a 60 s limit with 9 s per
            // row gives 60 / 10 = 6 rows.
            return singleAssessmentTimeLimit / (timePerRow + 1);
        }

    }
    #endregion

    #region Tutorial Animation Times
    float DogTutorialTime
    {
        get
        {
            // AnimationClip.length is measured in seconds, as are the other tutorial times.
            return dogTutorial.length;
        }
    }
    float MonkeyTutorialTime
    {
        get
        {
            return monkeyTutorial.length;
        }
    }
    float MixedTutorialTime
    {
        get
        {
            return mixedTutorial.length;
        }
    }
    float LetterTutorialTime
    {
        get
        {
            return letterTutorial.length;
        }
    }
    #endregion

    /// <summary>
    /// Set in Next when an assessment row is perfect. Next clears it again at once in mixed and
    /// letter assessment, so it stays set only in monkey assessment.
    /// </summary>
    bool lastRowPerfect;
    /// <summary>
    /// True while the remedial practice route is in use; on the next row with trialNumber 0, that
    /// stimulus type's practice is flagged done and this flag is cleared.
    /// </summary>
    bool remedial;
    bool dogsPracticeDone;
    bool monkeysPracticeDone;
    bool mixedPracticeDone;
    bool letterPracticeDone;
    /// <summary>
    /// Stops MarkPractice from creating a second tap hint while one is showing.
    /// </summary>
    bool tapperActive;

    float ConcentrationPerformance
    {
        get
        {
            // Hits minus false alarms, e.g. 40 hits and 3 false alarms give 37.
            return mainAssessmentHits - mainAssessmentFalseAlarms;
        }
    }

    float TotalPerformance
    {
        get
        {
            // Each counted row adds 8, minus every miss and false alarm: 10 rows with 3 misses and
            // 2 false alarms give 80 - 5 = 75.
            return (totalMainAssessmentRows * 8) - (mainAssessmentMisses + mainAssessmentFalseAlarms);
        }
    }

    /// <summary>
    /// Whether the glyph at lastGlyph is currently marked; a step back below lastGlyph is refused
    /// while this is true.
    /// </summary>
    bool lastMarked;

    #region Functions
    /// <summary>
    /// The sprite dictionary is filled before the state machine starts, because any state entered
    /// on Start that reads a sprite property depends on it; the flow buttons are wired and the
    /// hidden menu button hidden beforehand.
    /// </summary>
    void Awake()
    {
        d2StimSpritePairs = stimulusSet.InitializeStimSpritePairs();
        playButton.onClick.AddListener(Play);
        nextButton.onClick.AddListener(NextButtonClick);
        hiddenMenuButton.onClick.AddListener(ShowHiddenMenu);
        hiddenMenuButton.gameObject.SetActive(false);

        d2stateMachine = ConstructStateMachine();
        d2stateMachine.Start();
    }

    void Update()
    {
    }

    /// <summary>
    /// Moves the state machine out of its current state, removes any instruction button, and stamps
    /// assessmentStartTime.
    /// </summary>
    public void Play()
    {
        tutorialTapAnim.StartInactiveState();

        statsPanel.gameObject.SetActive(false);
        gameModePanel.SetActive(false);

        // From the second monkey smiley state or the explanation state, a monkeys-only set takes
        // its own branch of the machine; every other case uses the plain NextState trigger.
        if (d2stateMachine.CurrentState.Name == "Smiley monkey2" && stimSet == StimSet.MonkeysOnly)
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextMonkeysOnlyState);
        }
        else if (d2stateMachine.CurrentState.Name == explanationStateName && stimSet == StimSet.MonkeysOnly)
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextMonkeysOnlyState);
        }
        else
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
        }

        // If there is no instruction button and instructions are disabled, a second NextState
        // fires at once for the three handled sets, so Play moves two states in one call; any
        // other set only logs an error.
        if(currentInstructionButton != null)             
        {
            Destroy(currentInstructionButton.gameObject);
        }
        else if(baseStageInfo.EnableInstructions == false)
        {
            switch (stimSet)
            {
                case StimSet.MonkeysOnly:
                    d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
                    break;
                case StimSet.Letters:
                    d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
                    break;
                case StimSet.DogsAndMonkeys:
                    d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
                    break;
                default:
                    Debug.LogError("Invalid Stim set");
                    break;
            }
        }

        assessmentStartTime = Epoch.Time;
    }

    /// <summary>
    /// Entry point for a stage. ApplyConfiguration runs before the logs are created, and Play runs
    /// last, after the block counts and timePerRow are copied, so the first transition sees this
    /// stage's values.
    /// </summary>
    public void BeginTask(CancellationTaskStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
    {
        this.baseStageInfo = baseStageInfo;
        this.scriptContext = scriptContext;

        ApplyConfiguration();

        // Both logs receive the same header data and the same start record; eventLog is also
        // passed to D2Button.ToggleState and used by LogAction.
        this.eventLog = LogManager.CreateGeneralLog("CancellationLogAction", baseStageInfo.Serialize(), scriptContext.Serialize());
        this.trialLog = LogManager.CreateGeneralLog("CancellationLog", baseStageInfo.Serialize(), scriptContext.Serialize());
        SetGameModes(baseStageInfo.StimSet);

        JsonObject stageSettings = new JsonObject();
        stageSettings.Add("Event", "Start");
        stageSettings.Add("Time", Epoch.Time);
        stageSettings.Add("stimSet", stimSet.ToString());
        stageSettings.Add("parameters", baseStageInfo.Serialize());

        eventLog.LogJsonObject(stageSettings);
        trialLog.LogJsonObject(stageSettings);

        practiceBlockAmount = baseStageInfo.PracticeBlockAmount;
        singleBlockAmount = baseStageInfo.SingleBlockAmount;
        mixedBlockAmount = baseStageInfo.MixedBlockAmount;
        timePerRow = (float)baseStageInfo.TimePerRow;

        Play();
    }

    /// <summary>
    /// The null-conditional calls mean that a repeated call, or a call before BeginTask, writes no
    /// end records; both log fields are cleared afterwards.
    /// </summary>
    public void FinishTask()
    {
        JsonObject stageEnd = new JsonObject();
        stageEnd.Add("Event", "End");
        stageEnd.Add("Time", Epoch.Time);

        eventLog?.LogJsonObject(stageEnd);
        trialLog?.LogJsonObject(stageEnd);

        eventLog = null;
        trialLog = null;
    }

    public CancellationTaskStageInfo GetBaseStageInfo()
    {
        return baseStageInfo;
    }

    public StimSet GetStimSet()
    {
        return stimSet;
    }

    ConfigurationOptions configuration;
    public ConfigurationOptions Configuration
    {
        get
        {
            return configuration;
        }
    }

    #region Marking Stim
    /// <summary>
    /// Clears this pointer's highlight slot so HighlightLetter refills it from a fresh raycast. The
    /// button found is handled by the practice or assessment rules and then unhighlighted; a tap
    /// that hits no tagged button does nothing.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        highlightedLetters[eventData.pointerId] = null;
        HighlightLetter(eventData.pointerId);
        if (InPracticeState)
        {
            if (highlightedLetters[eventData.pointerId] != null)
            {
                D2Button button = highlightedLetters[eventData.pointerId].GetComponent<D2Button>();
                MarkPractice(button);
            }

        }
        else
        {
            if (highlightedLetters[eventData.pointerId] != null)
            {
                MarkAssessment(highlightedLetters[eventData.pointerId].GetComponent<D2Button>());
            }

        }
        if (highlightedLetters[eventData.pointerId] != null)
        {
            highlightedLetters[eventData.pointerId].GetComponent<D2Button>().Highlighted = false;
        }

    }

    /// <summary>
    /// Raycasts the UI at Input.mousePosition, not at a position tied to the given id, and takes
    /// the first hit tagged CancellationButton in the raycaster's result order. The highlight moves
    /// from the old button to the new one and the slot is updated; if the slot already holds that
    /// object, nothing changes.
    /// </summary>
    public void HighlightLetter(int id)
    {
        PointerEventData eventData = new PointerEventData(null);    //Dummy null
        Vector3[] v = new Vector3[4];
        if (D2Buttons.Count > 0)
        {
            D2Buttons[0][0].GetComponent<RectTransform>().GetWorldCorners(v);
        }
        Vector2 inputPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        eventData.position = inputPos;

        GameObject newHoveringOver = null;

        // Uses the GraphicRaycaster on a parent, so only UI graphics that raycaster can hit are
        // found.
        var uiRaycaster = GetComponentInParent<GraphicRaycaster>();
        List<RaycastResult> uiRaycastResults = new List<RaycastResult>();
        uiRaycaster.Raycast(eventData, uiRaycastResults);

        for (int i = 0; i < uiRaycastResults.Count; i++)
        {
            var go = uiRaycastResults[i];

            if (go.gameObject.CompareTag("CancellationButton"))
            {
                newHoveringOver = go.gameObject;
                break;
            }
        }

        if (highlightedLetters[id] == newHoveringOver)
        {
            //no change
            return;
        }

        if (highlightedLetters[id] != null)
        {
            highlightedLetters[id].GetComponent<D2Button>().Highlighted = false;
        }

        if (newHoveringOver != null)
        {
            newHoveringOver.GetComponent<D2Button>().Highlighted = true;
        }

        highlightedLetters[id] = newHoveringOver;
    }

    /// <summary>
    /// Checks the tap against the leftmost unmarked target of the row and takes the first matching
    /// case: the expected target itself, a CompareTo result of 1 against it, an already-marked
    /// button, a glyph before lastGlyph, or anything else. That last case counts an error but still
    /// marks the button and shows its checkmark and feedback.
    /// </summary>
    void MarkPractice(D2Button button)
    {
        D2Button target = FindNextTarget();

        if (target != null && button.CompareTo(target) == 0) //clicked correct target
        {
            button.ToggleState(eventLog, stimSet);
            button.ShowFeedback(true);

            Destroy(tempTapper);
            tapperActive = false;
            practiceMessage.SetActive(false);
        }
        else if (target != null && button.CompareTo(target) == 1) //clicked incorrect target
        {
            // A wrong tap adds to rowErrors, and if no hint is showing the tap hint is pointed at
            // the expected target.
            rowErrors++;
            if (tapperActive == false)
            {
                ScreenTapObject(FindNextTarget().gameObject); //find next target wont be null here
            }

            Text instructionText = practiceMessage.GetComponent<Text>();
            switch (CurrentStimulusType)
            {
                case StimulusType.Dog:
                    instructionText.text = configuration.PracticeWrongDog;
                    break;
                case StimulusType.Monkey:
                    instructionText.text = configuration.PracticeWrongMonkey;
                    break;
                case StimulusType.Mixed:
                    instructionText.text = configuration.PracticeWrongMixed;
                    break;
                case StimulusType.Letter:
                    instructionText.text = configuration.PracticeWrongLetter;
                    break;
                default:
                    Debug.Log($"Unexpected CurrentStimulusType, {CurrentStimulusType}");
                    break;
            }
            // Text shrinks to fit but never grows past the instruction font size.
            instructionText.resizeTextForBestFit = true;
            instructionText.resizeTextMaxSize = instructionsFontSize;


            practiceMessage.gameObject.SetActive(true);
        }else if (button.GetState() == D2Button.State.Marked) //clicked previously marked button
        {
            Text instructionText = practiceMessage.GetComponent<Text>();
            instructionText.text = configuration.PracticeEraseMarkedMessage;

            practiceMessage.gameObject.SetActive(true);
        }
        else if (button.CompareToLastGlyph(lastGlyph) == -1) //clicked glyph numbered less than last glyph number
        {
            Text instructionText = practiceMessage.GetComponent<Text>();
            instructionText.text = configuration.PracticeEraseMessage;

            practiceMessage.gameObject.SetActive(true);
        }
        else //clicked everything else (should be distractors)
        {
            rowErrors++;
            button.ToggleState(eventLog, stimSet);
            button.ShowCheckmark(true);
            button.ShowFeedback(true);

            Text instructionText = practiceMessage.GetComponent<Text>();
            switch (CurrentStimulusType)
            {
                case StimulusType.Dog:
                    instructionText.text = configuration.PracticeDogsInstruction;
                    break;
                case StimulusType.Monkey:
                    instructionText.text = configuration.PracticeMonkeysInstruction;
                    break;
                case StimulusType.Mixed:
                    instructionText.text = configuration.PracticeMixedInstruction;
                    break;
                case StimulusType.Letter:
                    instructionText.text = configuration.PracticeLettersInstruction;
                    break;
                default:
                    Debug.Log($"Unexpected CurrentStimulusType, {CurrentStimulusType}");
                    break;
            }
            instructionText.resizeTextForBestFit = true;
            instructionText.resizeTextMaxSize = instructionsFontSize;

            practiceMessage.SetActive(true);

            if (target!=null)
            {
                target.SetTarget();
            }
        }

        // Only in dog practice does a finished row prompt the user to press Next, with the tap
        // hint moved onto the Next button.
        if (FindNextTarget() == null && d2stateMachine.CurrentState.Name == dogPracticeStateName)
        {
            Text instructionText = practiceMessage.GetComponent<Text>();
            instructionText.text = configuration.PracticeContinueInstruction;
            instructionText.resizeTextForBestFit = true;
            instructionText.resizeTextMaxSize = instructionsFontSize;

            practiceMessage.SetActive(true);
            if (tapperActive == false) { ScreenTapObject(nextButton.gameObject); }
        }
    }

    /// <summary>
    /// Assessment taps only ever mark: a button that is already marked is ignored, and the
    /// checkmark appears only if ToggleState left the button marked.
    /// </summary>
    void MarkAssessment(D2Button button)
    {
        if (button.GetState() != D2Button.State.Marked)
        {
            button.ToggleState(eventLog, stimSet);
            if (button.GetState() == D2Button.State.Marked)
            {
                button.ShowCheckmark(true);
            }
        }
    }
    #endregion

    /// <summary>
    /// Returns the leftmost target in row 0 that is not yet marked, or null once every target there
    /// is marked.
    /// </summary>
    D2Button FindNextTarget()
    {
        for (int i = 0; i < D2Buttons[0].Count; i++)
        {
            if (D2Buttons[0][i].IsTarget() && D2Buttons[0][i].GetState() != D2Button.State.Marked)
            {
                return D2Buttons[0][i];
            }
        }
        return null;
    }

    //if all possible targets are marked and all none targets are not market return true
    bool CurrentRowPerfect()
    {
        // A row is perfect when, for every button, being a target matches being marked. With
        // targets at positions 2 and 5, marking just those two passes and marking a third button
        // fails; a row with no buttons counts as perfect.
        for(int i = 0; i < D2Buttons[0].Count; i++)
        {
            if (D2Buttons[0][i].IsTarget() != (D2Buttons[0][i].GetState() == D2Button.State.Marked))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Accepts a selection that moves forward, repeats the latest glyph, or steps back no further
    /// than previousGlyph after the latest glyph was unmarked. Trace from lastGlyph 5,
    /// previousGlyph 3: glyph 7 is accepted (previous 5, last 7, lastMarked true); glyph 7 with
    /// marked false clears lastMarked; glyph 6 is accepted and becomes previousGlyph; glyph 4 is
    /// then refused.
    /// </summary>
    public bool ConfirmCoordinate(int row, int glyph, bool marked)
    {
        if (glyph > lastGlyph)
        {
            previousGlyph = lastGlyph;
            lastGlyph = glyph;
            // Moving forward always records the new glyph as marked, whatever the marked argument
            // says.
            lastMarked = true;
            return true;
        }
        if (glyph == lastGlyph)
        {
            lastMarked = marked;
            return true;
        }
        if (glyph >= previousGlyph && !lastMarked)
        {
            previousGlyph = glyph;
            return true;
        }
        return false;

    }

    #region Button Handlers
    /// <summary>
    /// Runs after the blank that follows a finished practice row. It updates the remedial
    /// bookkeeping, counts the row as imperfect if it had any error, and either asks for another
    /// row or ends the block.
    /// </summary>
    public void HandlePracticeNextClick()
    {
        practiceMessage.SetActive(false);
        if (trialNumber == 0 && remedial == true)
        {

            switch (CurrentStimulusType)
            {
                case StimulusType.Dog:
                    dogsPracticeDone = true;
                    break;
                case StimulusType.Monkey:
                    monkeysPracticeDone = true;
                    break;
                case StimulusType.Mixed:
                    mixedPracticeDone = true;
                    break;
                case StimulusType.Letter:
                    letterPracticeDone = true;
                    break;
            }
            remedial = false;
        }

        if (rowErrors > 0)
        {
            imperfectRows++;
        }

        // With PRACTICE_TRIALS at 2, the block ends once trialNumber reaches 2. More than one
        // imperfect row takes the remedial route; otherwise the last block goes to NextState and
        // an earlier block repeats practice for the current type. E.g. practiceBlockAmount 2 with
        // one imperfect row: the first end leaves 1 and repeats, the second leaves 0 and moves on.
        if (trialNumber >= PRACTICE_TRIALS) //Finish practice
        {
            practiceBlockAmount--;
            if (practiceBlockAmount <= 0)
            {
                if (imperfectRows > 1)
                {
                    remedial = true;
                    d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.Remedial);
                }
                else
                {
                    d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
                }
            }
            else if (practiceBlockAmount > 0)
            {
                if (imperfectRows > 1)
                {
                    remedial = true;
                    d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.Remedial);
                }
                else
                {
                    switch (CurrentStimulusType)
                    {
                        case StimulusType.Dog:
                            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextDogPracticeState);
                            break;
                        case StimulusType.Monkey:
                            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextMonkeyPracticeState);
                            break;
                        case StimulusType.Letter:
                            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextLetterPracticeState);
                            break;
                        case StimulusType.Mixed:
                            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextMixedPracticeState);
                            break;
                    }
                }
            }
        }
        else //next row
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextTrial);
        }
    }
    #endregion

    /// <summary>
    /// Asks for another assessment row only while the long timer has more than one second left;
    /// otherwise no row is built here.
    /// </summary>
    void NextTrial()
    {
        if (longTimer.GetRemainingTime() > 1)
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextTrial);
        }
    }

    /// <summary>
    /// Writes one action record to eventLog with the current state name and row; position, item
    /// count and timing are written as -1, and selectionIsTarget as false. In this class action 8
    /// stands for the Next button and 9 for a timeout.
    /// </summary>
    protected void LogAction(int action, string stimSelected)
    {
        var logData = new JsonObject();
        logData.Add("Event", "Action");
        logData.Add("stateName", d2stateMachine.CurrentState.Name);
        logData.Add("action", action);
        logData.Add("row", row);
        logData.Add("characterPosition", -1);
        logData.Add("itemsProcessedSinceLastAction", -1);
        logData.Add("timeSinceLastSelectionOrRowStart", -1);
        logData.Add("stimSelected", stimSelected);
        logData.Add("selectionIsTarget", false);
        logData.Add("actionTime", Epoch.Time);

        eventLog.LogJsonObject(logData);
    }

    #region Button Clicks
    protected void NextButtonClick()
    {
        LogAction(8, "NEXT");
        Next();
    }

    /// <summary>
    /// Each press shows the basic stats text; the fifth press shows the detailed text instead,
    /// hides the button and resets the count. {T} becomes TotalPerformance in the detailed text but
    /// the row count in the basic one.
    /// </summary>
    protected void ShowHiddenMenu()
    {
        hiddenMenuCnt++;
        if (hiddenMenuCnt == 5)
        {
            hiddenTextField.text = configuration.StatsDescHidden.Replace("{C}", ConcentrationPerformance.ToString()).Replace("{T}", TotalPerformance.ToString()).Replace("{P}", perfectMainAssessmentRows.ToString());
            hiddenMenuButton.gameObject.SetActive(false);
            hiddenMenuCnt = 0;
        }
        else
        {
            hiddenTextField.text = configuration.StatsDesc.Replace("{S}", perfectMainAssessmentRows.ToString()).Replace("{T}", totalMainAssessmentRows.ToString());
        }
        
    }
    #endregion

    #region Button Timeouts
    protected void NextTimeOut()
    {
        LogAction(9, "TIMEOUT");
        Next();
    }
    #endregion

    #region Button Actions
    /// <summary>
    /// Ends the current row. In practice, an unmarked target left in the row counts an error, shows
    /// a continue message and points the tap hint at it, and the row stays. Otherwise the row is
    /// cleared and HandlePracticeNextClick runs after a one-second blank. In assessment the row is
    /// scored, cleared, and NextTrial runs after the blank.
    /// </summary>
    protected void Next()
    {
        if (InPracticeState)
        {
            if (FindNextTarget() != null)
            {
                rowErrors++;

                Text instructionText = practiceMessage.GetComponent<Text>();
                switch (CurrentStimulusType)
                {
                    case StimulusType.Dog:
                        instructionText.text = configuration.PracticeDogsContinue;
                        break;
                    case StimulusType.Monkey:
                        instructionText.text = configuration.PracticeMonkeysContinue;
                        break;
                    case StimulusType.Mixed:
                        instructionText.text = configuration.PracticeMixedContinue;
                        break;
                    case StimulusType.Letter:
                        instructionText.text = configuration.PracticeLettersContinue;
                        break;
                    default:
                        Debug.Log($"Unexpected CurrentStimulusType, {CurrentStimulusType}");
                        break;
                }
                practiceMessage.gameObject.SetActive(true);
                ScreenTapObject(FindNextTarget().gameObject);
            }
            else
            {
                practiceMessage.SetActive(false);
                UnityEngine.Object.Destroy(tempTapper);
                tapperActive = false;
                ClearD2Buttons();

                screenBlankTimer.StartTimer(1f, HandlePracticeNextClick);
            }

        }
        else if (!InPracticeState)
        {
            // The row is over: its timer must not end a row that is gone (after the last row none is built).
            shortTimer.KillTimer();
            // Rows are scored only in mixed and letter assessment and in monkey assessment of the
            // monkeys-only set; scoring has to happen before ClearD2Buttons removes the row.
            if (CurrentState.Name == mixedAssessmentStateName || CurrentState.Name == letterAssessmentStateName || (CurrentState.Name == monkeyAssessmentStateName && stimSet == StimSet.MonkeysOnly))
            {
                if (CurrentRowPerfect())
                {
                    perfectMainAssessmentRows++;
                    lastRowPerfect = true;
                }
                LogRow();
            }

            if (lastRowPerfect)
            {
                if (d2stateMachine.CurrentState.Name == mixedAssessmentStateName || d2stateMachine.CurrentState.Name == letterAssessmentStateName)
                    lastRowPerfect = false;
            }

            practiceMessage.SetActive(false);
            UnityEngine.Object.Destroy(tempTapper);
            tapperActive = false;
            ClearD2Buttons();

            screenBlankTimer.StartTimer(1f, NextTrial);
        }
    }
    #endregion

    /// <summary>
    /// Closes a block: stops and hides the long timer, then decrements the mixed or the single
    /// block count according to the current stimulus type. If blocks of that kind remain, the
    /// machine is reset, started again and sent to the next assessment state for the set; single
    /// blocks restart only for Letters and MonkeysOnly.
    /// </summary>
    void EndAssessment()
    {
        void NextState()
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
        }

        longTimer.KillTimer();
        longTimer.gameObject.SetActive(false);

        bool isMixed = CurrentStimulusType == StimulusType.Mixed;
        if (isMixed)
        {
            mixedBlockAmount--;
        }
        else
        {
            singleBlockAmount--;
        }

        if (singleBlockAmount > 0 && !isMixed)
        {
            switch (stimSet)
            {
                case StimSet.Letters:
                    d2stateMachine.Reset(false);
                    d2stateMachine.Start();
                    d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextLetterAssessmentState);
                    break;
                case StimSet.MonkeysOnly:
                    d2stateMachine.Reset(false);
                    d2stateMachine.Start();
                    d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextMonkeyAssessmentState);
                    break;
            }
        }

        if (mixedBlockAmount > 0 && isMixed)
        {
            d2stateMachine.Reset(false);
            d2stateMachine.Start();
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextAssessmentState);
        }

        // The final NextState waits until the short timer's remaining time plus half a second has
        // passed, e.g. 2.3 s left fires it after 2.8 s; with no time left it fires at once.
        if (shortTimer.GetRemainingTime() > 0f)
        {
            endBufferTimer.StartTimer(shortTimer.GetRemainingTime() + 0.5f, NextState);
        }
        else
        {
            NextState();
        }
    }
    #endregion
}
