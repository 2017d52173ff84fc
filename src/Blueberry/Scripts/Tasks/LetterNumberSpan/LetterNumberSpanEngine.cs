/*
 * Runs a timed letter-number span test as a per-frame state machine: characters of each pattern
 * are shown or played one at a time, then the user types the digits and then the letters in
 * ascending order on an on-screen keyboard. Update drives timed states (Encode, Submit, ITI),
 * OnGUI consumes keystrokes and moves from ReportNumbers to ReportLetters to Submit, and SetState
 * toggles the UI and arms the timers for each state. Stages advance through AdvanceStage in enum
 * order: introduction, a fixed practice list, a calibration staircase that sets a target length,
 * and an assessment built around that target. Submit scores each trial, and entering Stats writes
 * the summary log and closes the trial log. BeginTask must follow Start, since it reads the
 * character bags that Start builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LightJson;

using RALNOFEN.Audio;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Scripting;
using RALNOFEN.Study;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Stimuli.LetterNumber;
using RALNOFEN.Parameters;

/// <summary>
/// The trials of a stage only begin when the public Play method is called while that stage's
/// explanation is showing; nothing in this class calls Play after Practice.
/// </summary>
public class LetterNumberSpanEngine : ModePanel
{
    [Header("Engine References")]
    [SerializeField]
    public LetterNumberSpanStats statsPanel;

    [SerializeField]
    private RALNOFENClipPlayer clipPlayer;

	[Header("UI Elements")]
	[SerializeField]
	protected GameObject stimRoot;
    [SerializeField]
    protected Text stimPanel;
    [SerializeField]
    protected GameObject reportRoot;
    [SerializeField]
    protected Text letterReport;
    [SerializeField]
    protected Image letterInputHighlight;
    [SerializeField]
    protected Text letterFeedback;
    [SerializeField]
    protected Text numberReport;
    [SerializeField]
    protected Image numberInputHighlight;
    [SerializeField]
    protected Text numberFeedback;
    [SerializeField]
    protected LetterNumberKeyboard keyboard;

    [Header("Feedback")]
    [SerializeField]
    protected GameObject feedbackRoot;
    [SerializeField]
    protected Image positiveFeedback;
    [SerializeField]
    protected Image negativeFeedback;

    /// <summary>
    /// AdvanceStage moves forward with currentStage++, so the declaration order of these values is
    /// the order in which the stages run.
    /// </summary>
    public enum Stage { None, TaskIntroduction, Practice, Calibration, Assessment, Done };
	private enum State { Uninitialized, Explanation, RemedialExplanation, Encode, ReportNumbers, ReportLetters, Submit, ITI, Stats };

    /// <summary>
    /// Patterns for the current stage; patternIndex points at the one being run, and Calibration
    /// appends to this list while it is in use.
    /// </summary>
    private List<string> patterns;
    /// <summary>
    /// Pools that GeneratePattern draws characters from; they are reset and then depleted again for
    /// every pattern.
    /// </summary>
    private DepletableBag<char> letterBag;
    private DepletableBag<char> numberBag;
    /// <summary>
    /// Filtered keyboard text seen on the previous OnGUI change, used to detect new keystrokes.
    /// </summary>
    private string lastInputText = "";
    private bool deletable = true;
    // Parameters
    private Stage currentStage = Stage.None;
    private State currentState = State.Uninitialized;
    private AssessmentFullnessMode.Mode currentMode;
    private int patternIndex = 0;
    /// <summary>
    /// encodeIndex is the next character to present; sequenceIndex is the slot in the sorted answer
    /// that the next keystroke is checked against.
    /// </summary>
    private int encodeIndex = 0;
    private int sequenceIndex = 0;
    /// <summary>
    /// Time.time deadline for the next step of Encode, Submit or ITI.
    /// </summary>
    private float updateTime = 0;
    private bool glyphShown = false;
    private int hits = 0;
    private int misses = 0;
    private int totalHits = 0;
    private int longestPerfectSequence = 0;
    private int correctResponsesCorrectSpot = 0;
    private int correctResponsesWrongSpot = 0;
    private int lives = 2;
    private int livesMax = 2;
    private const int allowedErrorsForPractice = 2;
    /// <summary>
    /// Index 0 holds the latest trial result and index 1 the one before it; Calibration needs both
    /// to detect two misses in a row.
    /// </summary>
    private bool[] lastResponses;
    /// <summary>
    /// Set once a remedial explanation has been shown, so a poor practice run repeats at most once
    /// until the stage returns to None.
    /// </summary>
    private bool remedialExplanation = false;
    private bool isCorrectOrder = false;
    private List<string> tutorialForm;

    private float startEncodingDelay = 1.0f;

    private float timePerCharacter = 1.0f;

    private float interCharacterDelay = 0.5f;
    private float submitPause = 0.5f;
    private float interTrialInterval = 0.5f;
    private float longITI = 2.0f;
    private int startingSequenceLength = 3;
    private bool loadTargetLength = false;
    private double presentationTimeStart = -1;
    private double presentationTimeEnd = -1;
    private double assessmentStartTime = -1;

    //Parameters for shuffle test
    public const string SHUFFLE_TEST = "LN_Shuffle";
    public const string TEST_LB_MODIFIER = "LN_TestLB";
    public const string TEST_UB_MODIFIER = "LN_TestUB";
    public bool ShuffleTest { get; private set; } = true;
    public Stimuli.LetterNumberStageInfo baseStageInfo;
    private GlobalRuntimeContext scriptContext;
    /// <summary>
    /// Offsets from the target length that bound assessment trial lengths; with target 5 the
    /// lengths run from 3 to 6.
    /// </summary>
    private int testLBModifier = -2;
    private int testUBModifier = 1;
    /// <summary>
    /// Written by GetStageDone when calibration stops and read by Play when the assessment starts.
    /// </summary>
    private int calculatedTargetSequenceLength = 3;
    private int endingSequenceLength = 3;

    // Data for audio streams
    private LetterNumberGender previousAudioGender = LetterNumberGender.None;
    private bool hasUsedAudioGender;
    public bool enableAudio = false;
    /// <summary>
    /// Static, so it is shared by every instance; BeginTask clears it and refills it only when
    /// audio is enabled.
    /// </summary>
    private static readonly Dictionary<char, IBGCStream> letterNumberStreams = new Dictionary<char, IBGCStream>();
    /// <summary>
    /// Current pattern sorted by char code; digits sort before capital letters, so it is the full
    /// expected answer, numbers first, then letters.
    /// </summary>
    private string currentSortedPatternSequence = "";
    
    public GeneralPartLog trialLog;
    private int imperfectTrials = 0;
    
    private float letterInputTimer = 0.0f;
    private float numberInputTimer = 0.0f;
    private float letterInputTimerEnd = 0.0f;
    private float numberInputTimerEnd = 0.0f;
    private double letterStartTime,letterEndTime = 0;
    private double numberStartTime,numberEndTime = 0;
    private bool hasImperfectTrial = false;
    /// <summary>
    /// Per-trial records gathered across stages and written to the battery log when Stats is
    /// entered, then cleared.
    /// </summary>
    private List<bool> trialResponses =  new List<bool>();
    private List<string> trialSequences =  new List<string>();
    private List<float> trialReactionTimes =  new List<float>();
    private List<float> letterReactionTimes =  new List<float>();
    private List<float> numberReactionTimes =  new List<float>();

    /// <summary>
    /// Builds the character pools and the fixed practice list; this must run before BeginTask reads
    /// the bags.
    /// </summary>
    private void Start(){
        loadTargetLength = false;
        statsPanel.ApplyConfiguration();
        tutorialForm = new List<string> { "6F", "G4", "3W5", "T7L", "9J1" };
        letterBag = new DepletableBag<char>();
        // These letters are never put in the letter pool, so patterns never contain them.
        var excludedLetters = new HashSet<char> { 'I', 'O', 'U', 'X' };
        for (char c = 'A'; c <= 'Z'; c++){
            if( !excludedLetters.Contains( c ) ){
                letterBag.Add(c);
            }
        }
        numberBag = new DepletableBag<char>();
        for (char c = '1'; c <= '9'; c++){
            numberBag.Add(c);
        }

        // Two slots, for the latest and the previous trial result.
        lastResponses = new bool[2];

        trialSequences = new List<string>();
        trialResponses = new List<bool>();
        trialReactionTimes = new List<float>();
        letterReactionTimes = new List<float>();
        numberReactionTimes = new List<float>();

        currentStage = Stage.None;
    }

    /// <summary>
    /// Each frame advances whichever state needs time to pass; input states only accumulate their
    /// typing timers here.
    /// </summary>
    private void Update(){
        switch (currentState){
            case State.Encode:
                /*
                 * Show characters one by one
                 */
                if (Time.time >= updateTime){
                    // Reference timestamp for presentation start time
                    if (presentationTimeStart == -1){
                        presentationTimeStart = Epoch.Time;
                    }

                    // Show and hide alternate, so each character is followed by a blank gap of
                    // interCharacterDelay.
                    if (glyphShown){ // hide
                        stimPanel.text = "";
                        updateTime += interCharacterDelay;
                        glyphShown = false;
                    } else if (encodeIndex < patterns[patternIndex].Length){ // show next character
                        glyphShown = true;
                        // Only real characters are presented; a NUL still uses up its slot and its
                        // display time.
                        if (patterns[patternIndex][encodeIndex] != '\0'){
                            if (baseStageInfo.EnableAudio){
                                //Hide letter and display string to user.
                                stimPanel.text = ("LISTEN");
                                // play audio
                                IBGCStream clip = letterNumberStreams[patterns[patternIndex][encodeIndex]];
                                clip.Reset();
                                clipPlayer.PlayStream(clip,false);

                            }else{
                                // The panel was emptied on the preceding hide step, so this shows
                                // just one character.
                                stimPanel.text += patterns[patternIndex][encodeIndex].ToString();
                            }
                        }else{
                            Debug.LogError( string.Format("Unknown character: {0}", patterns[patternIndex][encodeIndex]));
                        }
                        encodeIndex++;
                        updateTime += timePerCharacter;
                    }else{
                        SetState(State.ReportNumbers);
                    }
                }

                // Recomputed on every Encode frame so the sorted answer is ready when input
                // starts; the typing timers stay at zero until report begins.
                currentSortedPatternSequence = SortCurrentPattern();
                numberInputTimer = 0;
                letterInputTimer = 0;

                break;
            case State.ReportNumbers:
                numberInputTimer += Time.deltaTime;
            break;
            case State.ReportLetters:
                // The number timer stops growing once letter entry starts, so this keeps the final
                // number entry time.
                numberInputTimerEnd = numberInputTimer;
                letterInputTimer += Time.deltaTime;
            break;
            case State.Submit:
                // The submit pause has to run out before the timers are recorded and the trial is
                // scored; the trial time is the sum of the number and letter entry times.
                if (Time.time > updateTime){
                    letterInputTimerEnd = letterInputTimer;
                    trialReactionTimes.Add( numberInputTimerEnd + letterInputTimerEnd );
                    letterReactionTimes.Add(letterInputTimerEnd);
                    numberReactionTimes.Add(numberInputTimerEnd);
                    Submit();
                }
                break;
            case State.ITI:
                // Once the inter-trial pause ends, either the stage ends or the next pattern is
                // encoded.
                if (Time.time > updateTime){
                    if (GetStageDone()){
                        AdvanceStage();
                    } else {
                        SetState(State.Encode);
                    }
                }
                break;
            case State.Uninitialized:
            case State.Explanation:
            case State.Stats:
                break;
            default:
                Debug.LogError(string.Format("State unsupported: {0}", currentState));
                break;
        }
    }

    /// <summary>
    /// Stores the stage settings, opens the per-task trial log, loads the audio tracks if needed,
    /// then moves from the current stage to the next one.
    /// </summary>
    public void BeginTask(Stimuli.LetterNumberStageInfo baseStageInfo, GlobalRuntimeContext scriptContext){
        this.baseStageInfo = baseStageInfo;
        this.scriptContext = scriptContext;

        this.trialLog = LogManager.CreateGeneralLog("LetterNumberSpanTrial", baseStageInfo.Serialize(),
        scriptContext.Serialize(), null);
        
        this.trialLog.LogJsonObject(new JsonObject()
        {
            {"Event", "Start"},
            {"t", Epoch.Time},
            {"Parameters", baseStageInfo.Serialize()},
        });
        
        enableAudio = baseStageInfo.EnableAudio;

        // The streams are static, so the previous task's tracks are dropped first.
        letterNumberStreams.Clear();
        //if previous audio gender is the same, then hasUsedAudioGender is set to true to choose different track from the same gender
        if (previousAudioGender == baseStageInfo.AudioGender){
            hasUsedAudioGender = true;
        } else { 
            hasUsedAudioGender = false;
            previousAudioGender = baseStageInfo.AudioGender;
        }

        if(enableAudio){
            // foreach value in the letter bag and number bag, get the audio stream and add it to the dictionary
            foreach (char c in letterBag.Concat(numberBag)){
                letterNumberStreams.Add(c,
                    LetterNumberLibrary.GetLetterNumberTrack(c, baseStageInfo.AudioGender, hasUsedAudioGender)
                    .Normalize(baseStageInfo.AudioSoundLevel));
            }
        }
        
        AdvanceStage();
    }

    /// <summary>
    /// Scores the current trial against the sorted answer, updates the counters, logs the trial,
    /// and moves on to the next pattern through ITI.
    /// </summary>
    protected void Submit(){
        string sortedOriginalNumbers = new string(patterns[patternIndex].Where(Char.IsNumber).OrderBy(c => c ).ToArray());
        string sortedOriginalLetters = new string(patterns[patternIndex].Where(Char.IsLetter).OrderBy(c => c ).ToArray()).ToUpper();
        string reportedLetters = letterReport.text.ToUpper();
        string reportedNumbers = numberReport.text;

        // Shift the previous result back before the new one is written.
        lastResponses[1] = lastResponses[0];

        // A trial is a hit only if both parts match exactly. For pattern "3W5" the expected
        // answers are "35" and "W".
        if (sortedOriginalNumbers == reportedNumbers && sortedOriginalLetters == reportedLetters){
            lastResponses[0] = true;
            longestPerfectSequence = Math.Max( longestPerfectSequence, sortedOriginalNumbers.Length + sortedOriginalLetters.Length );

            correctResponsesCorrectSpot += sortedOriginalNumbers.Length + sortedOriginalLetters.Length;
            hits++;
            totalHits++;
        } else {
            lastResponses[0] = false;
            // On a miss, characters are compared position by position up to the shorter length, so
            // extra or missing characters are not counted. Number report "3" against "35" adds one
            // correct spot; letter report "K" against "W" adds one wrong spot.
            for (int i = 0; i < Math.Min(sortedOriginalNumbers.Length, reportedNumbers.Length); ++i){
                if (sortedOriginalNumbers[i] == reportedNumbers[i]){
                    correctResponsesCorrectSpot++;
                } else {
                    correctResponsesWrongSpot++;
                }
            }

            for (int i = 0; i < Math.Min(sortedOriginalLetters.Length, reportedLetters.Length); ++i){
                if (sortedOriginalLetters[i] == reportedLetters[i]){
                    correctResponsesCorrectSpot++;
                } else {
                    correctResponsesWrongSpot++;
                }
            }
            
            misses++;
        }

        // Recorded for the battery log written when Stats is entered.
        trialSequences.Add(patterns[patternIndex]);
        trialResponses.Add(lastResponses[0]);
        
        keypressData.Add(new KeypressData(Epoch.Time,"Done",false));

        //Encase each trial in its own JSON object for logging.
        trialLog.LogJsonObject(new JsonObject{
            {"Event", "Trial"},
            {"Stage", currentStage.ToString()},
            {"Trial", patternIndex},
            {"Sequence", patterns[ patternIndex ]},
            {"LetterInput", reportedLetters},
            {"NumberInput", reportedNumbers},
            {"IsCorrect", lastResponses[0]},
            {"PresentationStartTime", presentationTimeStart},
            {"PresentationEndTime", presentationTimeEnd},
            {"ResponseTime", Epoch.Time},
            {"LetterStartTime", letterStartTime},
            {"LetterEndTime", letterEndTime},
            {"NumberStartTime", numberStartTime},
            {"NumberEndTime", numberEndTime},
            {"KeysPressed", RALNOFEN.Utility.JsonUtility.ToJsonArray(keypressData, v => v.Serialize())},
        });
        
        // Keypresses are kept per trial, so the buffer is emptied once it has been logged.
        keypressData.Clear();
        patternIndex++;
        encodeIndex = 0;
        sequenceIndex = 0;

        SetState(State.ITI);
    }

    /// <summary>
    /// Builds the pattern list for the current stage and starts its first trial through ITI;
    /// introduction or None skip straight to the next stage instead.
    /// </summary>
    public void Play(){
        patternIndex = 0;
        encodeIndex = 0;
        hits = 0;
        misses = 0;
        switch (currentStage){
            case Stage.None:
            case Stage.TaskIntroduction:
                AdvanceStage();
                return;
            case Stage.Practice:
                patterns = this.tutorialForm;
                // This is the length of the first practice item; with "6F" it is 2.
                startingSequenceLength = tutorialForm.First().ToString().Length;
                break;
            case Stage.Calibration:
                // Totals reset here rather than in the practice stage, so the summary counts
                // calibration and assessment trials but not practice.
                longestPerfectSequence = 0;
                correctResponsesCorrectSpot = 0;
                correctResponsesWrongSpot = 0;
                imperfectTrials = 0;
                totalHits = 0;
                // Calibration starts with two length-2 patterns; GetStageDone adds longer pairs as
                // it goes.
                patterns = new List<string>();
                patterns.Add(GeneratePattern(2,""));
                patterns.Add(GeneratePattern(2, patterns[patterns.Count - 1]));
                break;
            case Stage.Assessment:
                //For record keeping. The target length indicates where the staircase started.
                if(loadTargetLength){
                    endingSequenceLength = PlayerData.GetInt("LNTargetLength", calculatedTargetSequenceLength);
                }else{
                    endingSequenceLength = calculatedTargetSequenceLength;
                }

                // Clamps to the stage's bounds: target 2 with minimum 3 becomes 3, and target 20
                // with maximum 9 becomes 9.
                endingSequenceLength = Mathf.Min(  Mathf.Max( baseStageInfo.MinSequenceLength, endingSequenceLength ), baseStageInfo.MaxSequenceLength );
                PlayerData.SetInt("LNTargetLength", endingSequenceLength);
                // Each pattern is generated against the one before it, so consecutive trials avoid
                // sharing characters and alternate their starting type.
                IDepletable<int> trialLengthCollection = CreateTrialLengthCollection(endingSequenceLength);
                patterns = new List<string>();
                patterns.Add(GeneratePattern(trialLengthCollection.PopNext(), ""));
                int nextTrialLength = 0;
                // The collection does not refill, so the loop ends once every queued length has
                // been used.
                while(trialLengthCollection.TryPopNext(out nextTrialLength)){
                    patterns.Add(GeneratePattern(nextTrialLength,patterns[patterns.Count-1]));
                }
                break;
            default:
                Debug.LogError(string.Format("Unrecognized Stage: {0}", currentStage));
                break;
        }

        SetState(State.ITI);
        assessmentStartTime = Epoch.Time;
    }

    /// <summary>
    /// Switches state, shows only the UI that belongs to it, and sets up the new state's timers and
    /// input.
    /// </summary>
    private void SetState(State newState){
        currentState = newState;
        // RemedialExplanation is never stored; it becomes Explanation with the flag set, so the
        // instructions panel shows the remedial text.
        if (currentState == State.RemedialExplanation){
            currentState = State.Explanation;
            remedialExplanation = true;
        }
        stimRoot.SetActive(currentState == State.Encode);
        reportRoot.SetActive(currentState == State.ReportLetters || currentState == State.ReportNumbers || currentState == State.Submit);
        letterInputHighlight.enabled = ( currentState == State.ReportLetters );
        numberInputHighlight.enabled = ( currentState == State.ReportNumbers );

        // Practice feedback shows only in the pause after a completed trial, never before the
        // first one.
        feedbackRoot.SetActive(currentState == State.ITI && currentStage == Stage.Practice && patternIndex > 0);
        positiveFeedback.gameObject.SetActive(currentState == State.ITI && currentStage == Stage.Practice && lastResponses[0]);
        negativeFeedback.gameObject.SetActive(currentState == State.ITI && currentStage == Stage.Practice && !lastResponses[0]);

        float iti = interTrialInterval;
        // After a wrong practice trial, the pause is longer and the correct sorted answer is
        // shown; patternIndex has already moved past it, hence the -1.
        if (currentStage == Stage.Practice && currentState == State.ITI && patternIndex > 0){
            reportRoot.SetActive(true);
            feedbackRoot.SetActive(true);
            positiveFeedback.gameObject.SetActive(lastResponses[0]);
            negativeFeedback.gameObject.SetActive(!lastResponses[0]);
            if (!lastResponses[0])
            {
                iti = longITI;
                string sortedOriginalNumbers = new string(patterns[patternIndex - 1].Where(Char.IsNumber).OrderBy(c => c).ToArray());
                string sortedOriginalLetters = new string(patterns[patternIndex - 1].Where(Char.IsLetter).OrderBy(c => c).ToArray()).ToUpper();
                letterFeedback.text = sortedOriginalLetters;
                numberFeedback.text = sortedOriginalNumbers;
            }
        } else {
            letterFeedback.text = "";
            numberFeedback.text = "";
        }

        switch (currentState)
        {
            case State.Explanation:
                statsPanel.DisplayInstructions(currentStage, remedialExplanation);
                break;
            case State.Stats:
                // Hits and misses were reset by Play, so they describe only the last stage that
                // ran.
                baseStageInfo.NotifyStats( longestPerfectSequence, 
                    hits, //Number of trials that were correctly completed. 
                    misses, //Number of trials that were incorrectly completed. 
                    startingSequenceLength, 
                    currentSortedPatternSequence.Length, 
                    imperfectTrials, //Number of trials where at least one response was in the wrong spot out of all attempts
                    correctResponsesCorrectSpot, 
                    correctResponsesWrongSpot
                );

                baseStageInfo.PopulateScriptContextOutputs(scriptContext);

                string stimSet = baseStageInfo.EnableAudio 
                    ? ( baseStageInfo.AudioGender == LetterNumberGender.Male ? "Audio Male" : "Audio Female" )
                    : "Regular" ;

                LogManager.GetBatteryLog().LogJsonObject("LetterNumber",assessmentStartTime,new JsonObject{
                    {"Element",ProtocolManager.ElementNumber},
                    {"Hit", hits},
                    {"Miss", misses},
                    {"StartingSequenceLength", startingSequenceLength},
                    {"LongestPerfectSequence", longestPerfectSequence},
                    {"EndingSequenceLength", currentSortedPatternSequence.Length},
                    {"ImperfectTrials",imperfectTrials},
                    {"CorrectResponsesCorrectSpot",correctResponsesCorrectSpot},
                    {"CorrectResponsesWrongSpot",correctResponsesWrongSpot},
                    {"StimSet", stimSet},
                    {"AverageLetterInputTime", letterReactionTimes.Average()},
                    {"AverageNumberInputTime", numberReactionTimes.Average()},
                    {"TrialSequences", RALNOFEN.Utility.JsonUtility.ToJsonArray(trialSequences)},
                    {"TrialResponses", RALNOFEN.Utility.JsonUtility.ToJsonArray(trialResponses,v=>v.ToString())},
                    {"TrialReactionTimes", RALNOFEN.Utility.JsonUtility.ToJsonArray(trialReactionTimes,v=>v.ToString())}
                });

                trialSequences.Clear();
                trialResponses.Clear();
                trialReactionTimes.Clear();
                letterReactionTimes.Clear();
                numberReactionTimes.Clear();

                this.trialLog.LogJsonObject(new JsonObject()
                {
                    {"Event", "End"},
                    {"t", Epoch.Time},
                });
                this.trialLog.CloseFile(true);
                this.trialLog = null;

                // The third count is the number of patterns in the stage that were never run.
                statsPanel.DisplayStats(hits, misses, patterns.Count - hits - misses, this.baseStageInfo);
                break;
            case State.Encode:
                // The delay before the first character; presentationTimeStart is set to -1 so
                // Update stamps it on the first timed tick.
                updateTime = Time.time + startEncodingDelay;
                presentationTimeStart = -1;
                stimPanel.text = "";
                glyphShown = false;
                break;
            // Encoding ends here, so this time marks both the end of presentation and the start of
            // number entry; both report fields are cleared for the new trial.
            case State.ReportNumbers:
                presentationTimeEnd = Epoch.Time;
                numberStartTime = Epoch.Time;
                letterReport.text = "";
                numberReport.text = "";
                keyboard.OpenNumbers();
                lastInputText = "";
                break;
            case State.ReportLetters:
                numberEndTime = Epoch.Time;
                letterStartTime = Epoch.Time;
                keyboard.OpenLetters();
                lastInputText = "";
                break;
            case State.Submit:
                // Starts the short pause that Update waits out before scoring, and closes the
                // keyboard so no more input is accepted.
                updateTime = Time.time + submitPause;
                letterEndTime = Epoch.Time;
                keyboard.ResetDone();
                keyboard.Close();
                break;
            case State.ITI:
                updateTime = Time.time + iti;
                break;
            default:
                Debug.LogError(string.Format("Unsupported State: {0}", currentState));
                break;
        }
    }

    /// <summary>
    /// Reads keystrokes from the keyboard, which is set back to hold only the last accepted
    /// character, appends them to the active report field, and checks each one against the expected
    /// sorted slot.
    /// </summary>
    private void OnGUI()
    {
        if (keyboard.status != LetterNumberKeyboard.Status.Done)
        {
            if (keyboard.text != lastInputText)
            {
                bool backspace = false;
                string newChars = "";
                string newInput = "";
                // Only characters of the kind being reported are kept; letters are uppercased.
                if (currentState == State.ReportLetters)
                {
                    newInput = new string(keyboard.text.Where(Char.IsLetter).ToArray()).ToUpper();
                }
                else
                {
                    newInput = new string(keyboard.text.Where(Char.IsNumber).ToArray());
                }


                // When filtering removed everything new, the keyboard text is set back to what was
                // accepted before.
                if ( newInput == lastInputText )
                {
                    keyboard.text = newInput;
                }
                else
                {
                    // An empty keyboard text means the held character was deleted, which is
                    // treated as a backspace on the report field.
                    if ( newInput.Length == 0 )
                    {
                        backspace = deletable;
                    }
                    else
                    {
                        // The keyboard held one character, so the new key is at index Length-1:
                        // with "3" held and "5" typed, the text is "35" and "5" is taken.
                        newChars = newInput.Substring( keyboard.text.Length-1, 1 );
                        deletable = true;
                        keyboard.text = newChars;
                    }

                    var currentText = currentState == State.ReportLetters ? letterReport : numberReport;
                    currentText.text += newChars;

                    if (backspace)
                    {
                        currentText.text = currentText.text.Substring(0, currentText.text.Length - 1);

                        keypressData.Add(new KeypressData(Epoch.Time,"Delete",false));
                        // Stepping back keeps a retyped character checked against the slot that
                        // was deleted.
                        if (sequenceIndex > 0)
                        {
                            sequenceIndex--;
                        }
                    }
                }

                // sequenceIndex carries over from number entry to letter entry, because the sorted
                // answer lists the digits first and then the letters.
                if (keyboard.text.Length > 0 && sequenceIndex < currentSortedPatternSequence.Length && !backspace)
                {
                    if (keyboard.text[0] == currentSortedPatternSequence[sequenceIndex])
                    {
                        isCorrectOrder = true;
                    }
                    else
                    {
                        isCorrectOrder = false;
                        // One wrong-order key marks the whole trial; it is counted once, when
                        // letter entry ends.
                        hasImperfectTrial = true;
                    }

                    sequenceIndex++;

                    keypressData.Add(new KeypressData(Epoch.Time,keyboard.text,isCorrectOrder));
                }

                lastInputText = keyboard.text;
 
            }
            // Only advance to the next stage if:
            // -It is the letter stage and letter entry is done
            // -It is the number stage and number entry is done
            //  We have set text to empty string to allow this check
            if (keyboard.IsDone()){
                // Finishing number entry opens letter entry, and finishing letter entry submits
                // the trial.
                switch (currentState)
                {
                    case State.ReportNumbers:
                        SetState(State.ReportLetters);
                        break;
                    case State.ReportLetters:

                        if(hasImperfectTrial){
                            imperfectTrials++;
                            hasImperfectTrial = false;
                        }
                        
                        SetState(State.Submit);
                        break;
                    default:
                        Debug.LogError(string.Format("Unsupported State: {0}", currentState));
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Says whether the current stage has run out of trials; for calibration, it also decides when
    /// the staircase stops and adds the next pair of patterns.
    /// </summary>
    private bool GetStageDone(){
        switch (currentStage){
            case Stage.Practice:
            case Stage.Assessment:
                return patternIndex == patterns.Count;
            case Stage.Calibration:
                // Patterns come in pairs of equal length, so an even index means a pair has just
                // finished. Stop if both trials in the pair were missed at length 4 or more;
                // misses at lengths 2 or 3 do not stop it.
                if (patternIndex > 0
                    && patternIndex % 2 == 0
                    && !lastResponses[0]
                    && !lastResponses[1]
                    && patterns[patternIndex - 1].Length >= 4){
                    calculatedTargetSequenceLength = patterns[patternIndex - 1].Length;
                    return true;
                }
                else if (patternIndex > 0
                    && patterns[patternIndex - 1].Length >= 15){
                    // A length of 15 ends calibration after the first trial at that length.
                    calculatedTargetSequenceLength = patterns[patternIndex - 1].Length;
                    return true;
                }
                else if (patternIndex == patterns.Count){
                    // Once both trials of a pair are used, add two patterns one character longer,
                    // each generated against the one before it; lengths go 2,2,3,3,4,4 and so on.
                    var newLength = patterns[patternIndex - 1].Length + 1;
                    patterns.Add(GeneratePattern(newLength, patterns[patternIndex - 1]));
                    patterns.Add(GeneratePattern(newLength, patterns[patternIndex]));
                }
                break;
            default:
                Debug.LogError(string.Format("Unexpected Stage: {0}", currentStage));
                return true;
        }
        return false;
    }

    /// <summary>
    /// Moves to the next stage and shows its explanation, or ends the task with Stats.
    /// </summary>
    private void AdvanceStage()
    {
		// Special case, when completing practice stage with more than the allowed errors, show the remedial explanation once
		switch (currentStage)
		{
			case Stage.None:
                remedialExplanation = false;
                break;
            case Stage.Practice:
                // More than two practice misses out of five triggers one repeat of practice with
                // the remedial text, and the stage does not advance.
                if(!remedialExplanation){
                    if( patternIndex - hits > allowedErrorsForPractice ){
                        SetState(State.RemedialExplanation);
                        return;
                    }
                }
                break;
        }
		
        currentStage++;
		
        // In Basic mode the assessment is skipped and the task ends after calibration.
        if (currentStage == Stage.Assessment && currentMode == AssessmentFullnessMode.Mode.Basic){
            currentStage = Stage.Done;
        }

        switch (currentStage)
        {
            case Stage.TaskIntroduction:
            case Stage.Practice:
            case Stage.Calibration:
            case Stage.Assessment:
                SetState(State.Explanation);                    
            break;
            case Stage.Done:
                // Stage goes back to None so a later BeginTask starts again from the introduction.
                currentStage = Stage.None;
                SetState(State.Stats);                    
            break;
            default:
                Debug.LogError(string.Format("Unsupported Stage: {0}", currentStage));                    
            break;
        }
    }

    /// <summary>
    /// Makes a pattern of exactly the requested length with letters and digits alternating;
    /// characters are drawn without repeats, avoiding the previous pattern and the neighbours of
    /// characters already drawn.
    /// </summary>
    private string GeneratePattern(int length, string previousSequence){

        letterBag.Reset();
        numberBag.Reset();

        bool letterFirst = true;

        // decide the first set of characters
        if (previousSequence == ""){
            // With no previous pattern the first type is chosen at random; otherwise it is the
            // opposite of the previous pattern's first type.
            letterFirst = UnityEngine.Random.value <= 0.5f;
        } else {
            if (Char.IsLetter(previousSequence[0])){
                letterFirst = false;
            }
            // invert order!
        }

        // Characters from the previous pattern are taken out first, so consecutive trials do not
        // share them.
        RemovePatternFromBags(previousSequence);

        // The type that comes first gets the extra character when the length is odd. For length 5
        // with a letter first, there are 3 letters and 2 digits.
        int count = (length + (letterFirst ? 1 : 0)) / 2;
        List< char > letterSequence = new List< char >( count );

        for( int i = 0; i < count; ++i) {
            // When the pool runs dry, it is refilled without this pattern's own characters, so the
            // previous-pattern and neighbour exclusions stop applying.
            if (letterBag.Count == 0){
                letterBag.Reset();
                foreach (char usedLetter in letterSequence){
                    letterBag.DepleteValue(usedLetter);
                }
            }

            var c = letterBag.PopNext();

            // Removes the characters just above and below the one drawn; picking 'F' takes 'E' and
            // 'G' out for this pattern.
            letterBag.DepleteValue((char)(c + 1));
            letterBag.DepleteValue((char)(c - 1));
            letterSequence.Add(c);
        }

        count = (length + (letterFirst ? 0 : 1)) / 2;

        List< char > numberSequence = new List< char >( count );
        for( int i = 0; i < count; ++i) {
            if (numberBag.Count == 0)
            {
                numberBag.Reset();
                foreach (char usedNumber in numberSequence)
                {
                    numberBag.DepleteValue(usedNumber);
                }
            }

            var c = numberBag.PopNext();

            numberBag.DepleteValue((char)(c + 1));
            numberBag.DepleteValue((char)(c - 1));
            numberSequence.Add(c);
        }

        // The letter and digit lists are reordered before they are interleaved.
        return BuildPattern(letterSequence, numberSequence, letterFirst); 
    }

    /// <summary>
    /// Reorders the list so that no character is directly followed by the next character in the
    /// list's sorted order; if no such order is found, an exception is thrown.
    /// </summary>
    private void AntiSortList( List< char > charList ){
        var sortedList = new List< char >( charList.OrderBy( c => c ) );
        var shuffledList = new List< char >( charList );

        charList.Clear();

        if (!AntiSortRecursive(charList, shuffledList, sortedList))
        {
            throw new Exception("Unexplained lack of generated results");
        }
    }

    /// <summary>
    /// Depth-first backtracking: each remaining character that passes TestCharPattern is placed in
    /// turn, then the rest are tried; if that fails the character is removed again. The order tried
    /// follows the input list.
    /// </summary>
    private bool AntiSortRecursive(List<char> patternOut, List<char> remainingValues, List<char> sortedReference)
    {
        if (remainingValues.Count == 0)
        {
            return true;
        }

        // The loop enumerates the caller's list while this copy changes, so removing and re-adding
        // does not disturb the enumeration.
        var newRemainingValues = new List<char>(remainingValues);

        foreach (var charToTest in remainingValues)
        {
            if (TestCharPattern(charToTest, patternOut, sortedReference))
            {
                newRemainingValues.Remove(charToTest);
                patternOut.Add(charToTest);
                if (AntiSortRecursive(patternOut, newRemainingValues, sortedReference))
                {
                    return true;
                }
                newRemainingValues.Add(charToTest);
                patternOut.Remove(charToTest);
            }
        }

        return false;
    }

    /// <summary>
    /// Rejects a character only when the last placed character is its predecessor in sorted order.
    /// With [C,F,K], F cannot follow C but K can. A first placement, or the smallest character, is
    /// always allowed.
    /// </summary>
    private bool TestCharPattern(char testChar, List<char> pattern, List<char> sortedReference)
    {
        if (pattern.Count == 0)
        {
            return true;
        }

        var testIndex = sortedReference.IndexOf(testChar);

        if (testIndex == 0)
        {
            return true;
        }


        var lastPatternChar = pattern[pattern.Count - 1];
        var referenceChar = sortedReference[testIndex - 1];

        if (lastPatternChar != referenceChar)
        {
            return true;
        }



        return false;
    }

    /// <summary>
    /// Sorts by char code, so pattern "3W5" gives "35W", matching the report order of digits and
    /// then letters.
    /// </summary>
    private string SortCurrentPattern()
    {
        var orderList = patterns[patternIndex].ToArray();
        Array.Sort(orderList);

        return new string(orderList);
    }

    /// <summary>
    /// Interleaves the two lists; letterFirst only affects the first round. Letters [K,C] and
    /// digits [7,2,5] with letterFirst false give "7K2C5".
    /// </summary>
    private string BuildPattern(List< char > letters, List< char > numbers, bool letterFirst){
        AntiSortList( letters );
        AntiSortList( numbers );

        string output =  "";
        while (letters.Count != 0 || numbers.Count != 0)
        {
            if (letterFirst && letters.Count != 0)
            {
                output += letters[0].ToString();
                letters.RemoveAt(0);
            }
            if (numbers.Count != 0)
            {
                output += numbers[0].ToString();
                numbers.RemoveAt(0);
            }

            // After the first round, every round adds a letter and then a digit.
            letterFirst = true;
        }

        return output;
    }

    /// <summary>
    /// Takes each character of a pattern out of its pool; anything that is not a letter goes to the
    /// number pool.
    /// </summary>
    private void RemovePatternFromBags(string pattern)
    {
        var pat = pattern.ToArray();
        for (int i = 0; i < pat.Length; i++)
        {
            if (Char.IsLetter(pat[i]))
            {
                letterBag.DepleteValue(pat[i]);
            }else{
                numberBag.DepleteValue(pat[i]);
            }
        }
    }

    /// <summary>
    /// Queues three trials for each length from target-2 to target+1, so target 5 gives lengths
    /// 3,4,5,6 and 12 trials. A bag is used when ShuffleTest is set, a list otherwise.
    /// </summary>
    private IDepletable<int> CreateTrialLengthCollection(int targetLength)
    {
        IDepletable<int> trialLengthCollection;

        if (ShuffleTest)
        {
            trialLengthCollection = new DepletableBag<int>();
        }else{
            trialLengthCollection = new DepletableList<int>();
        }
        // With refill off, the collection empties once, and that ends Play's generation loop.
        trialLengthCollection.AutoRefill = false;

        int lowerBounds = targetLength + testLBModifier;
        int upperBounds = targetLength + testUBModifier;
        for( int i = lowerBounds; i <= upperBounds; ++i)
        {
            trialLengthCollection.Add(i);
            trialLengthCollection.Add(i);
            trialLengthCollection.Add(i);
        }

        return trialLengthCollection;
    }

    public AssessmentFullnessMode.Mode GetMode(){
        return currentMode;
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
        this.trialLog = null;
    }

    /// <summary>
    /// Keystrokes for the current trial, emptied after each trial is logged.
    /// </summary>
    private readonly List<KeypressData> keypressData = new List<KeypressData>();
    /// <summary>
    /// One logged keystroke: its timestamp, the accepted key or event name ("Delete", "Done"), and
    /// whether it matched the expected sorted slot.
    /// </summary>
    private struct KeypressData
    {
        public readonly double timestamp;
        public readonly string keyPressed;
        public readonly bool correctOrder;


        public KeypressData(double timestamp,string key, bool correct)
        {
            this.timestamp = timestamp;
            this.keyPressed = key;
            this.correctOrder = correct;
        }

        public JsonObject Serialize()
        {
            return new JsonObject()
            {
                ["t"] = timestamp,
                ["KeyPressed"] = keyPressed,
                ["CorrectOrder"] = correctOrder
            };
        }
    }
}
