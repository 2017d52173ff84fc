/*
 * Runs one Corsi block-tapping assessment stage as a Unity panel. A state machine built in
 * ConstructStateMachine moves through explanation, inter-trial interval, cue, optional
 * drag-and-drop distractor, and selection states, and Update polls it every frame.
 * PrepareAssessment must be called first: it reads the stage info, picks the lives, standard or
 * custom-length algorithm, opens the trial and action logs and starts the machine. Sequences are
 * drawn as label strings from bags indexed by length, turned into button indices, cued one
 * position at a time, and compared with the recorded presses in forward or reverse order. After
 * each submission the ITI state uses recent results, trial counts and lives to repeat, lengthen,
 * shorten or end the stage. UI listeners only set flags, which the active state's update consumes.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.StateMachine;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using Stimuli;
using LightJson;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Input = UnityEngine.Input;


namespace Cognitive.CorsiBlocks
{
    /// <summary>
    /// Mode panel that holds all per-run state for the task. Each timed state stores its deadline
    /// in endTime and checks it from its update callback. Counters are reset in InitEnter and
    /// ResetStageValues, never in a constructor, so a panel can be prepared again for another run.
    /// </summary>
    public class NeoCorsiBlocksEngine : ModePanel
    {
        #region Unity Serialized Fields

        /// <summary>
        /// Shared by the explanation screens and the end screen. ShowStatsPanel toggles it together
        /// with the play and menu buttons, and EndEnter toggles it directly.
        /// </summary>
        [Header("Panels")]
        [SerializeField] private GameObject statsPanel;
        /// <summary>
        /// Parent of the positive and negative feedback images. It is shown only during the ITI
        /// that follows a practice trial.
        /// </summary>
        [SerializeField] private GameObject feedbackRoot;
        // The ITI panel is shared by both the regular trials and the distractor trials.
        [SerializeField] private GameObject itiPanel;
        /// <summary>
        /// Shown together with itiPanel by ShowDistractor, so the distractor covers the Corsi
        /// buttons while it runs.
        /// </summary>
        [SerializeField] private GameObject distractorPanel;
        
        /// <summary>
        /// Only one bone and one banana are active at a time. DistractorEnter enables either the
        /// left bone with the right banana or the right bone with the left banana, based on a draw
        /// from boneOnLeftBag.
        /// </summary>
        [Header("Distractor Panel")]
        [SerializeField] private DragToDropSpot distractorLeftDogBone;
        [SerializeField] private DragToDropSpot distractorLeftBanana;
        [SerializeField] private DragToDropSpot distractorRightDogBone;
        [SerializeField] private DragToDropSpot distractorRightBanana;
        /// <summary>
        /// DistractorEnter sets its IsDog flag and sprite for each distractor trial. DistractorExit
        /// cancels any drag still in progress, and ResetDistractorTask re-enables the object.
        /// </summary>
        [SerializeField] private DraggableStimulus distractorStimulus;
        /// <summary>
        /// Shows the floored percentage for the current stage. The text is white at or above
        /// DISTRACTOR_CORRECT_THRESHOLD and red below it.
        /// </summary>
        [SerializeField] private Text distractorPercentCorrectDisplay;

        [Header("Stim Panel")]
        [SerializeField] private Text practiceIndicatorText;
        [Header("Feedback Panel")]
        [SerializeField] private Image positiveFeedback;
        [SerializeField] private Image negativeFeedback;
        
        [Header("Stats Panel")]
        [SerializeField] private Text stimTextTitle;
        [SerializeField] private Text statsTitle;
        [SerializeField] private Text statsTextField;
        
        [Header("Split Task")]
        [SerializeField] private Image leftTitleImage;
        [SerializeField] private Image rightTitleImage;

        [Header("Small Stimulus Sprites")]
        [SerializeField] private Sprite smallDogSprite;
        [SerializeField] private Sprite smallGopherSprite;
        [SerializeField] private Sprite smallMonkeySprite;

        [Header("Big Stimulus Sprites")]
        [SerializeField] private Sprite dogSprite;
        [SerializeField] private Sprite monkeySprite;

        [Header("Buttons")]
        [SerializeField] private Button submitButton;
        [SerializeField] private Button clearButton;
        [SerializeField] private Button playButton;
        [SerializeField] private Button menuButton;
        /// <summary>
        /// The array position is the button ID used everywhere. It indexes corsiButtons and
        /// corsiButtonControllers, it is the value stored in input and currentSequence, and
        /// indexToLabelMap turns it into a label.
        /// </summary>
        [SerializeField] private GameObject[] corsiButtonObjects;

        [Header("Animations")]
        [SerializeField] private AnimationClip goUpAnimation;
        [SerializeField] private AnimationClip goDownAnimation;
        #endregion

        #region Unity Publicly Exposed Constants

        #endregion

        #region Unity Hidden Public Fields

        
        #endregion
        
        #region Normal Fields

        /// <summary>
        /// These three are copied from the stage info in PrepareAssessment. They decide the
        /// stimuli, the selection flow and the log names.
        /// </summary>
        private CorsiStimulusType currentStimulusType;
        private CorsiMode currentMode;
        private CorsiTask corsiTask;
        
        // A counter that counts how many quadrant based animals have been spawned.
        private int dogCount = 0;
        /// <summary>
        /// Running totals shared by SingleDogAndMonkeyOrGopherStimulusChooser and
        /// FillInDogAndMonkeyOrGopherRandomizer. The fill-in picks an animal freely only while that
        /// animal's total is below eachAnimalMax.
        /// </summary>
        private int secondAnimalCount = 0;
        /// <summary>
        /// Per-animal cap used by both randomizers. When the coin flip picks an animal that has
        /// reached the cap, the other animal is used instead.
        /// </summary>
        private const int eachAnimalMax = 6;
        
        private bool livesAlgorithmEnabled = true;               // Set to true only if Lives algorithm has been selected in the editor.
        
        // Values that are either provided by the server or from editor
        private int maxTrialsPerSequenceLength = 2;      // MaximumTrialsPerSequenceLength Parameter:  The maximum number of trials that each sequence length will be repeated, after entering a stage.
        private int minSequenceLength = 2;               // MinimumSequenceLength Parameter:    The minimum sequence length.
        private int maxSequenceLength = 10;              // Maximum Sequence Length Parameter:  The maximum sequence length.
        private int automaticAdvanceSequenceLengthThreshold = 5; // MinimalSpanLength Parameter:        *Non-Lives Value Only* The maximum sequence length the subject can reach before 
        // their sequence length is always advanced (instead of only when the sequence length is advanced).      
        
        private int trialErrors = 0;                     // Counter that counts how many errors the subject encounters on trials for advancing to the next stage.
        /// <summary>
        /// Compared with &lt;, &gt;= and +1 arithmetic. The code relies on CorsiStage listing the
        /// forward stages before ReversePractice and treats ReverseSequence as the last stage.
        /// </summary>
        private CorsiStage stage;                        // The current stage in the battery stage
        
        private bool remedial = false;                   // Have to do a remedial test if you make more than one error on practice round.
        /// <summary>
        /// ExplanationEnter sets this when it consumes remedial. InitEnter is the only place that
        /// clears it, so at most one remedial repeat happens per run, across both practice stages.
        /// </summary>
        private bool remedialDone = false;               // The remedial test has been completed.
        private bool isFirstDemoOfSequence = true;       // Indicates if this is the first time the sequence has been shown for the current sequence
        /// <summary>
        /// Stops practice feedback from showing on the first ITI after an explanation, when there
        /// is no answer to judge yet. ITIEnter clears it.
        /// </summary>
        private bool startOfStage = true;
        
        // Binary flag for determining if a dog or monkey/gopher has been displayed last
        private bool lastStimWasDog = false;
        
        // The sequence index pointed to in the current sequence list    
        private int displayIndex = 0;
        // The number of trials that have been run for a specified sequence length
        private int numTrialsAtSequenceCount = 0;
        // The current sequence length
        private int sequenceLength = 2;
        /// <summary>
        /// The length at the last buffer reset. SequenceStateLogisticsController clears
        /// lastResponsesCorrect whenever sequenceLength moves away from this value.
        /// </summary>
        private int prevSequenceLength = 2;
        /// <summary>
        /// Created in PrepareAssessment and set to null in FocusLost. Both logs must exist before
        /// any non-practice press, clear or submit is logged.
        /// </summary>
        private GeneralPartLog trialLog;                 // Logging for main data.
        private GeneralPartLog actionLog;                // Logging for all subinputs on trial.
        
        // Counter for how many lives remaining the player has
        private int lives = 2;
        // Maximum amount of lives the player can receive
        private int lifeMaximum = 2;
        
        /// <summary>
        /// Switches the menu button from a quit confirmation to continuing the battery once
        /// EndEnter has run.
        /// </summary>
        private bool taskFinished = false;
        
        /// <summary>
        /// When set, sequenceLength is an index into customTrialLength rather than a block count.
        /// </summary>
        private bool isCustomTrial = false;        // Bool indicating if the current trial is a custom trial.

        // Logging variables
        private int totalImperfectSequence;
        /// <summary>
        /// Added up from CheckInputCorrectness on non-practice trials only, then passed to the
        /// end-of-task summary.
        /// </summary>
        private int numCorrectResponsesInCorrectSpot;
        private int numCorrectResponsesInWrongSpot;
        /// <summary>
        /// Epoch time at which the selection state was entered, logged as response_start_time.
        /// </summary>
        private double responseStartTime;
        /// <summary>
        /// DistractorCorrectness writes this and DistractorEnded reads it, so the result must be
        /// reported before the distractor is ended.
        /// </summary>
        private bool lastDistractorCorrect;
        
        /// <summary>
        /// A value of -1 means no length was passed in that direction. LongestLengthTracker raises
        /// these only when PrepareNextSequence lengthens the sequence, and it records the length
        /// just completed.
        /// </summary>
        private int longestForwardSequenceLength = -1;
        private int longestReverseSequenceLength = -1;
        
        /// <summary>
        /// Assessment totals across both directions, reset only in InitEnter. Practice trials never
        /// change them.
        /// </summary>
        private int hits = 0;
        private int misses = 0;
        private int noResponse = 0;
        /// <summary>
        /// Shown as the span level on the end screen. It holds the length of the most recent
        /// correct sequence, which is not necessarily the longest one.
        /// </summary>
        private int lastCorrectSequenceLength = 0;
        /// <summary>
        /// Counts clears for the current sequence. ClearInputForNewSequence resets it and the trial
        /// log records it.
        /// </summary>
        private int clearCount = 0;
        /// <summary>
        /// Counts submissions since the last ResetStageValues. Practice uses it to know when both
        /// practice sequences are done; custom trials use it to know when the list is used up.
        /// </summary>
        private int trialNumber = 0;

        // Distractor percent logging variables
        private int distractorHits = 0;
        /// <summary>
        /// Distractor totals for the whole run, sent to the summary. The stage counters below drive
        /// the on-screen percentage instead.
        /// </summary>
        private int distractorMiss = 0;
        private int distractorNoResponse = 0;

        // Distractor percent variables for the current stage
        private int stageDistractorHits;
        /// <summary>
        /// ResetStageValues zeroes these at every explanation, so the displayed percentage covers
        /// one stage only.
        /// </summary>
        private int stageDistractorMiss;
        private int stageDistractorNoResponse;

        /// <summary>
        /// Loaded by ApplyConfiguration in PrepareAssessment. Every label and prompt below reads
        /// it, so it must be set before the state machine starts.
        /// </summary>
        private ConfigurationOptions configuration;

        // Trial Delays.
        private double assessmentStartTime;
        /// <summary>
        /// Set on every PreCueEnter, so the logged presentation_time is the start of the last cue
        /// in the sequence.
        /// </summary>
        private double trialStartTime;
        
        // Button press vars
        private double buttonDownTime;
        /// <summary>
        /// The listeners registered in Awake set these flags. The state update that acts on a flag
        /// resets it to false, so each click is handled once, on a later Update.
        /// </summary>
        private bool submitClicked = false;
        private bool clearClicked = false;
        private bool playClicked = false;
        
        /// <summary>
        /// Three true and three false entries that decide whether the distractor shows the dog or
        /// the monkey. Awake turns AutoRefill on, and InitEnter resets the bag for ComplexCorsi.
        /// </summary>
        private readonly DepletableBag<bool> isDogDistractorStimBag = new DepletableBag<bool>{
            true, true, true,
            false, false, false
        };
        
        /// <summary>
        /// Three true and three false entries that decide which side gets the bone. Awake and
        /// InitEnter handle it the same way as the dog bag.
        /// </summary>
        private readonly DepletableBag<bool> boneOnLeftBag = new DepletableBag<bool>{
            true, true, true,
            false, false, false
        };
        
        /// <summary>
        /// Both arrays are filled in Awake from the children of corsiButtonObjects, index for
        /// index.
        /// </summary>
        private Button[] corsiButtons;
        private CorsiButtonController[] corsiButtonControllers;
        
        private const float WAIT_ABOVE_TIME = 1f;
        /// <summary>
        /// Length of the ITI in seconds. It is also part of CueDisplayTime.
        /// </summary>
        private const float ITI_DELAY = 1f;
        /// <summary>
        /// Seconds allowed for a selection. It restarts on every press and clear, so it limits idle
        /// time between presses rather than the whole response. It is also the longer instruction
        /// wait for the complex and sequencing tasks.
        /// </summary>
        private const float SELECTION_TIME = 10f;
        /// <summary>
        /// Pause before each cue in PreCue, and also added after each cue's animation in CueEnter.
        /// </summary>
        private const float BETWEEN_CUE_DELAY = 0.5f;
        
        /// <summary>
        /// Seconds allowed per distractor. When they run out, the distractor counts as no response.
        /// </summary>
        private const float DISTRACTOR_TIME_LIMIT = 5f;
        /// <summary>
        /// Only changes the colour of the percentage display. It has no effect on scoring or
        /// progression.
        /// </summary>
        private const int DISTRACTOR_CORRECT_THRESHOLD = 85;
        
        /// <summary>
        /// Set per task in InitEnter. ExplanationEnter and ExplanationUpdate use it for the
        /// play-button delay and fade.
        /// </summary>
        private float instructionsTimeLimit = DEFAULT_INSTRUCTIONS_TIME;
        private const float DEFAULT_INSTRUCTIONS_TIME = 5f;
        private const float LONG_INSTRUCTIONS_BONUS_TIME = 5f;
        
        /// <summary>
        /// Deadline in Unity Time.time seconds for whichever timed state is active. Each state's
        /// Enter overwrites it, and ExplanationUpdate derives its fade start from it.
        /// </summary>
        private float endTime;
        
        /// <summary>
        /// ClearInput compares CurrentState.Name with the split-selection names. These strings must
        /// therefore match the names given to the states in ConstructStateMachine.
        /// </summary>
        private const string ENTRY_STATE_NAME               = "Entry";
        private const string INIT_STATE_NAME                = "Init";
        private const string EXPLANATION_STATE_NAME         = "Explanation";
        private const string ITI_STATE_NAME                 = "ITI";
        private const string PRE_CUE_STATE_NAME             = "PreCue";
        private const string CUE_STATE_NAME                 = "Cue";
        private const string DISTRACTOR_STATE_NAME          = "Distractor";
        private const string SELECTION_STATE_NAME           = "Selection";
        private const string FIRST_SPLIT_SELECTION_STATE_NAME   = "Split Selection 1";
        private const string SECOND_SPLIT_SELECTION_STATE_NAME  = "Split Selection 2";
        private const string END_STATE_NAME                 = "End";

        /// <summary>
        /// SetStimuli fills these names and the action. ExplanationEnter and the prompts substitute
        /// them for {NAME}, {ACTION} and {ANIMAL}.
        /// </summary>
        private string stimulusName;
        private string stimulusAction;
        /// <summary>
        /// Empty for forward stages, so the {ForwardOrReverse} placeholder in the titles
        /// disappears.
        /// </summary>
        private string forwardOrReverse;
        private string stimulusOrder;
        private string secondAnimalsName;
        private string corsiTaskName;
        

        /// <summary>
        /// Indexed by sequence length. Only lengths 2 to 10 have bags; entries 0 and 1 are null.
        /// </summary>
        private readonly DepletableBag<string>[] allSequences = ConstructAllSequences();
        
        /// <summary>
        /// White with zero alpha. The play-button text fades from this colour to opaque white
        /// during the explanation.
        /// </summary>
        private static readonly Color buttonFadeInStart = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        private Text playButtonText;
        private Text submitButtonText;
        private Text clearButtonText;
        private Text menuButtonText;
        
        #endregion
        
        #region Private Static Read-Only Fields

        /// <summary>
        /// Button IDs of the sequence being shown, in presentation order. PreCueEnter builds it
        /// once per sequence and ClearInputForNewSequence empties it.
        /// </summary>
        private readonly List<int> currentSequence = new List<int>();
        /// <summary>
        /// Label strings for the trials at the current length. PreCueEnter takes the entry at
        /// numTrialsAtSequenceCount, so that counter must stay below the list's size.
        /// </summary>
        private readonly List<string> sequenceList = new List<string>();
        /// <summary>
        /// Copy of the custom length list, made in PrepareAssessment. GenerateSequence reads entry
        /// sequenceLength to get the block count.
        /// </summary>
        private readonly List<int> customTrialLength = new List<int>();

        /// <summary>
        /// Turns each sequence label into a button ID. For example, the string "A2" becomes IDs 9
        /// then 1.
        /// </summary>
        private static readonly Dictionary<char, int> labelToIndexMap = new Dictionary<char, int>{
            {'1', 0},
            {'2', 1},
            {'3', 2},
            {'4', 3},
            {'5', 4},
            {'6', 5},
            {'7', 6},
            {'8', 7},
            {'9', 8},
            {'A', 9},
            {'B', 10},
            {'C', 11}
        };

        /// <summary>
        /// The inverse of labelToIndexMap. It writes target and response sequences back as label
        /// strings in the trial log; for example, input [0, 9] is logged as "1A".
        /// </summary>
        private static readonly Dictionary<int, char> indexToLabelMap = new Dictionary<int, char>{
            {0, '1'},
            {1, '2'},
            {2, '3'},
            {3, '4'},
            {4, '5'},
            {5, '6'},
            {6, '7'},
            {7, '8'},
            {8, '9'},
            {9, 'A'},
            {10, 'B'},
            {11, 'C'}
        };
        
        #endregion
        
        #region Variables

        // Variable qualifies how delayed an animal animation has to be before it's moved off the screen.
        public float CueDisplayTime => goUpAnimation.length + goDownAnimation.length + ITI_DELAY;
        
        /// <summary>
        /// Every button ID pressed in this trial, in press order. In the sequencing task it holds
        /// both split phases, and the first phase ends at lastFirstAnimalIndex.
        /// </summary>
        private readonly List<int> input = new List<int>();
        /// <summary>
        /// Dog presses copied out of input when the second split is submitted. They are scored
        /// against the dog positions of the sequence.
        /// </summary>
        private readonly List<int> secondAnimalInput = new List<int>();
        /// <summary>
        /// Copy of input made on leaving the first split. It is scored against the non-dog
        /// positions.
        /// </summary>
        private readonly List<int> firstAnimalInput = new List<int>();
        
        /// <summary>
        /// Recent correctness results. Head is read as the latest result and [1] as the one before
        /// it. ExplanationEnter recreates it with a capacity equal to the size of the practice
        /// list.
        /// </summary>
        private RingBuffer<bool> lastResponsesCorrect = new RingBuffer<bool>(2);
        
        // Input Counter used for displaying the input number on each button.
        private int inputCounter = 1;

        // The index of the first animal in the input list.
        private int lastFirstAnimalIndex = 0;
        
        /// <summary>
        /// Built in PrepareAssessment and set to null in FocusLost. Update's null-conditional call
        /// skips it while it does not exist.
        /// </summary>
        private StateMachine<CorsiStateBool, CorsiStateTrigger> corsiStateMachine;
        
        #endregion
        
        #region Constructor


        
        #endregion
        /// <summary>
        /// Shared source for every coin flip in the animal randomizers and the first-stimulus
        /// choice.
        /// </summary>
        private readonly System.Random rand = new System.Random();
        
        #region GameMode Methods
        /// <summary>
        /// Runtime context given to the stage info for parameter setup. EndEnter passes it back so
        /// the stage info can fill in outputs.
        /// </summary>
        private GlobalRuntimeContext scriptContext;
        private CorsiBlocksStageInfo corsiBlocksStageInfo;   // Scriptable Stage Info object
        
        #region Configuration

        /// <summary>
        /// Read-only view of the options loaded by ApplyConfiguration. It is null until
        /// PrepareAssessment has run.
        /// </summary>
        public ConfigurationOptions Configuration
        {
            get { return configuration; }
        }
        
        /// <summary>
        /// Each StringFieldDisplay gives a key, a display name and default text for one property
        /// below. The engine fills the braced placeholders with string.Replace, so a placeholder
        /// only works if its exact spelling and case are kept.
        /// </summary>
        [PropertyChoiceTitle("Corsi Options", "CorsiOptions")]
        [StringFieldDisplay("DoneButton", "Done Button", "Done")]
        [StringFieldDisplay("WatchButton", "Watch Button", "Watch")]
        [StringFieldDisplay("YourTurnButton", "Your Turn Button", "Your Turn")]
        [StringFieldDisplay("PracticeButton", "Practice Button", "Practice")]
        [StringFieldDisplay("StartButton", "Start Button", "Start")]
        [StringFieldDisplay("LoadingButton", "Loading Button", "Loading...")]
        [StringFieldDisplay("ReadyButton", "Ready Button", "Ready")]
        [StringFieldDisplay("DragButton", "Drag Button", "Drag")]
        [StringFieldDisplay("ContinueButton", "Continue Button", "Continue")]
        [StringFieldDisplay("QuitButton", "Quit Button", "Quit")]
        [StringFieldDisplay("ClearButton", "Clear Button", "Clear")]
        [StringFieldDisplay("StimulusNameBlocks", "Stimulus Name: Blocks", "Blocks")]
        [StringFieldDisplay("StimulusNameMonkeys", "Stimulus Name: Monkeys", "Monkeys")]
        [StringFieldDisplay("StimulusNameGophers", "Stimulus Name: Gophers", "Gophers")]
        [StringFieldDisplay("StimulusNameDogsMonkeys", "Stimulus Name: Dogs and Monkeys", "Dogs and Monkeys")]
        [StringFieldDisplay("StimulusNameDogsGophers", "Stimulus Name: Dogs and Gophers", "Dogs and Gophers")]
        [StringFieldDisplay("StimulusActionAppear", "Stimulus Action: Appear", "appear")]
        [StringFieldDisplay("StimulusActionChangeColor", "Stimulus Action: Change Color", "change color")]
        [StringFieldDisplay("SelectGophers", "Select Gophers", "Select Gophers")]
        [StringFieldDisplay("ClearGophers", "Clear Gophers", "Clear Gophers")]
        [StringFieldDisplay("SelectMonkeys", "Select Monkeys", "Select Monkeys")]
        [StringFieldDisplay("ClearMonkeys", "Clear Monkeys", "Clear Monkeys")]
        [StringFieldDisplay("SelectDogs", "Select Dogs", "Select Dogs")]
        [StringFieldDisplay("ClearDogs", "Clear Dogs", "Clear Dogs")]
        [StringFieldDisplay("TaskNameSimpleCorsi", "Task Name: Simple Corsi", "Simple Corsi")]
        [StringFieldDisplay("TaskNameComplexCorsi", "Task Name: Complex Corsi", "Complex Corsi")]
        [StringFieldDisplay("TaskNameSequencingCorsi", "Task Name: Sequencing Corsi", "Sequencing Corsi")]
        [StringFieldDisplay("ExplanationAssessment", "Explanation: Assessment", "Assessment")]
        [StringFieldDisplay("ExplanationNameReverse", "Explanation: Name Reverse", "Reverse")]
        [StringFieldDisplay("ExplanationOrderSame", "Explanation: Order Same", "same")]
        [StringFieldDisplay("ExplanationOrderReverse", "Explanation: Order Reverse", "reverse")]
        [MultiLineStringFieldDisplay("ExplanationComplexDesc", "Explanation: Complex Desc", "You will also have to perform a sorting task after the {NAME} {ACTION}. Drag the <color=yellow>monkey</color> to the <color=yellow>banana</color> or the <color=red>dog</color> to the <color=red>bone</color>. Make sure you get this right at least 85% of the time or you may have to retake the assessment.")]
        [MultiLineStringFieldDisplay("ExplanationSequencingDesc", "Explanation: Sequencing Desc", "The selection process will be split.\n Step 1: Select only the locations of the <b>{ANIMAL}</b> in the sequence first, then hit submit.\n Step 2: Select the locations of the <b>dogs</b> in the order they appeared in the sequence and hit submit again.")]
        [StringFieldDisplay("PracticeTitle", "Practice Title", "{ForwardOrReverse} {CorsiTaskName} Practice")]
        [MultiLineStringFieldDisplay("PracticeDesc", "Practice Desc", "You will see a sequence of {NAME} that {ACTION}. Watch closely, and after the sequence is finished, you should tap on the {NAME} in the <b>{ORDER}</b> order they {ACTION}.")]
        [StringFieldDisplay("PracticeAgain", "Practice Again", "It looks like there were a couple errors. Go ahead and try it again.")]
        [StringFieldDisplay("AssessmentTitle", "Assessment Title", "{ForwardOrReverse} {CorsiTaskName} Assessment")]
        [StringFieldDisplay("EndScreenTitle", "End Screen Title", "You're Done!")]
        [StringFieldDisplay("EndScreenDesc", "End Screen Desc", "You are finished with the {CorsiTaskName} task.")]
        [StringFieldDisplay("EndScreenAccuracy", "End Screen Accuracy", "Accuracy")]
        [StringFieldDisplay("EndScreenSpanLevel", "End Screen Span Level", "Span Level")]
        [StringFieldDisplay("WatchStimulusDesc", "Watch Stimulus Desc", "Watch {NAME}")]
        [StringFieldDisplay("YourTurnStimulusDesc", "Your Turn Stimulus Desc", "Select {NAME}")]
        [StringFieldDisplay("CorsiBlocksTitle", "Corsi Blocks Title", "Corsi Blocks")]
        public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
        {
            // Fixed stage name reported through IBatteryStageConfiguration.
            public string BatteryStageName
            {
                get { return "Corsi"; }
            }
            
            // Each DisplayInputField key matches a StringFieldDisplay key on the class. That match
            // is how a property gets its label and default.
            [DisplayInputField("DoneButton")]
            public string DoneButton { get; set; }

            [DisplayInputField("WatchButton")]
            public string WatchButton { get; set; }

            [DisplayInputField("YourTurnButton")]
            public string YourTurnButton { get; set; }
            [DisplayInputField("PracticeButton")]
            public string PracticeButton { get; set; }

            [DisplayInputField("StartButton")]
            public string StartButton { get; set; }

            [DisplayInputField("LoadingButton")]
            public string LoadingButton { get; set; }

            [DisplayInputField("ReadyButton")]
            public string ReadyButton { get; set; }

            [DisplayInputField("DragButton")]
            public string DragButton { get; set; }
            [DisplayInputField("ContinueButton")]
            public string ContinueButton { get; set; }

            [DisplayInputField("QuitButton")]
            public string QuitButton { get; set; }

            [DisplayInputField("ClearButton")]
            public string ClearButton { get; set; }

            [DisplayInputField("StimulusNameBlocks")]
            public string StimulusNameBlocks { get; set; }

            [DisplayInputField("StimulusNameMonkeys")]
            public string StimulusNameMonkeys { get; set; }

            [DisplayInputField("StimulusNameGophers")]
            public string StimulusNameGophers { get; set; }

            [DisplayInputField("StimulusNameDogsMonkeys")]
            public string StimulusNameDogsMonkeys { get; set; }

            [DisplayInputField("StimulusNameDogsGophers")]
            public string StimulusNameDogsGophers { get; set; }

            [DisplayInputField("StimulusActionAppear")]
            public string StimulusActionAppear { get; set; }

            [DisplayInputField("StimulusActionChangeColor")]
            public string StimulusActionChangeColor { get; set; }

            [DisplayInputField("SelectGophers")]
            public string SelectGophers { get; set; }

            [DisplayInputField("ClearGophers")]
            public string ClearGophers { get; set; }

            [DisplayInputField("SelectMonkeys")]
            public string SelectMonkeys { get; set; }

            [DisplayInputField("ClearMonkeys")]
            public string ClearMonkeys { get; set; }

            [DisplayInputField("SelectDogs")]
            public string SelectDogs { get; set; }

            [DisplayInputField("ClearDogs")]
            public string ClearDogs { get; set; }

            [DisplayInputField("TaskNameSimpleCorsi")]
            public string TaskNameSimpleCorsi { get; set; }

            [DisplayInputField("TaskNameComplexCorsi")]
            public string TaskNameComplexCorsi { get; set; }

            [DisplayInputField("TaskNameSequencingCorsi")]
            public string TaskNameSequencingCorsi { get; set; }

            [DisplayInputField("ExplanationAssessment")]
            public string ExplanationAssessment { get; set; }

            [DisplayInputField("ExplanationNameReverse")]
            public string ExplanationNameReverse { get; set; }

            [DisplayInputField("ExplanationOrderSame")]
            public string ExplanationOrderSame { get; set; }

            [DisplayInputField("ExplanationOrderReverse")]
            public string ExplanationOrderReverse { get; set; }

            // ExplanationEnter replaces {NAME}, {ACTION} and {ANIMAL} in this text, then appends
            // it after a blank line for ComplexCorsi only.
            [DisplayInputField("ExplanationComplexDesc")]
            public string ExplanationComplexDesc { get; set; }

            // Only {ANIMAL} is replaced here. The result is appended for SequencingCorsi only.
            [DisplayInputField("ExplanationSequencingDesc")]
            public string ExplanationSequencingDesc { get; set; }

            // {ForwardOrReverse} and {CorsiTaskName} are filled in ExplanationEnter.
            // AssessmentTitle below is handled the same way.
            [DisplayInputField("PracticeTitle")]
            public string PracticeTitle { get; set; }

            // {NAME}, {ACTION} and {ORDER} are replaced. {ORDER} comes from ExplanationOrderSame
            // or ExplanationOrderReverse, depending on the stage.
            [DisplayInputField("PracticeDesc")]
            public string PracticeDesc { get; set; }

            [DisplayInputField("PracticeAgain")]
            public string PracticeAgain { get; set; }

            [DisplayInputField("AssessmentTitle")]
            public string AssessmentTitle { get; set; }

            [DisplayInputField("EndScreenTitle")]
            public string EndScreenTitle { get; set; }

            // EndEnter fills {CorsiTaskName} and, when scores are shown, appends the accuracy and
            // span lines.
            [DisplayInputField("EndScreenDesc")]
            public string EndScreenDesc { get; set; }

            [DisplayInputField("EndScreenAccuracy")]
            public string EndScreenAccuracy { get; set; }

            [DisplayInputField("EndScreenSpanLevel")]
            public string EndScreenSpanLevel { get; set; }

            // StimInDemo and StimInSelection replace {NAME} in these two prompts with
            // stimulusName.
            [DisplayInputField("WatchStimulusDesc")]
            public string WatchStimulusDesc { get; set; }

            [DisplayInputField("YourTurnStimulusDesc")]
            public string YourTurnStimulusDesc { get; set; }

            [DisplayInputField("CorsiBlocksTitle")]
            public string CorsiBlocksTitle { get; set; }
        }
        
        #endregion
        
        #region Unity Awake, Update, and Highlighter Methods
        
        /// <summary>
        /// Caches the components and connects the listeners. Every later method relies on
        /// corsiButtons and corsiButtonControllers being the same length as corsiButtonObjects and
        /// aligned with it.
        /// </summary>
        private void Awake()
        {
            corsiButtons = new Button[corsiButtonObjects.Length];
            corsiButtonControllers = new CorsiButtonController[corsiButtonObjects.Length];
            
            // Each object must have a Button and a CorsiButtonController somewhere in its
            // hierarchy; the ID of both is the array position.
            for (int i = 0; i < corsiButtonObjects.Length; i++)
            {
                corsiButtons[i] = corsiButtonObjects[i].GetComponentInChildren<Button>();
                corsiButtonControllers[i] = corsiButtonObjects[i].GetComponentInChildren<CorsiButtonController>();
            }
            
            // These Text references are written by the state callbacks, ShowStatsPanel and
            // ApplyConfiguration, so they must be cached before PrepareAssessment is called.
            playButtonText = playButton.GetComponentInChildren<Text>();
            submitButtonText = submitButton.GetComponentInChildren<Text>();
            clearButtonText = clearButton.GetComponentInChildren<Text>();
            menuButtonText = menuButton.GetComponentInChildren<Text>();

            // The play, submit and clear listeners only set flags. The state updates read the
            // flags, so a click outside the state that expects it is kept until that state looks
            // at it.
            playButton.onClick.AddListener(() =>
            {
                playClicked = true;
            });
            submitButton.onClick.AddListener(() =>
            {
                submitClicked = true;
            });
            clearButton.onClick.AddListener(() =>
            {
                clearClicked = true;
            });
            menuButton.onClick.AddListener(MenuClick);

            for (int i = 0; i < corsiButtons.Length; i++)
            {
                // A local copy is captured so that each lambda keeps its own ID. Capturing the
                // loop variable i would give every listener the value i has after the loop ends.
                int buttonID = i;
                // Assign the unique choice each button corresponds to.
                corsiButtons[i].onClick.AddListener(() =>
                {
                    CorsiButtonClick(buttonID);
                });
                // Give every button access to their ID.
                corsiButtonControllers[i].SetButtonID(buttonID);
               

            }
            
            // Allows PopNext to keep drawing from the distractor bags across many trials.
            isDogDistractorStimBag.AutoRefill = true;
            boneOnLeftBag.AutoRefill = true;

        }

        /// <summary>
        /// Records every mouse-down time before the state machine runs, so a press that triggers a
        /// click on this frame already has its dwell start.
        /// </summary>
        private void Update()
        {
            if (Input.GetMouseButtonDown(0)) // This logs when a subject presses a button
            {
                buttonDownTime = Epoch.Time;
            }
            
            corsiStateMachine?.Update();
        }
        
        #endregion

        #region Callbacks

        /// <summary>
        /// Marks the start of the assessment and resets the longest-length markers to -1, their
        /// "not reached" value.
        /// </summary>
        public override void FocusAcquired()
        {
            assessmentStartTime = Epoch.Time;

            longestForwardSequenceLength = -1;
            longestReverseSequenceLength = -1;
            
            taskFinished = false;
        }

        /// <summary>
        /// Setting the state machine to null stops Update from driving it. The logs and context are
        /// dropped until PrepareAssessment supplies new ones.
        /// </summary>
        public override void FocusLost()
        {
            trialLog = null;
            actionLog = null;

            corsiStateMachine = null;
            scriptContext = null;
            
            longestForwardSequenceLength = -1;
            longestReverseSequenceLength = -1;
        }

        #endregion

        #region PANEL - GameMode Methods

        /// <summary>
        /// Entry point for a run. The order matters: configuration before any label is used,
        /// parameters before the mode and algorithm are read, and logs before the machine starts
        /// and begins logging.
        /// </summary>
        public void PrepareAssessment(CorsiBlocksStageInfo corsiBlocksStageInfo, GlobalRuntimeContext runtimeContext)
        {
            scriptContext = runtimeContext;
            this.corsiBlocksStageInfo = corsiBlocksStageInfo;

            // Must come before the state machine starts, because state callbacks read
            // configuration labels.
            ApplyConfiguration();

            // Parameters are initialised from the context before CorsiMode, CorsiStimulusType,
            // CorsiTask and the algorithm are read.
            corsiBlocksStageInfo.InitializeParameters(scriptContext);

            currentMode = corsiBlocksStageInfo.CorsiMode;
            currentStimulusType = corsiBlocksStageInfo.CorsiStimulusType;
            corsiTask = corsiBlocksStageInfo.CorsiTask;

            // Lives mode starts with full lives. Min and max go through Math.Min and Math.Max, so
            // swapped settings still give an ordered range; for example, min 6 and max 3 becomes 3
            // to 6.
            if (corsiBlocksStageInfo.Algorithm is CorsiBlocksLivesAlgorithm algorithmLives)
            {
                livesAlgorithmEnabled = true;
                isCustomTrial = false;

                lifeMaximum = algorithmLives.MaxLives;
                lives = lifeMaximum;

                maxTrialsPerSequenceLength = algorithmLives.MaxTrialsPerSequenceLength;
                // With these two values, minSequenceLength never exceeds maxSequenceLength.
                minSequenceLength = Math.Min(algorithmLives.MinSequenceLength, algorithmLives.MaxSequenceLength);
                maxSequenceLength = Math.Max(algorithmLives.MinSequenceLength, algorithmLives.MaxSequenceLength);
            }
            else if (corsiBlocksStageInfo.Algorithm is CorsiBlocksStandardAlgorithm algorithmNonLives)
            {
                livesAlgorithmEnabled = false;
                isCustomTrial = false;

                // The standard algorithm also reads the threshold that SequenceLengthHandler and
                // SequenceStateAdvancer compare against.
                automaticAdvanceSequenceLengthThreshold = algorithmNonLives.SequenceLengthThreshold;
                maxTrialsPerSequenceLength = algorithmNonLives.MaxTrialsPerSequenceLength;
                minSequenceLength = Math.Min(algorithmNonLives.MinSequenceLength, algorithmNonLives.MaxSequenceLength);
                maxSequenceLength = Math.Max(algorithmNonLives.MinSequenceLength, algorithmNonLives.MaxSequenceLength);
            }
            else if (corsiBlocksStageInfo.Algorithm is CorsiBlocksCustomTrialLength)
            {
                livesAlgorithmEnabled = false;
                isCustomTrial = true;
               
                corsiBlocksStageInfo.CurrentValuesValid();
                
                // One trial per list entry, so each custom length is presented once before moving
                // on.
                maxTrialsPerSequenceLength = 1;
                
                sequenceList.Clear();
                customTrialLength.Clear();
                // ResetStageValues reads isCustomTrial, which is set just above, so sequenceLength
                // starts at index 0.
                ResetStageValues();
                ClearInputForNewSequence();
                
                // The custom list is read from a static on CorsiBlocksCustomTrialLength, not from
                // the stage info instance.
                for (int i = 0; i < CorsiBlocksCustomTrialLength.CustomLengthTrialList.Count; ++i)
                {
                    customTrialLength.Add(CorsiBlocksCustomTrialLength.CustomLengthTrialList[i]);
                }

                minSequenceLength = 0;
                maxSequenceLength = CorsiBlocksCustomTrialLength.CustomLengthTrialList.Count - 1; // Total number of trials - 1 for lists.
            }
            else
            {
                Debug.LogError("Unknown algorithm type: " + corsiBlocksStageInfo.Algorithm.GetType().Name);
            }

            // Log names come from the task enum name; for example, CorsiTask.SimpleCorsi gives
            // SimpleCorsiTrial and SimpleCorsiAction.
            trialLog = LogManager.CreateGeneralLog(string.Format("{0}Trial", corsiTask), corsiBlocksStageInfo.Serialize(), runtimeContext.Serialize());
            actionLog = LogManager.CreateGeneralLog(string.Format("{0}Action", corsiTask), corsiBlocksStageInfo.Serialize(), runtimeContext.Serialize());

            // A new machine is built on each call, so states from an earlier run are not reused.
            corsiStateMachine = ConstructStateMachine();
            corsiStateMachine.Start();

        }

        /// <summary>
        /// Before the task finishes, asks for confirmation and aborts the battery on Yes. After
        /// EndEnter, it either aborts a finished server battery or advances to the next battery
        /// stage.
        /// </summary>
        private void MenuClick()
        {
            if (taskFinished)
            {
                // Both the server task-ended check and the battery-ended flag must be true. The
                // flags are cleared before the abort so they do not carry over.
                if (LogManager.hasServerTaskEnded() && LogManager.serverBatteryEnded)
                {
                    LogManager.serverTaskEnded = false;
                    LogManager.serverBatteryEnded = false;
                    BatteryManager.AbortServerBattery();
                    return;
                }
                
                BatteryManager.AdvanceBatteryStage();
                return;
            }

            // Only the Yes response aborts. No leaves the task running, and any other response is
            // logged as an error.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.AbortCancel, "Confirm Quit",
                "Are you sure you want to quit the current battery?",
                response =>
                {
                    switch (response)
                    {
                        case ModalDialog.Response.Yes:
                            BatteryManager.AbortBattery();
                            break;
                        case ModalDialog.Response.No:
                            break;
                        default:
                            Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                            break;
                    }
                });
        }

        /// <summary>
        /// Writes one action-log entry. The codes used in this class are 1 for a Corsi button
        /// press, 0 for a clear and 9 for a submit, and button_pressed is -1 when no button
        /// applies.
        /// </summary>
        private void LogAction(int action, int buttonPressed, bool timeOut)
        {
            double endTime = Epoch.Time;
            // dwell_time is measured from the latest mouse-down recorded in Update to now;
            // response_time is the absolute epoch time.
            actionLog.LogJsonObject(new JsonObject
            {
                {"task", corsiTask.ToString()},
                {"trial", trialNumber},
                {"action", action},
                {"button_pressed", buttonPressed},
                {"time_out", timeOut},
                {"dwell_time", endTime - buttonDownTime},
                {"response_time", endTime} 
            });
        }

        /// <summary>
        /// Scores the current response, updates the counters and logs, records the result in the
        /// ring buffer and hands control to the ITI. It runs from the selection and second-split
        /// updates on submit or timeout, and timeOut is only logged.
        /// </summary>
        private void SubmitSelection(bool timeOut)
        {
            // Resetting the flag here stops the same click from triggering another submission on
            // the next frame.
            submitClicked = false;
            inputCounter = 1;
            
            string targetSequence = "";
            string responseSequence = "";
            
            bool correctness;
            int rightCorrect;
            int rightWrongSpot;
            
            // Check if the user's input is correct. rightCorrect = number of correct inputs in right spot. rightWrongSpot = number right but in wrong spot.
            (correctness, rightCorrect, rightWrongSpot) = CheckInputCorrectness();

            // Practice trials skip all logging and totals. Only their misses count, in
            // trialErrors, which PracticeStageAdvance reads.
            if (stage != CorsiStage.ForwardPractice && stage != CorsiStage.ReversePractice)
            {
                numCorrectResponsesInCorrectSpot += rightCorrect;
                numCorrectResponsesInWrongSpot += rightWrongSpot;
                
                if ((rightCorrect + rightWrongSpot) == currentSequence.Count)
                {
                    totalImperfectSequence++;
                }

                // This logs all the data about the sequence, what was shown, and what was put in
                if (input.Count == 0)
                {
                    // An empty response counts as no response and is also scored by
                    // CheckInputCorrectness like any other answer.
                    noResponse++;
                }
                else
                {
                    for (int i = 0; i < input.Count; i++)
                    {
                        responseSequence += indexToLabelMap[input[i]].ToString();
                    }
                }

                // The target is logged in presentation order even in reverse stages, while scoring
                // uses the reversed order.
                for (int i = 0; i < currentSequence.Count; i++)
                {
                    targetSequence += indexToLabelMap[currentSequence[i]].ToString();
                }

                if (correctness == false)
                {
                    misses++;
                }
                else
                {
                    hits++;
                    lastCorrectSequenceLength = currentSequence.Count;
                }

                double responseSubmitTime = Epoch.Time;
                trialLog.LogJsonObject(new JsonObject
                {
                    {"task", corsiTask.ToString()},
                    {"stage", stage.ToString()},
                    {"trial", trialNumber},
                    {"target_sequence", targetSequence},
                    {"response_sequence", responseSequence},
                    {"perfect_answer", correctness},
                    {"clear_count", clearCount},
                    {"presentation_time", trialStartTime},
                    {"response_start_time", responseStartTime},
                    {"response_submit_time", responseSubmitTime},
                });

                // Submission entry in the action log, sent after the trial entry and flagged with
                // whether it came from a timeout.
                LogAction(9, -1, timeOut);
            }
            else
            {
                if (correctness == false)
                {
                    // Any wrong practice answer makes the first completed practice round trigger
                    // the remedial explanation.
                    trialErrors++;
                }
            }

            // Prepare for next trial
            trialNumber++;
            // This count indexes sequenceList in PreCueEnter and is compared with
            // maxTrialsPerSequenceLength in the ITI handlers.
            numTrialsAtSequenceCount++;
            // The ITI decisions depend on this result being added before ITI() is called.
            lastResponsesCorrect.Add(correctness);
            
            // Restores the stimuli after a response: sequencing buttons reveal their animals
            // again, and animals in the other animal modes are lowered.
            for (int i = 0; i < corsiButtonControllers.Length; i++)
            {
                if (corsiTask == CorsiTask.SequencingCorsi)
                {
                    corsiButtonControllers[i].RevealAnonymous();
                } else if (currentStimulusType != CorsiStimulusType.Blocks)
                {
                    corsiButtonControllers[i].GoDown();
                }
            }
            
            ITI();
        }

        // Make button choices match their random assigned numbers
        private void CorsiButtonClick(int buttonID)
        {
            // The first press enables submit and relabels it Done; StimInSelection leaves it
            // disabled until then.
            submitButtonText.text = configuration.DoneButton;
            submitButton.interactable = true;
            input.Add(buttonID);

            // Numbers the pressed button with its position in input. Sequencing replaces this just
            // below with the count for the current phase.
            corsiButtons[buttonID].GetComponentInChildren<Text>().text = input.Count.ToString();

            // In sequencing the number restarts for each phase. For example, after two first-phase
            // presses, the first dog press shows 1 even though input holds three IDs.
            if (corsiTask == CorsiTask.SequencingCorsi)
            {
                corsiButtonControllers[buttonID].RevealAnonymous();
                corsiButtons[buttonID].GetComponentInChildren<Text>().text = inputCounter.ToString();
                inputCounter++;
            } else if (currentStimulusType != CorsiStimulusType.Blocks)
            {
                corsiButtonControllers[buttonID].GoDown();
            }

            // Practice presses are not written to the action log.
            if (stage != CorsiStage.ForwardPractice && stage != CorsiStage.ReversePractice)
            {
                LogAction(1, buttonID, false);
            }
            // Restart the selection time limit after each press.
            endTime = Time.time + SELECTION_TIME;
        }

        /// <summary>
        /// Undoes only the presses of the current phase and restarts the selection timer.
        /// </summary>
        private void ClearInput()
        {
            clearClicked = false;
            endTime = Time.time + SELECTION_TIME;

            // Which input is cleared depends on the state name, which is why the name constants
            // must match the state names.
            if (corsiStateMachine.CurrentState.Name == FIRST_SPLIT_SELECTION_STATE_NAME)
            {
                firstAnimalInput.Clear();
                input.Clear();
            }
            else if (corsiStateMachine.CurrentState.Name == SECOND_SPLIT_SELECTION_STATE_NAME)
            {
                // Remove all inputs from the second animal split
                secondAnimalInput.Clear();
                // Removes only the second-phase presses. For example, with input [3,5,7,9] and
                // lastFirstAnimalIndex 1, RemoveRange(2, 2) leaves [3,5]; with no first-phase
                // presses the index is -1 and everything is removed.
                input.RemoveRange(lastFirstAnimalIndex + 1, input.Count - 1 - lastFirstAnimalIndex);
            }
            else
            {
                input.Clear();
            }

            // Every visible number is cleared, including first-phase numbers when clearing in the
            // second phase; SplitSelection2Enter has already cleared those.
            inputCounter = 1;
            ClearStimuliNumbers();
            for (int i = 0; i < corsiButtonControllers.Length; i++)
            {
                if (corsiTask == CorsiTask.SequencingCorsi)
                {
                    corsiButtonControllers[i].MakeAnonymous();
                } else if (currentStimulusType != CorsiStimulusType.Blocks)
                {
                    corsiButtonControllers[i].GoUp();
                }
            }

            // Counts every clear, including practice ones, and the count goes into the trial log.
            clearCount++;
            if (stage != CorsiStage.ForwardPractice && stage != CorsiStage.ReversePractice)
            {
                LogAction(0, -1, false);
            }

        }


        /// <summary>
        /// Drops everything tied to the finished sequence. Setting isFirstDemoOfSequence makes the
        /// next PreCueEnter build a new currentSequence from sequenceList.
        /// </summary>
        private void ClearInputForNewSequence()
        {
            if (corsiTask == CorsiTask.SequencingCorsi)
            {
                firstAnimalInput.Clear();
                secondAnimalInput.Clear();
            }

            input.Clear();
            ClearStimuliNumbers();
            currentSequence.Clear();
            displayIndex = 0;
            clearCount = 0;
            isFirstDemoOfSequence = true;
        }
        
        // Advance to Next Stage or End
        private void NextStageOrEnd()
        {
            // PeekNextStage decides whether another stage exists, and NextStage then moves to it
            // before its explanation is shown.
            if (!PeekNextStage())
            {
                End();
            }
            else
            {
                NextStage();
                Explanation();
            }
        }
        
        // Fancy resolution
        private void SequenceStateAdvancer()
        {
            // Decides, after the length has been adjusted, whether to run another trial or leave
            // the stage. Each branch requires at least one recorded result, so an empty buffer
            // always goes on to PreCue.
            bool sequenceStageAdvance = false;
            
            // Lives mode ends the stage when lives reach zero, or when the length has passed
            // maxSequenceLength and the latest answer was correct.
            if (livesAlgorithmEnabled)
            {
                if (lastResponsesCorrect.Count > 0 && (lives <= 0 || (sequenceLength > maxSequenceLength && lastResponsesCorrect.Head)))
                {
                    sequenceStageAdvance = true;
                }
            }
            else if (isCustomTrial)
            {
                // A custom list ends the stage once the number of submissions reaches the list
                // length.
                if (lastResponsesCorrect.Count > 0 && trialNumber >= customTrialLength.Count)
                {
                    sequenceStageAdvance = true;
                }
            }
            else
            {
                // Standard mode ends the stage in two cases, both after the trials at the current
                // length are used up. At or past the maximum, at least one of the last two must be
                // correct; at or past the threshold, both must be wrong. Example with threshold 5
                // and 2 trials: two misses at length 5 end the stage.
                if (lastResponsesCorrect.Count > 0 && ((sequenceLength >= maxSequenceLength && numTrialsAtSequenceCount >= maxTrialsPerSequenceLength && (lastResponsesCorrect.Head || (lastResponsesCorrect.Count > 1 ? lastResponsesCorrect[1] : false)))
                || (sequenceLength >= automaticAdvanceSequenceLengthThreshold && numTrialsAtSequenceCount >= maxTrialsPerSequenceLength && (!lastResponsesCorrect.Head && (lastResponsesCorrect.Count > 1 ? !lastResponsesCorrect[1] : true)))))
                {
                    sequenceStageAdvance = true;
                }
            }

            // When the stage goes on, the next trial starts at PreCue and skips the explanation.
            if (sequenceStageAdvance == false)
            {
                PreCue();
            }
            else
            {
                NextStageOrEnd();
                // Lives are refilled after the stage change, so the next stage starts with
                // lifeMaximum.
                lives = lifeMaximum;

            }
        }

        // Lives will decrement with one incorrect response, but continue on the next response.
        // Two consecutive incorrect responses at the smallest allowed sequence length, will end the task.
        // Lives will reset to default value when both lives deplete or after the next stage.
        private void LivesHandler()
        {

            // Incorrect Scenario
            // When in lives mode, if the last two responses were both incorrect, decrement lives
            if (lastResponsesCorrect.Count > 1 && livesAlgorithmEnabled && !lastResponsesCorrect.Head && (lastResponsesCorrect.Count > 1 ? !lastResponsesCorrect[1] : true))
            {
                // Costs one life only when the buffer holds two results and both are wrong.
                // Example with two lives at the minimum length: a first pair of misses leaves one
                // life, the buffer is cleared, and a second pair leaves zero, which ends the
                // stage.
                lives--;
            }
        }

        // Determines how to proceed with next sequence (either different length or same length)
        private void SequenceLengthHandler()
        {
            // An empty buffer means the stage has just started, so the first list is drawn at the
            // reset length.
            if (lastResponsesCorrect.Count > 0)
            {
                // if lives are enabled use it to determine how to adjust sequence length
                if (livesAlgorithmEnabled)
                {
                    // In lives mode a correct latest answer always lengthens the sequence, however
                    // many trials have been run at this length.
                    if (lastResponsesCorrect.Head) // If you get the last one right regardless of how many you have, the sequence goes forward
                    {
                        PrepareNextSequence();
                    }
                    else if (numTrialsAtSequenceCount >= maxTrialsPerSequenceLength && (lastResponsesCorrect.Head || (lastResponsesCorrect.Count > 1 ? lastResponsesCorrect[1] : false))) // If you miss one (but had at least one correct previously) at max, then sequence doesn't go forward
                    {
                        // After all trials at this length, one correct answer among the last two
                        // is enough to lengthen the sequence.
                        PrepareNextSequence();
                    }
                    else if (sequenceLength > minSequenceLength && lastResponsesCorrect.Count > 1 &&
                             !lastResponsesCorrect.Head && (lastResponsesCorrect.Count > 1 ? !lastResponsesCorrect[1] : true))
                        // There is more than 1 buffer slot and you missed the last two in a row, and the min threshold is below the current length. The sequence goes back (by 2).
                    {
                        // Two misses in a row above the minimum drop the length by two, to at
                        // least 2 (or 0 for custom lists). Example: misses at length 3 with two
                        // trials give 1, which is raised to 2, and a new list is drawn.
                        sequenceLength = sequenceLength - 2;
                        if (isCustomTrial)
                        {
                            if (sequenceLength < 0)
                            {
                                sequenceLength = 0;
                            }
                        }
                        else
                        {
                            if (sequenceLength < 2)
                            {
                                sequenceLength = 2;
                            }
                        }

                        // A new list and a trial count of zero mean PreCueEnter starts from the
                        // first entry at the new length.
                        GenerateSequence();
                        numTrialsAtSequenceCount = 0;
                    }
                    else if (lastResponsesCorrect.Count >= 2)
                    {
                        // With two results but no length change, the length is kept and a new list
                        // is drawn from the start.
                        GenerateSequence();
                        numTrialsAtSequenceCount = 0;
                    }
                    else
                    {
                        // After a single miss the list is replaced but the trial count is kept, so
                        // the next trial uses the following entry of the new list.
                        GenerateSequence();
                    }
                }
                else
                {
                    // Standard mode only changes length after all trials at this length. It
                    // advances if either of the last two was correct.
                    if (numTrialsAtSequenceCount >= maxTrialsPerSequenceLength && (lastResponsesCorrect.Head || (lastResponsesCorrect.Count > 1 ? lastResponsesCorrect[1] : false))) // If last sequence correct status is true, then go forward
                    {
                        PrepareNextSequence();
                    } else if (numTrialsAtSequenceCount >= maxTrialsPerSequenceLength && sequenceLength < automaticAdvanceSequenceLengthThreshold)
                    {
                        // Below the threshold the length advances even when both answers were
                        // wrong. Example with threshold 5: two misses at length 3 still move to
                        // length 4.
                        PrepareNextSequence();
                    }
                }
                
            }
            // Assessment just starting
            else
            {
                // First trial of an assessment stage. The practice list drawn during the
                // explanation is replaced here at the reset length.
                GenerateSequence();
            }

        }

        // Sets up the next lengthened sequence and adds it to the sequence list
        private void PrepareNextSequence()
        {
            // Records the length just completed before increasing it. Past maxSequenceLength no
            // list is drawn, and SequenceStateAdvancer then ends the stage.
            LongestLengthTracker();
            sequenceLength++;
            if (sequenceLength <= maxSequenceLength)
            {
                GenerateSequence();
                numTrialsAtSequenceCount = 0;
            }
            
        }

        /// <summary>
        /// Updates only the longest mark for the current assessment direction; practice stages
        /// never change it.
        /// </summary>
        private void LongestLengthTracker()
        {
            if (stage == CorsiStage.ForwardSequence)
            {
                if (sequenceLength > longestForwardSequenceLength)
                {
                    longestForwardSequenceLength = sequenceLength;
                }
            }
            else if (stage == CorsiStage.ReverseSequence)
            {
                if (sequenceLength > longestReverseSequenceLength)
                {
                    longestReverseSequenceLength = sequenceLength;
                }
            }
        }
        
        // Establishes which stimulus to display based on the stage and how it will react
        private void SetStimuli()
        {
            // Makes a Button invisible in every interaction state and clears the first Image found
            // in its hierarchy, so only the animal graphics on top remain visible.
            void HideBlocks(Button button) // This is a local function that disables the blank block stimuli.
            {
                var colors = button.colors;
                colors.normalColor = Color.clear;
                colors.highlightedColor = Color.clear;
                colors.pressedColor = Color.clear;
                colors.disabledColor = Color.clear;
                colors.selectedColor = Color.clear;
                button.colors = colors;
                button.GetComponentInChildren<Image>().color = Color.clear;
            }
            
            // Sets the names used in prompts and prepares each controller for the stimulus type.
            // The assignments inside each loop give the same value on every pass.
            switch (currentStimulusType)
            {
                case CorsiStimulusType.Blocks:
                    for (int i = 0; i < corsiButtonControllers.Length; i++)
                    {
                        stimulusName = configuration.StimulusNameBlocks;
                        stimulusAction = configuration.StimulusActionChangeColor;
                        corsiButtonControllers[i].HideCorsiAnimalGroup();
                        corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Block);
                    }
                    break;
                case CorsiStimulusType.Gophers:
                    for (int i = 0; i < corsiButtonControllers.Length; i++)
                    {
                        stimulusName = configuration.StimulusNameGophers;
                        stimulusAction = configuration.StimulusActionAppear;
                        HideBlocks(corsiButtons[i]);
                        corsiButtonControllers[i].ActivateGopher();
                        corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                    }
                    break;
                case CorsiStimulusType.DogsAndMonkeys:
                    for (int i = 0; i < corsiButtonControllers.Length; i++)
                    {
                        stimulusName = configuration.StimulusNameDogsMonkeys;
                        secondAnimalsName = configuration.StimulusNameDogsMonkeys;
                        stimulusAction = configuration.StimulusActionAppear;
                        HideBlocks(corsiButtons[i]);
                        corsiButtonControllers[i].ActivateDogAndMonkey();
                    }
                    break;
                case CorsiStimulusType.DogsAndGophers:
                    for (int i = 0; i < corsiButtonControllers.Length; i++)
                    {
                        stimulusName = configuration.StimulusNameDogsGophers;
                        secondAnimalsName = configuration.StimulusNameDogsGophers;
                        stimulusAction = configuration.StimulusActionAppear;
                        HideBlocks(corsiButtons[i]);
                        corsiButtonControllers[i].ActivateDogAndGopher();
                    }

                    // Only dogs-and-gophers assigns animals here; PreCueEnter randomizes both
                    // mixed types again at the start of every sequence.
                    DogAndMonkeyOrGopherRandomizer();
                    
                    break;
                default:
                    Debug.Log(string.Format("Unrecognized CorsiStimulusType {0}", currentStimulusType));
                    break;
            }
        }

        // Singular Dog and the second animal are being spawned
        private void SingleDogAndMonkeyOrGopherStimulusChooser()
        {
            // Logic to select which animal stimulus should be used based on what was last selected.
            if (lastStimWasDog == true)
            {
                // Alternates the animal at the cued position: dog after a non-dog, gopher or
                // monkey after a dog. For example, with lastStimWasDog false the cues go dog,
                // second animal, dog.
                if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                {
                    corsiButtonControllers[currentSequence[displayIndex]].SetAnimalType(CorsiButtonController.StimulusType.Gopher);   
                } else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                {
                    corsiButtonControllers[currentSequence[displayIndex]].SetAnimalType(CorsiButtonController.StimulusType.Monkey);
                }

                secondAnimalCount++;
                lastStimWasDog = false;
            }
            else
            {
                // The counts updated here are the same totals the fill-in randomizer checks
                // against eachAnimalMax.
                corsiButtonControllers[currentSequence[displayIndex]].SetAnimalType(CorsiButtonController.StimulusType.Dog);
                dogCount++;
                lastStimWasDog = true;
            }
        }

        // Randomly Fills in the glass spheres with their Dog and second animal stimuli.
        private void FillInDogAndMonkeyOrGopherRandomizer()
        {
            // Assigns animals only to positions that were not cued, so the animals chosen during
            // cueing stay as they were shown.
            for (int i = 0; i < corsiButtons.Length; i++)
            {
                if (!currentSequence.Contains(i))
                {
                    // A coin flip picks the animal. When the picked animal's shared total has
                    // reached eachAnimalMax, the other animal is used and its total goes up.
                    if (rand.Next(0, 2) == 0) // If number is even and not dog max yet, spawn dog
                    {
                        if (dogCount < eachAnimalMax)
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Dog);
                            dogCount++;
                        }
                        else
                        {
                            if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                            {
                                corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                            } else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                            {
                                corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Monkey);
                            }
                            secondAnimalCount++;
                        }
                    }
                    else // If number is odd, spawn monkey/gopher. Not primed to work between two animals more than 6 more than the other.
                    {
                        if (secondAnimalCount < eachAnimalMax)
                        {
                            if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                            {
                                corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                            } else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                            {
                                corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Monkey);
                            }
                            secondAnimalCount++;
                        }
                        else
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Dog);
                            dogCount++;
                        }
                        
                    }
                }
            }
        }

        // Completely randomizes the animal/ stimulus a spot will become.
        public void DogAndMonkeyOrGopherRandomizer()
        {
            // Counts start at zero on each call, so with twelve buttons the caps force exactly six
            // dogs and six of the other animal. Once either total reaches six, all remaining
            // buttons go to the other animal.
            int randomizerDogCount = 0;
            int randomizerSecondAnimalCount = 0;
            
            for (int i = 0; i < corsiButtonControllers.Length; i++)
            {
                

                if (rand.Next(0, 2) == 0) // If number is even and not dog max yet, spawn dog
                {
                    if (randomizerDogCount < eachAnimalMax)
                    {
                        corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Dog);
                        randomizerDogCount++;
                    }
                    else
                    {
                        if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                        } else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Monkey);
                        }
                        randomizerSecondAnimalCount++;
                    }
                }
                else // If number is odd, spawn monkey/gopher. Not primed to work between two animals more than 6 more than the other.
                {
                    if (randomizerSecondAnimalCount < eachAnimalMax)
                    {
                        if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                        } else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Monkey);
                        }
                        randomizerSecondAnimalCount++;
                    }
                    else
                    {
                        corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Dog);
                        randomizerDogCount++;
                    }
                }

            }
        }
        

        #region State Machine Callbacks

        /// <summary>
        /// A distractor that times out counts as no response for both the stage and the run, then
        /// continues like an answered one.
        /// </summary>
        private void ResetDistractorTaskWithNoAnswer()
        {
            ResetDistractorTask();
            stageDistractorNoResponse++;
            distractorNoResponse++;
        }

        /// <summary>
        /// Hides the distractor and chooses what follows: another cue if positions remain,
        /// otherwise the first split phase or normal selection.
        /// </summary>
        private void ResetDistractorTask()
        {
            distractorStimulus.gameObject.SetActive(true);
            itiPanel.SetActive(false);
            distractorPanel.SetActive(false);
            distractorLeftDogBone.gameObject.SetActive(false);
            distractorRightDogBone.gameObject.SetActive(false);
            // displayIndex is advanced after the trigger. PreCueEnter does not read it, so the
            // next CueEnter sees the new position.
            if (displayIndex + 1 < currentSequence.Count)
            {
                PreCue();
            }
            else if (corsiTask == CorsiTask.SequencingCorsi)
            {
                SplitSelect1();
            }
            else
            {
                Selection();
            }
            displayIndex++;
        }

        /// <summary>
        /// Stores the latest drop result; DistractorEnded scores whichever value was stored last.
        /// </summary>
        public void DistractorCorrectness(bool correct)
        {
            lastDistractorCorrect = correct;
        }

        /// <summary>
        /// Scores the distractor for both the stage and the run, then continues the cue sequence.
        /// </summary>
        public void DistractorEnded()
        {
            if (lastDistractorCorrect)
            {
                stageDistractorHits++;
                distractorHits++;
            }
            else
            {
                stageDistractorMiss++;
                distractorMiss++;
            }
            ResetDistractorTask();
        }
        
        // Transition Methods
        private void Init()
        {
            // Each of these wrappers fires one CorsiStateTrigger; ConstructStateMachine defines
            // which states have a transition for it.
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Init);
        }

        private void Explanation()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Explanation);
        }

        private void ITI()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.ITI);
        }

        private void PreCue()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.PreCue);
        }

        private void Cue()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Cue);
        }

        private void Selection()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Selection);
        }

        private void SplitSelect1()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.SplitSelect1);
        }

        private void SplitSelect2()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.SplitSelect2);
        }

        private void Distractor()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Distractor);
        }

        private void End()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.End);

        }

        /// <summary>
        /// Returns overall correctness plus the in-place and out-of-place match counts reported by
        /// CorrectnessChecker. In sequencing the two animal groups are checked separately and the
        /// counts added together.
        /// </summary>
        private (bool correct, int rightCorrect, int rightWrongSpot) CheckInputCorrectness()
        {
            bool correctness;
            int rightCorrect = 0;
            int rightWrongSpot = 0;
            
            List<int> tempCurrentSequence = new List<int>();

            // Getting the sequence is reverse order for reverse corsi where it needs to be.
            if (stage >= CorsiStage.ReversePractice)
            {
                // Reverse stages score against the reversed sequence. For example, a sequence of
                // IDs [9,1,5] expects the presses [5,1,9].
                for (int i = currentSequence.Count - 1; i >= 0; i--)
                {
                    tempCurrentSequence.Add(currentSequence[i]);
                }
            }
            else // Forward order.
            {
                for (int i = 0; i < currentSequence.Count; i++)
                {
                    tempCurrentSequence.Add(currentSequence[i]);
                }
            }

            // Check correctness in the regular task or in the sequencing task.
            if (corsiTask == CorsiTask.SequencingCorsi)
            {
                // The sequence is split by each controller's animal type at scoring time. Any
                // non-dog type, gopher or monkey, goes into monkeyList.
                List<int> monkeyList = new List<int>();
                List<int> dogList = new List<int>();
                
                // Split the corsi sequence by animal type.
                for (int i = 0; i < tempCurrentSequence.Count; i++)
                {
                    int sequenceIndex = tempCurrentSequence[i];

                    // The order within each list follows the forward or reversed order built
                    // above.
                    if (corsiButtonControllers[sequenceIndex].CurrentAnimalType == CorsiButtonController.StimulusType.Dog)
                    {
                        dogList.Add(sequenceIndex);
                    }
                    else
                    {
                        monkeyList.Add(sequenceIndex);
                    }
                }
                
                // Check the dogs list separately to the other animal list.
                bool secondAnimalResult;
                (secondAnimalResult, rightCorrect, rightWrongSpot) = CorrectnessChecker.CheckCorrectness(dogList, secondAnimalInput);
                
                // The non-dog positions are checked against the first-phase presses; the dog check
                // just above uses the second phase.
                bool firstAnimalResult;
                int rightFirstAnimal, rightWrongSpotFirstAnimal;
                (firstAnimalResult, rightFirstAnimal, rightWrongSpotFirstAnimal) = CorrectnessChecker.CheckCorrectness(monkeyList, firstAnimalInput);

                rightCorrect += rightFirstAnimal;
                rightWrongSpot += rightWrongSpotFirstAnimal;
                
                // A sequencing trial is correct only when both phases are correct.
                correctness = secondAnimalResult && firstAnimalResult;
            }
            else
            {
                (correctness, rightCorrect, rightWrongSpot) = CorrectnessChecker.CheckCorrectness(tempCurrentSequence, input);
            }

            return (correctness, rightCorrect, rightWrongSpot);
        }

        // This handler advances through the practice stages
        private void PracticeStageAdvance()
        {
            // Once both practice sequences are answered, the stage either repeats through a
            // remedial explanation or moves on. Until then the next practice trial starts.
            if (trialNumber == sequenceList.Count)
            {
                // The remedial repeat is given only when at least one practice answer was wrong
                // and no remedial round has run yet in this run.
                if ((trialErrors > 0) && !remedialDone)
                {
                    remedial = true;
                    Explanation();
                }
                else // No errors or already remedial-ed
                {
                    remedial = false;
                    NextStage();
                    Explanation();
                }
            }
            else
            {
                // The next practice sequence comes from sequenceList at the updated trial count.
                PreCue();
            }
        }

        // This tells the program what to do while there's a lives system
        private void SequenceStateLogisticsController()
        {
            // The order matters: lives are charged on the latest pair, then the length is
            // adjusted, and only then does the advancer decide between another trial and leaving
            // the stage.
            LivesHandler();
            SequenceLengthHandler();

            SequenceStateAdvancer();
            
            // The buffer is cleared after a length change, or after a lost life with a full pair,
            // so the next decision only sees fresh answers at the new length or life count.
            if (prevSequenceLength != sequenceLength || (lives < lifeMaximum && lastResponsesCorrect.Count >= 2))
            {
                prevSequenceLength = sequenceLength;
                lastResponsesCorrect.Clear();
            }

        }
        
        #endregion
        
        #region Setup Methods

        // Clears the numbers off the sphere when going back for a new trial.
        private void ClearStimuliNumbers()
        {
            // Blanks the Text found in each button's hierarchy, which is where the press numbers
            // are written.
            for (int i = 0; i < corsiButtons.Length; i++)
            {
                corsiButtons[i].GetComponentInChildren<Text>().text = "";
            }
        }

        // Resets values that need to return to the defaults at the start of each assessment.
        private void ResetStageValues()
        {
            // Runs at every explanation and resets the counters for one stage. sequenceLength
            // restarts at 2, or at index 0 for custom lists.
            stageDistractorHits = 0;
            stageDistractorMiss = 0;
            stageDistractorNoResponse = 0;
            isFirstDemoOfSequence = true;
            
            trialErrors = 0;
            trialNumber = 0;
            numTrialsAtSequenceCount = 0;
            lastResponsesCorrect.Clear(); 
            sequenceLength = 2;
            if (isCustomTrial == true)
            {
                sequenceLength = 0;
            }
        }

        // The practice rounds are special in that some practice rounds only have two presentations. 
        private void GeneratePracticeSequenceList()
        {
            // Practice always uses two sequences of length 3. PracticeStageAdvance relies on this
            // list's size to know when practice is done.
            sequenceList.Clear();
            sequenceList.Add(allSequences[3].PopNext());
            sequenceList.Add(allSequences[3].PopNext());
        }

        private void GenerateSequence()
        {
            // Custom runs look up the block count in the list. Otherwise sequenceLength is the
            // block count itself.
            if (isCustomTrial)
            {
                GenerateSequenceList(customTrialLength[sequenceLength]);
            }
            else
            {
                GenerateSequenceList(sequenceLength);
            }
            
        }
        
        

        // This method is responsible for selecting new Sequences for the sequenceList for trials of the given sequence length
        private void GenerateSequenceList(int newBlockCount)
        {
            // Draws maxTrialsPerSequenceLength label strings of the given length. The length must
            // have a bag in allSequences, which means 2 to 10.
            sequenceList.Clear();
            for (int i = 0; i < maxTrialsPerSequenceLength; i++)
            {
                sequenceList.Add(allSequences[newBlockCount].PopNext());
            }
        }

        private double CalculateDistractorPercentCorrect()
        {
            // With no distractors yet in this stage, reports 100 so the display starts white.
            if (stageDistractorHits + stageDistractorMiss + stageDistractorNoResponse == 0)
            {
                return 100;
            }
            
            // Example: 5 hits, 1 miss and no timeouts give 83.33, which DistractorEnter floors to
            // 83 and shows in red.
            return (((double) stageDistractorHits) / (stageDistractorHits + stageDistractorMiss + stageDistractorNoResponse)) * 100;
        }

        #endregion
        
        #region State Methods

        private void ShowStatsPanel(bool show, string title = "Title", string textField = "TextField", string playButtonText = "PlayButton")
        {
            // The default arguments serve only the hide calls, where the text content does not
            // matter.
            statsTitle.text = title;
            statsTextField.text = textField;
            statsPanel.SetActive(show);
            this.playButtonText.text = playButtonText;
            playButton.gameObject.SetActive(show);
            // The menu button is shown only with the panel and only when the player data is not
            // locked.
            menuButton.gameObject.SetActive(!PlayerData.GlobalData.IsLocked && show);
        }

        private void ShowITI(bool show)
        {
            itiPanel.SetActive(show);
        }

        private void ShowFeedBack(bool show)
        {
            // Submit and clear are hidden while feedback shows and restored when ITIExit calls
            // this with false.
            submitButton.gameObject.SetActive(!show);
            clearButton.gameObject.SetActive(!show);
            itiPanel.SetActive(show);
            feedbackRoot.SetActive(show);
            // With an empty buffer the feedback images keep their previous state.
            if (lastResponsesCorrect.Count > 0)
            {
                positiveFeedback.gameObject.SetActive(lastResponsesCorrect.Head);
                negativeFeedback.gameObject.SetActive(!lastResponsesCorrect.Head);
            }
        }

        private void ShowDistractor(bool show)
        {
            // The ITI panel is turned on too, so the distractor sits over the covered Corsi
            // buttons.
            itiPanel.SetActive(show);
            distractorPanel.SetActive(show);
        }

        // this method places the panel in watch mode, which means the stimulus buttons on the panel are not interactable
        public void StimInDemo()
        {
            // Used at every cue and after each response. It disables the Corsi buttons and colours
            // them blue, and shows the Watch label with submit and clear disabled.
            submitButton.gameObject.SetActive(true);
            clearButton.gameObject.SetActive(true);
            itiPanel.SetActive(false);
            for (int i = 0; i < corsiButtons.Length; i++)
            {
                corsiButtons[i].interactable = false;
                corsiButtons[i].image.color = Color.blue;
            }

            submitButton.interactable = false;
            clearButton.interactable = false;
            submitButtonText.text = configuration.WatchButton;
            stimTextTitle.GetComponentInChildren<Text>().text = configuration.WatchStimulusDesc.Replace("{NAME}", stimulusName);
        }

        // this method places the panel in Selection mode, which means the stimulus buttons on the panel are
        // interactable
        private void StimInSelection()
        {
            // Sequencing Corsi will have a setup where the recalled animal are known and the unlabelled ones are filled in for the player.
            if (corsiTask == CorsiTask.SequencingCorsi)
            {
                // Positions that were not cued get their animals before being hidden, so every
                // button has a type when the answer is checked.
                FillInDogAndMonkeyOrGopherRandomizer();
            }

            for (int i = 0; i < corsiButtonControllers.Length; i++)
            {
                corsiButtons[i].interactable = true;
                if (corsiTask == CorsiTask.SequencingCorsi)
                {
                    corsiButtonControllers[i].MakeAnonymous();
                } else if (currentStimulusType != CorsiStimulusType.Blocks)
                {
                    corsiButtonControllers[i].GoUp();
                }
            }

            // Submit stays disabled until the first Corsi press, so an empty answer can only be
            // submitted by the timeout.
            submitButtonText.text = configuration.YourTurnButton;
            submitButton.interactable = false;
            stimTextTitle.GetComponentInChildren<Text>().text = configuration.YourTurnStimulusDesc.Replace("{NAME}", stimulusName);
            clearButton.interactable = true;
        }

        #endregion
        
        // Given the current stage, this method detects if this is the last stage in the battery
        // ie, if the last stage effort has been completed, this method will return false
        public bool PeekNextStage()
        {
            // Basic mode never goes into ReversePractice or later. Every other mode may advance
            // until ReverseSequence.
            if (currentMode == CorsiMode.Basic)
            {
                if ((int)stage + 1 < (int)CorsiStage.ReversePractice)
                {
                    return true;
                }

                return false;
            }

            if (currentMode == CorsiMode.BasicBackwards)
            {
                if ((int)stage + 1 <= (int)CorsiStage.ReverseSequence)
                {
                    return true;
                }

                return false;
            }

            else if ((int)stage + 1 <= (int)CorsiStage.ReverseSequence)
            {
                return true;
            }
            return false;
        }

        // This method advances to the next stage (but only is called at stage transitions)
        public void NextStage()
        {
            // Mirrors PeekNextStage's limits, so calling it at the last allowed stage leaves stage
            // unchanged.
            if (currentMode == CorsiMode.Basic)
            {
                if ((int)stage + 1 < (int)CorsiStage.ReversePractice)
                {
                    stage = stage + 1;
                }
            } else if (currentMode == CorsiMode.BasicBackwards)
            {
                if ((int)stage + 1 <= (int)CorsiStage.ReverseSequence)
                {
                    stage = stage + 1;
                }
            }
            else if ((int)stage + 1 <= (int)CorsiStage.ReverseSequence)
            {
                stage = stage + 1;
            }
        }
        
        // This function exists so outside scripts can control the dog and the monkey/gopher randomness
        public void RandomizeLastStimType()
        {
            // Sets whether the first cued animal of the next sequence is a dog: when this flag is
            // false the chooser starts with a dog.
            lastStimWasDog = rand.Next(0, 2) == 0;
        }

        #region State Callbacks

        #region Entry State Callbacks
        
        private void EntryEnter()
        {
            // The entry state moves straight on to Init as soon as the machine starts.
            Init();
        }

        private void EntryUpdate()
        {
            // Also starts Init when play is clicked while this state is still active.
            if (playClicked)
            {
                playClicked = false;
                Init();
            }
        }
        
        #endregion
        
        #region Init State Callbacks
        
        private CorsiStateTrigger? InitEnter()
        {
            // Resets everything for a new run. It restarts each sequence bag, sets task names and
            // instruction time, prepares the stimuli, and chooses the first stage from the mode
            // and whether the tutorial is enabled.
            assessmentStartTime = Epoch.Time;

            // Entries 0 and 1 of allSequences are null, so the null check is needed.
            for (int i = 0; i < allSequences.Length; i++)
            {
                if (allSequences[i] != null)
                {
                    allSequences[i].Reset();    
                }
            }

            // The complex and sequencing tasks have extra instructions and get SELECTION_TIME,
            // longer than the default wait.
            switch (corsiTask)
            {
                case CorsiTask.SimpleCorsi:
                    corsiTaskName = configuration.TaskNameSimpleCorsi;
                    instructionsTimeLimit = DEFAULT_INSTRUCTIONS_TIME;
                    break;
                case CorsiTask.ComplexCorsi:
                    corsiTaskName = configuration.TaskNameComplexCorsi;
                    instructionsTimeLimit = SELECTION_TIME;
                    break;
                case CorsiTask.SequencingCorsi:
                    corsiTaskName = configuration.TaskNameSequencingCorsi;
                    instructionsTimeLimit = SELECTION_TIME;
                    break;
            }
            
            menuButton.gameObject.SetActive(!PlayerData.GlobalData.IsLocked);
            
            // Needs the configuration loaded, since it copies stimulus names and actions from it.
            SetStimuli();

            if (corsiTask == CorsiTask.ComplexCorsi)
            {
                isDogDistractorStimBag.Reset();
                boneOnLeftBag.Reset();
            }

            lastStimWasDog = rand.Next(0, 2) == 0;
            
            // Reset stage specific stats.
            remedialDone = false;
            noResponse = 0;
            hits = 0;
            misses = 0;
            lastCorrectSequenceLength = 0;
            clearCount = 0;
            
            trialErrors = 0;
            trialNumber = 0;
            numTrialsAtSequenceCount = 0;
            sequenceLength = 2;
            if (isCustomTrial == true)
            {
                sequenceLength = 0;
            }
            lastResponsesCorrect.Clear(); 
            remedial = false;
            startOfStage = true;
            isFirstDemoOfSequence = true;

            // Backwards mode starts at a reverse stage; every other mode starts forward. Enabling
            // the tutorial puts practice first.
            if (currentMode == CorsiMode.BasicBackwards)
            {
                stage = corsiBlocksStageInfo.EnableTutorial ? CorsiStage.ReversePractice : CorsiStage.ReverseSequence;
            }
            else
            {
                stage = corsiBlocksStageInfo.EnableTutorial ? CorsiStage.ForwardPractice : CorsiStage.ForwardSequence;
            }
            // This trigger is what the transition from init to explanation listens for.
            return CorsiStateTrigger.Explanation;
        }
        #endregion
        
        #region Explanation State Callbacks
        
        private void ExplanationEnter()
        {
            // Disable the play button, set its color to fading in, and set its text to 'Loading...'.
            playButton.interactable = false;
            // The play button stays disabled and transparent until instructionsTimeLimit has
            // passed.
            playButtonText.color = buttonFadeInStart;

            string statsTitleText = "";
            string statsTextFieldText = "";
            string playButtonLabel = "";

            practiceIndicatorText.text = configuration.ExplanationAssessment;

            // Forward stages leave {ForwardOrReverse} empty and use the same-order wording;
            // reverse stages use the reverse wording.
            if (stage < CorsiStage.ReversePractice)
            {
                forwardOrReverse = "";
                stimulusOrder = configuration.ExplanationOrderSame;
            }
            else
            {
                forwardOrReverse = configuration.ExplanationNameReverse;
                stimulusOrder = configuration.ExplanationOrderReverse;
            }

            // Each explanation starts a fresh stage: the counters are reset, a new practice list
            // is drawn, and the ring buffer is recreated with the list's capacity.
            ResetStageValues();
            GeneratePracticeSequenceList();
            lastResponsesCorrect = new RingBuffer<bool>(sequenceList.Count);
            StimInDemo();
            startOfStage = true;

            // {NAME}, {ACTION} and {ORDER} are filled once and shared by both the practice and
            // assessment text.
            string practiceDesc = configuration.PracticeDesc.Replace("{NAME}", stimulusName).Replace("{ACTION}", stimulusAction).Replace("{ORDER}", stimulusOrder);
           
            switch (stage)
            {
                case CorsiStage.ForwardPractice:
                case CorsiStage.ReversePractice:
                    statsTitleText = configuration.PracticeTitle.Replace("{ForwardOrReverse}", forwardOrReverse).Replace("{CorsiTaskName}", corsiTaskName);
                    // Using the remedial flag here sets remedialDone, so this stage can be
                    // repeated only once and the text gains the try-again sentence.
                    if (remedial)
                    {
                        remedialDone = true;
                        remedial = false;
                        statsTextFieldText = configuration.PracticeAgain + " " + practiceDesc;  
                    }
                    else
                    {
                        statsTextFieldText = practiceDesc;
                    }
                    playButtonLabel = configuration.PracticeButton;
                    practiceIndicatorText.text = configuration.PracticeButton;
                    break;
                case CorsiStage.ForwardSequence:
                case CorsiStage.ReverseSequence:
                    statsTitleText = configuration.AssessmentTitle.Replace("{ForwardOrReverse}", forwardOrReverse).Replace("{CorsiTaskName}", corsiTaskName);
                    statsTextFieldText = practiceDesc;
                    playButtonLabel = configuration.StartButton;
                    break;
                default:
                    Debug.Log(string.Format("Unexpected CorsiStage: {0}", stage));
                    break;
            }

           
            // Starts the instruction wait that ExplanationUpdate uses for both the fade and
            // enabling the button.
            endTime = Time.time + instructionsTimeLimit;
            
            // The complex and sequencing tasks get their extra instructions after a blank line.
            if (corsiTask == CorsiTask.ComplexCorsi)
            {
                string extraExplanation = configuration.ExplanationComplexDesc.Replace("{NAME}", stimulusName).Replace("{ACTION}", stimulusAction).Replace("{ANIMAL}",secondAnimalsName);
                statsTextFieldText = statsTextFieldText + "\n\n" + extraExplanation;
            }
            else if (corsiTask == CorsiTask.SequencingCorsi)
            {
                string extraExplanation = configuration.ExplanationSequencingDesc.Replace("{ANIMAL}", secondAnimalsName);
                statsTextFieldText = statsTextFieldText + "\n\n" + extraExplanation;
            }
            
            
           // ShowStatsPanel writes the label first, but the next line immediately replaces it with
           // the loading text.
           ShowStatsPanel(true, statsTitleText, statsTextFieldText, playButtonLabel);
           playButtonText.text = configuration.LoadingButton; // Fades in with the premature fade in color.

        }

        private void ExplanationExit()
        {
            // Clears the remedial flag in case it was set but not consumed, and hides the panel
            // and play button.
            remedial = false;
            ShowStatsPanel(false);
        }

        private void ExplanationUpdate()
        {
            // endTime is predicated on the assumption that ExplanationEnter was called at least 'instructionsTimeLimit' seconds in the past.
            float startTime = endTime - instructionsTimeLimit;
            
            // Fade in the play button color.
            float fadeProgress = Mathf.Clamp((Time.time - startTime) / instructionsTimeLimit, 0, 1);
            // Example with a 5 s limit: 2.5 s after entry the progress is 0.5, so the text is half
            // opaque.
            playButtonText.color = Color.Lerp(buttonFadeInStart, Color.white, fadeProgress);
            
            // Switch to the ready stage once the explanation time is up.
            if (Time.time >= endTime)
            {
                // Only now can play be clicked, because a non-interactable UI Button does not fire
                // onClick.
                playButton.interactable = true;
                playButtonText.text = configuration.ReadyButton;
            }
            
            // Clicking play leaves the explanation for the first ITI of the stage.
            if (playClicked)
            {
                playClicked = false;
                ITI();
            }
        }

        #endregion
        
        #region ITI State Callbacks
        
        private void ITIEnter()
        {
            // Only show feedback in the practice round when there is previous data.
            if ((stage == CorsiStage.ForwardPractice || stage == CorsiStage.ReversePractice) && !startOfStage)
            {
                // Only reached after a practice answer, so the buffer holds the result that picks
                // the feedback image.
                ShowFeedBack(true);
            }
            // Otherwise, show the regular ITI panel.
            else
            {
                ShowITI(true);
            }

            // Cleared after the first ITI, so later ITIs in a practice stage show feedback.
            if (startOfStage)
            {
                startOfStage = false;
            }
            // ITIUpdate waits this long before making its decision.
            endTime = Time.time + ITI_DELAY;
        }

        private void ITIExit()
        {
            // Hides the feedback and ITI panel and restores submit and clear, then puts the
            // buttons back in watch mode.
            ShowFeedBack(false);
            StimInDemo();
        }

        private void ITIUpdate()
        {
            // Time limit hit for trial
            if (Time.time > endTime)
            {
                // Practice stages follow the fixed two-trial list; assessment stages use the
                // adaptive length and lives logic.
                switch (stage)
                {
                    // Practice round that is just regular Corsi
                    case CorsiStage.ForwardPractice:
                    case CorsiStage.ReversePractice:
                        PracticeStageAdvance();
                        break;
                    case CorsiStage.ForwardSequence:
                    case CorsiStage.ReverseSequence:
                        SequenceStateLogisticsController();
                        break;
                }

            }
        }

        #endregion
        
        #region PreCue and Cue Callbacks
        
        private void PreCueEnter()
        {
            // Runs before every cue. The sequence and animal layout are built only before the
            // first cue of a sequence.
            trialStartTime = Epoch.Time;
            // The isFirstDemoOfSequence ensures that the sequence is only built once for each trial
            if (isFirstDemoOfSequence == true)
            {
                // Sets the first cue's animal at random and reassigns every button's animal for
                // the mixed modes, before the sequence is read.
                RandomizeLastStimType();
                if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                {
                    DogAndMonkeyOrGopherRandomizer();
                }
                else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                {
                    DogAndMonkeyOrGopherRandomizer();
                }
                
                isFirstDemoOfSequence = false;
                // Turns the label string at the current trial into button IDs; for example, "843"
                // becomes [7, 3, 2].
                for (int i = 0; i < sequenceList[numTrialsAtSequenceCount].Length; i++)
                {
                    currentSequence.Add(labelToIndexMap[sequenceList[numTrialsAtSequenceCount][i]]);
                }
            }

            // Puts the panel back in watch mode at every cue, which also disables any button a
            // distractor left interactive.
            StimInDemo();
            endTime = Time.time + BETWEEN_CUE_DELAY;

        }

        private void PreCueUpdate()
        {
            // used as a delay for how long to demo each cued button (which changes color) when demoing
            if (Time.time > endTime)
            {
                // The trigger fires only after BETWEEN_CUE_DELAY has passed since PreCueEnter.
                corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Cue);
            }
        }

        private void CueEnter()
        {
            // In sequencing, the chooser sets the animal at the cued position just before it is
            // shown.
            if (corsiTask == CorsiTask.SequencingCorsi)
            {
                SingleDogAndMonkeyOrGopherStimulusChooser();
            }
            // Blocks flash as a whole block; animals run their up-then-down animation.
            if (currentStimulusType == CorsiStimulusType.Blocks)
            {
                corsiButtonControllers[currentSequence[displayIndex]].WholeBlockCue();
            }
            else
            {
                corsiButtonControllers[currentSequence[displayIndex]].GoUpThenGoDown();
            }
            // Example with clips of 0.5 s each: 0.5 + 0.5 + 1 + 0.5 gives 2.5 s before CueUpdate
            // moves on.
            endTime = Time.time + CueDisplayTime + BETWEEN_CUE_DELAY;
        }

        private void CueUpdate()
        {
            // This segment cues all the stimuli in displayIndex order 
            if (Time.time > endTime)
            {
                // Cues remain while the next position still exists in currentSequence.
                if (displayIndex + 1 < currentSequence.Count)
                {
                  if (corsiTask == CorsiTask.ComplexCorsi)
                  {
                      // In the complex task a distractor follows every cue. ResetDistractorTask
                      // then advances displayIndex and continues.
                      Distractor();
                  }
                  else
                  {
                       // Other tasks advance the position here and go straight to the next PreCue.
                       displayIndex++;
                       PreCue();
                  }
                  
                }
                else
                {
                    // After the last cue, the complex task still gets one distractor before
                    // selection; sequencing goes to the first split phase.
                    if (corsiTask == CorsiTask.ComplexCorsi)
                    {
                        Distractor();
                    } else if (corsiTask == CorsiTask.SequencingCorsi)
                    {
                        SplitSelect1();
                    }
                    else
                    {
                        Selection();   
                    }
                    
                }
            }
        }

        #endregion
        
        #region Distractor State Callbacks
        
        private void DistractorEnter()
        {
            // A new bag draw for every distractor picks the dog or monkey image and sets the flag
            // that the drop spots are judged by.
            if (isDogDistractorStimBag.PopNext() == true)
            {
                distractorStimulus.IsDog = true;
                distractorStimulus.SetStimulusSprite(dogSprite);
            }
            else
            {
                distractorStimulus.IsDog = false;
                distractorStimulus.SetStimulusSprite(monkeySprite);
            }
            ShowDistractor(true);
            // Shows one bone and one banana on opposite sides, chosen by the side bag.
            if (boneOnLeftBag.PopNext() == true)
            {
                distractorLeftDogBone.gameObject.SetActive(true);
                distractorRightBanana.gameObject.SetActive(true);
                distractorRightDogBone.gameObject.SetActive(false);
                distractorLeftBanana.gameObject.SetActive(false);
            }
            else
            {
                distractorRightDogBone.gameObject.SetActive(true);
                distractorLeftBanana.gameObject.SetActive(true);
                distractorLeftDogBone.gameObject.SetActive(false);
                distractorRightBanana.gameObject.SetActive(false);
            }

            // The percentage is floored before the threshold check. For example, 84.9 shows as 84
            // and is red.
            double distractorPercent = CalculateDistractorPercentCorrect();
            distractorPercent = Math.Floor(distractorPercent);
            distractorPercentCorrectDisplay.text = distractorPercent.ToString() + "%";
            if (distractorPercent >= DISTRACTOR_CORRECT_THRESHOLD)
            {
                distractorPercentCorrectDisplay.color = Color.white;
            }
            else
            {
                distractorPercentCorrectDisplay.color = Color.red;
            }

            submitButtonText.text = configuration.DragButton;
            // DistractorUpdate counts no response if nothing ends the distractor within this
            // limit.
            endTime = Time.time + DISTRACTOR_TIME_LIMIT;

        }

        private void DistractorExit()
        {
            // Cancels any drag still in progress so the stimulus is not left mid-drag when the
            // panel hides.
            distractorStimulus.CancelDrag();
            ShowDistractor(false);
            submitButtonText.text = configuration.WatchButton;
        }

        private void DistractorUpdate()
        {
            if (Time.time > endTime)
            {
               // A timeout takes the same continuation path as an answered distractor.
               ResetDistractorTaskWithNoAnswer();
            }
        }
        
        #endregion
        
        #region Selection State Callbacks
        
        private void SelectionEnter()
        {
            // Enables the buttons and starts both the response time stamp and the selection timer.
            StimInSelection();
            responseStartTime = Epoch.Time;

            endTime = Time.time + SELECTION_TIME;

        }

        private void SelectionExit()
        {
            // Clearing the trial's input here also sets up the next PreCueEnter to build a new
            // sequence.
            StimInDemo();
            ClearInputForNewSequence();
            stimTextTitle.text = configuration.CorsiBlocksTitle;
        }

        private void SelectionUpdate()
        {
            // Clear is handled before the timeout check, and it restarts the timer.
            if (clearClicked)
            {
                ClearInput();
            }
            
            // The timeout is measured from the last press or clear, because both reset endTime.
            bool timeOut = Time.time > endTime;
            
            // This code pertains to durring selection when the subject presses a submit button
            if (submitClicked || timeOut)
            {
                SubmitSelection(timeOut);
            }
        }
        
        #endregion
        
        #region Split Selection 1 Callbacks
        
        // Selection state for when the Corsi task is split into two types.
        private void SplitSelection1Enter()
        {
            // Enables selection and sets the non-dog animal's icon and labels for the first phase;
            // dogs come second.
            StimInSelection();
            responseStartTime = Epoch.Time;

            if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
            {
                leftTitleImage.sprite = smallGopherSprite;
                rightTitleImage.sprite = smallGopherSprite;
                stimTextTitle.text = configuration.SelectGophers;
                submitButtonText.text = configuration.SelectGophers;
                submitButton.interactable = false;
                clearButtonText.text = configuration.ClearGophers;
            }else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
            {
                leftTitleImage.sprite = smallMonkeySprite;
                rightTitleImage.sprite = smallMonkeySprite;
                stimTextTitle.text = configuration.SelectMonkeys;
                submitButtonText.text = configuration.SelectMonkeys;
                submitButton.interactable = false;
                clearButtonText.text = configuration.ClearMonkeys;
            }
            leftTitleImage.color = Color.white;
            rightTitleImage.color = Color.white;
            // Press numbers restart at 1 for this phase.
            inputCounter = 1;
            endTime = Time.time + SELECTION_TIME;
        }

        private void SplitSelection1Exit()
        {
            // Copies the first-phase presses out of input. Clearing during this phase empties
            // input, so only the final presses are copied.
            for (int i = 0; i < input.Count; i++)
            {
                firstAnimalInput.Add(input[i]);
            }
        }

        private void SplitSelection1Update()
        {
            if (clearClicked)
            {
                ClearInput();
            }
            
            if (submitClicked || Time.time > endTime)
            {
                // Show only blocks
                SplitSelect2();
                // After the trigger, hides all the animals so the dog phase starts from anonymous
                // buttons.
                for (int i = 0; i < corsiButtonControllers.Length; i++)
                {
                    corsiButtonControllers[i].MakeAnonymous();
                }
                // Clearing the flag stops the submit that ended phase one from also submitting
                // phase two.
                submitClicked = false;
            }
        }
        
        #endregion
        
        #region Split Selection 2 Callbacks
        
        private void SplitSelection2Enter()
        {
            // Marks where phase-one presses end in input; it is -1 if none were made. ClearInput
            // and SplitSelection2Update both rely on it.
            lastFirstAnimalIndex = input.Count - 1;
            ClearStimuliNumbers();
            leftTitleImage.sprite = smallDogSprite;
            rightTitleImage.sprite = smallDogSprite;
            leftTitleImage.color = Color.white;
            rightTitleImage.color = Color.white;
            stimTextTitle.text = configuration.SelectDogs;
            submitButtonText.text = configuration.SelectDogs;
            submitButton.interactable = false;
            clearButtonText.text = configuration.ClearDogs;
            // Press numbers restart at 1 for the dog phase.
            inputCounter = 1;
            
            endTime = Time.time + SELECTION_TIME;
        }

        private void SplitSelection2Exit()
        {
            // Hides the title icons and restores the default labels, and resets the trial input
            // like SelectionExit.
            leftTitleImage.color = Color.clear;
            rightTitleImage.color = Color.clear;
            StimInDemo();
            ClearInputForNewSequence();
            stimTextTitle.text = configuration.CorsiBlocksTitle;
            clearButtonText.text = configuration.ClearButton;
        }

        private void SplitSelection2Update()
        {
            if (clearClicked)
            {
                ClearInput();
            }
            
            bool timeOut = Time.time > endTime;
            
            if (submitClicked || timeOut)
            {
                // Copies only the presses made after phase one, which CheckInputCorrectness then
                // scores against the dog positions.
                for (int i = lastFirstAnimalIndex+1; i < input.Count; i++)
                {
                    secondAnimalInput.Add(input[i]);
                }
                
                // Recover blocks.
                SubmitSelection(timeOut);
                // SubmitSelection already resets this flag; it is cleared again here after the
                // submission.
                submitClicked = false;
                
            }

            
        }
        
        #endregion
        
        #region End State Callbacks

        private void EndEnter()
        {
            // Writes the run summary to the log manager and the stage info with the same argument
            // list.
            LogManager.LogCorsiBlockSummary(currentStimulusType, longestForwardSequenceLength, longestReverseSequenceLength,
                hits, misses, noResponse, totalImperfectSequence, numCorrectResponsesInCorrectSpot,
                numCorrectResponsesInWrongSpot, distractorHits, distractorMiss, distractorNoResponse, corsiTask, assessmentStartTime);
            
            corsiBlocksStageInfo.NotifyStats(currentStimulusType, longestForwardSequenceLength, longestReverseSequenceLength,
                hits, misses, noResponse, totalImperfectSequence, numCorrectResponsesInCorrectSpot,
                numCorrectResponsesInWrongSpot, distractorHits, distractorMiss, distractorNoResponse, corsiTask, assessmentStartTime);

            // Outputs are passed back to the script context after the stats, so they reflect this
            // run.
            corsiBlocksStageInfo.PopulateScriptContextOutputs(scriptContext);

            string statsTextFieldText = configuration.EndScreenDesc.Replace("{CorsiTaskName}", corsiTaskName);
            
            if (corsiBlocksStageInfo.ShowScore)
            {
                
                // Accuracy is hits over all scored trials. For example, 6 hits, 3 misses and 1
                // no-response give 0.6, shown as 60.0%.
                double percentage = (double)hits / (hits + misses + noResponse);
                statsTitle.text = configuration.EndScreenTitle;
                statsTextField.text = statsTextFieldText + "\n\n" + $"{configuration.EndScreenAccuracy}: {percentage * 100:F1}%\n\n" + $"{configuration.EndScreenSpanLevel}: {lastCorrectSequenceLength}";
            }
            else // If developer has it turned off, just show basic statement.
            {
                statsTitle.text = "";
                statsTextField.text = statsTextFieldText;
            }

            // From now on the menu button continues the battery instead of asking to quit.
            taskFinished = true;
            menuButtonText.text = configuration.ContinueButton;
            
            // Ensure that the mode panel is visible to the player.
            gameObject.SetActive(true);
            
            // Show the stats panel, hide the play button, and make the menu button visible.
            playButton.gameObject.SetActive(false);
            menuButton.gameObject.SetActive(true);
            statsPanel.SetActive(true);
            
        }
        
        #endregion
        #endregion
        #endregion
        #endregion

        #region State Machine Construction

        private StateMachine<CorsiStateBool, CorsiStateTrigger> ConstructStateMachine()
        {
            // Every state callback is a method of this class. The ITI state is the hub: it leads
            // to the next cue, a new explanation or the end, and the selection states all return
            // to it.
            StateMachine<CorsiStateBool, CorsiStateTrigger> stateMachine = new StateMachine<CorsiStateBool, CorsiStateTrigger>(false);

            State entryState = new UpdatingLambdaState(ENTRY_STATE_NAME, EntryEnter, null, EntryUpdate);
            // This state's enter returns the trigger to fire; InitEnter returns Explanation.
            State initState = new TriggeringLambdaState<CorsiStateTrigger>(INIT_STATE_NAME, InitEnter, null);
            State explanationState = new UpdatingLambdaState(EXPLANATION_STATE_NAME, ExplanationEnter, ExplanationExit, ExplanationUpdate);
            State itiState = new UpdatingLambdaState(ITI_STATE_NAME, ITIEnter, ITIExit, ITIUpdate);
            State preCueState = new UpdatingLambdaState(PRE_CUE_STATE_NAME, PreCueEnter, null, PreCueUpdate);
            State cueState = new UpdatingLambdaState(CUE_STATE_NAME, CueEnter, null, CueUpdate);
            State distractorState = new UpdatingLambdaState(DISTRACTOR_STATE_NAME, DistractorEnter, DistractorExit, DistractorUpdate);
            State selectionState = new UpdatingLambdaState(SELECTION_STATE_NAME, SelectionEnter, SelectionExit, SelectionUpdate);
            State splitSelection1State = new UpdatingLambdaState(FIRST_SPLIT_SELECTION_STATE_NAME, SplitSelection1Enter, SplitSelection1Exit, SplitSelection1Update);
            State splitSelection2State = new UpdatingLambdaState(SECOND_SPLIT_SELECTION_STATE_NAME, SplitSelection2Enter, SplitSelection2Exit, SplitSelection2Update);
            // The end state has no update or exit, so the run stays here until the menu button
            // leaves it.
            State endState = new LambdaState(END_STATE_NAME, EndEnter, null);

            stateMachine.AddEntryState(entryState);
            stateMachine.AddState(initState);
            stateMachine.AddState(explanationState);
            stateMachine.AddState(itiState);
            stateMachine.AddState(preCueState);
            stateMachine.AddState(cueState);
            stateMachine.AddState(distractorState);
            stateMachine.AddState(selectionState);
            stateMachine.AddState(splitSelection1State);
            stateMachine.AddState(splitSelection2State);
            stateMachine.AddState(endState);

            // Transitions listed per source state. A trigger is only listed for the states where
            // this class fires it.
            stateMachine.AddTransition(entryState, initState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Init));
            stateMachine.AddTransition(initState, explanationState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Explanation));
            // Explanation leads only to the ITI. The ITI may return to an explanation for a
            // remedial round or a new stage.
            stateMachine.AddTransition(explanationState, itiState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.ITI));
            stateMachine.AddTransition(itiState, preCueState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.PreCue));
            stateMachine.AddTransition(itiState, explanationState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Explanation));
            stateMachine.AddTransition(itiState, endState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.End));
            stateMachine.AddTransition(preCueState, cueState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Cue));
            stateMachine.AddTransition(cueState, preCueState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.PreCue));
            stateMachine.AddTransition(cueState, selectionState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Selection));
            stateMachine.AddTransition(cueState, distractorState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Distractor));
            stateMachine.AddTransition(cueState, splitSelection1State, stateMachine.CreateTriggerCondition(CorsiStateTrigger.SplitSelect1));
            stateMachine.AddTransition(selectionState, itiState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.ITI));
            stateMachine.AddTransition(distractorState, preCueState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.PreCue));
            stateMachine.AddTransition(distractorState, selectionState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Selection));
            stateMachine.AddTransition(distractorState, splitSelection1State, stateMachine.CreateTriggerCondition(CorsiStateTrigger.SplitSelect1));
            stateMachine.AddTransition(splitSelection1State, splitSelection2State, stateMachine.CreateTriggerCondition(CorsiStateTrigger.SplitSelect2));
            stateMachine.AddTransition(splitSelection2State, itiState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.ITI));

            return stateMachine;
        }

        #endregion
        
        #region Stimulus Generation

        private static DepletableBag<string>[] ConstructAllSequences()
        {
            // Eleven slots so that the sequence length indexes the array directly. Each bag holds
            // twelve label strings of that length, made of the labels in labelToIndexMap.
            var result = new DepletableBag<string>[11];
            
            result[2] = new DepletableBag<string>
            {
                "A2", "43", "5C", "26", "91", "7B",
                "3A", "B8", "64", "C9", "17", "85"
            };
            result[3] = new DepletableBag<string>
            {
                "843", "A24", "B17", "691", "9C6", "4A8",
                "58B", "1BC", "765", "352", "279", "C3A"
            };
            result[4] = new DepletableBag<string>
            {
                "46A3", "924C", "276B", "682A", "5384", "B479",
                "AC91", "C152", "1B37", "79C8", "8A15", "35B6"
            };
            result[5] = new DepletableBag<string>
            {
                "749C1", "6A798", "C2A85", "37819", "A1327", "85C4B",
                "B6473", "5C64A", "495BC", "18B52", "2B1A6", "95264"
            };
            result[6] = new DepletableBag<string>
            {
                "849152", "912A46", "C9752B", "2A6783", "A2397C", "37B8A4",
                "5C43B7", "485B3A", "15C468", "B3A6C1", "761C95", "6B8519"
            };
            result[7] = new DepletableBag<string>
            {
                "53792A1", "2A836C4", "649C85B", "41B6523", "962718C", "8C14A67",
                "C54B392", "B238715", "7BC5946", "1967B3A", "A852C79", "37A14B8"
            };
            result[8] = new DepletableBag<string>
            {
                "C4A853B2", "7164B928", "86452B39", "1976A483", "5C81324A", "9A3B5216",
                "67C25B81", "429681AB", "2B1348A5", "A85B496C", "35C761B4", "B32A9C56"
            };
            result[9] = new DepletableBag<string>
            {
                "36A84C591", "538A2467C", "9B5271A38", "B479C8315", "789B52C46", "4582B3A97",
                "273C16B84", "82B17A943", "14673B859", "A93C674B2", "CA138492B", "6C45983BA"
            };
            result[10] = new DepletableBag<string>
            {
                "B785C43921", "4691783ACB", "7C5682A439", "53281B796A", "CA14968532", "38A259CB16",
                "9B3C6178A5", "15CB2763A8", "24A3B59187", "815973A6BC", "624A1C8B93", "A9672B5C14"
            };

            // Starts at 2 because slots 0 and 1 are left null.
            for (int i = 2; i < result.Length; i++)
            {
                result[i].AutoRefill = true;
            }

            return result;
        }
        #endregion

        // Loads configuration options from the global BatteryManager.
        private void ApplyConfiguration()
        {
            // Reads the options from the battery manager and sets the menu and clear button texts.
            // Those Text references come from Awake, so Awake must have run first.
            configuration = BatteryManager.GetConfiguration<ConfigurationOptions>();
            
            // Assign the nav button texts here.
            menuButtonText.text = configuration.QuitButton;
            // The clear label set here is also the one SplitSelection2Exit restores after the
            // animal-specific clear labels.
            clearButtonText.text = configuration.ClearButton;
        }
        
    }
}
