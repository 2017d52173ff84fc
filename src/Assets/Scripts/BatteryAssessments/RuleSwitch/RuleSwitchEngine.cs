/*
 * Runs a rule-switch task as a Unity panel: a state machine steps through Entry, Instructions,
 * ITI, PreTask, Task, Feedback and Done states. Each state has enter, update and exit callbacks,
 * and these share fields and button-click flags. BeginTask creates the trial log and applies the
 * stage parameters. Start wires the buttons, loads the display strings and starts the machine.
 * Each stage fills trialOrder with fixed practice trials or generated assessment trials, and ITI
 * walks currentTrialIndex through that list, choosing the next stage, with a remedial round after
 * too many practice errors, once the list runs out. Only mixed-assessment responses are scored
 * into per-category counters, and Done writes them to the battery log as a summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Mathematics;
using RALNOFEN.Utility;
using RALNOFEN.IO;
using RALNOFEN.Audio;
using RALNOFEN.UI;
using Stimuli;
using static RuleSwitchEngine;
using RALNOFEN.StateMachine;
using RALNOFEN.Localization;
using RALNOFEN.UI.Panels;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using LightJson;

public partial class RuleSwitchEngine : ModePanel
{
    /// <summary>
    /// Triggers activated by the one-line helper methods below. ConstructStateMachine decides which
    /// state each one leads to from the current state.
    /// </summary>
    public enum StateTrigger
    {
        Instructions,
        ITI,
        PreTask,
        Task,
        Feedback,
        Done,
    }

    /// <summary>
    /// Block label written into each assessment trial record by GetCurrentAssessmentBlock. MAX is
    /// returned for any stage other than the mixed assessment.
    /// </summary>
    public enum AssessmentBlock { ColorAssessment, ShapeAssessment, MixedAssessment, MAX }

    /// <summary>
    /// State names passed to the UpdatingLambdaState constructors in ConstructStateMachine.
    /// </summary>
    private readonly string entryStateName = "Entry";
    private readonly string instructionsStateName = "Instructions";
    private readonly string itiStateName = "ITI";
    private readonly string preTaskStateName = "PreTask";
    private readonly string taskStateName = "Task";
    private readonly string feedbackStateName = "Feedback";
    private readonly string doneStateName = "Done";

    /// <summary>
    /// Passed straight to the StateMachine constructor.
    /// </summary>
    [SerializeField] private bool stateMachineVerbosity;
    private StateMachine<StateBool, StateTrigger> stateMachine;

    /// <summary>
    /// Button tint for instruction screens. PreTaskStateEnter switches the left and right buttons
    /// to the red and blue tints below, and InstructionsStateEnter restores this one.
    /// </summary>
    [SerializeField] private Color buttonsOriginalColor = new Color(0.597f, 1f, 0.38f);
    [SerializeField] private Color buttonsRedColor = new Color(1f, 0, 0);
    [SerializeField] private Color buttonsBlueColor = new Color(0, 0, 1f);

    // Objects
    [SerializeField] private Image stim;
    /// <summary>
    /// Text that names the rule for the current trial. It is shown in PreTaskStateEnter and hidden
    /// again in TaskStateExit.
    /// </summary>
    [SerializeField] private TMP_Text typeIndicator;
    [SerializeField] private Sprite redCircle;
    [SerializeField] private Sprite blueCircle;
    [SerializeField] private Sprite redSquare;
    [SerializeField] private Sprite blueSquare;
    [SerializeField] private Sprite circleOutline;
    [SerializeField] private Sprite squareOutline;
    /// <summary>
    /// In CatsAndDogs mode TaskStateEnter shows the cat for a square trial and the dog for a circle
    /// trial, tinted by the trial's color.
    /// </summary>
    [SerializeField] private Sprite catSprite;
    [SerializeField] private Sprite dogSprite;

    [SerializeField] private TMP_Dropdown stimulusSelectDropdown;
    /// <summary>
    /// Read by HandlePreTaskTimeSliderChange, which copies its value into preTaskTime and shows it
    /// in the number label.
    /// </summary>
    [SerializeField] private Slider preTaskTimeSlider;
    [SerializeField] private TMP_Text preTaskTimeSliderNumber;

    /// <summary>
    /// Panels toggled by the state callbacks. optionsPanel is hidden when the Entry state exits,
    /// and donePanel is shown only when skipEnd is false.
    /// </summary>
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private GameObject instructionsPanel;
    [SerializeField] private GameObject taskPanel;
    [SerializeField] private GameObject feedbackPanel;
    [SerializeField] private GameObject donePanel;

    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text instructionsText;
    [SerializeField] private Button playButton;
    [SerializeField] private Button menuButton;
    [SerializeField] private Button leftButton;
    [SerializeField] private Button rightButton;
    [SerializeField] private Image leftShape;
    [SerializeField] private Image rightShape;

    /// <summary>
    /// FeedbackStateEnter sets this to feedbackHappy or feedbackSad depending on CheckAnswer.
    /// </summary>
    [SerializeField] private Image feedbackImage;
    [SerializeField] private Sprite feedbackHappy;
    [SerializeField] private Sprite feedbackSad;
    /// <summary>
    /// The original sprite is used on instruction screens. During trials the left button shows the
    /// square sprite and the right one the circle sprite, matching the mapping of left to red or
    /// square and right to blue or circle.
    /// </summary>
    [SerializeField] private Sprite buttonsOriginalSprite;
    [SerializeField] private Sprite buttonsSquareSprite;
    [SerializeField] private Sprite buttonsCircleSprite;

    /// <summary>
    /// When true, DoneStateEnter advances the battery at once instead of showing the done panel.
    /// SetParameters overwrites it from the stage parameters.
    /// </summary>
    private bool skipEnd = true;
    // Defines
    // Button Clicks
    private bool playButtonClicked = false;
    /// <summary>
    /// Click flags are set by the button listeners and consumed, being reset to false, by the
    /// update callbacks, which poll them once per frame.
    /// </summary>
    private bool leftButtonClicked = false;
    private bool rightButtonClicked = false;

    //practice
    private int practiceErrors;
    /// <summary>
    /// Set by FeedbackStateEnter when a practice stage goes over its permitted errors.
    /// ITIStateUpdate reads it to route to the matching remedial stage and then clears it.
    /// </summary>
    private bool shouldPlayRemedial;

    /// <summary>
    /// Errors allowed before a remedial round. Any single error in the color or shape practice
    /// triggers one, while the mixed practice tolerates one error and triggers on the second.
    /// </summary>
    private const int permissibleSinglePracticeErrors = 0;
    private const int permissibleMixedPracticeErrors = 1;

    // All the common data between the modes
    private int lastTrialInBlock1 = 20;
    /// <summary>
    /// Trial-index boundaries used by GetCurrentAssessmentBlock to label blocks. SetParameters
    /// recomputes both from the set counts.
    /// </summary>
    private int lastTrialInBlock2 = 40;

    /// <summary>
    /// Set counts given to RuleSwitchSequenceGenerator when InstructionsStateEnter builds the mixed
    /// assessment. SetParameters replaces these defaults.
    /// </summary>
    private int ASSESSMENT_COLOR_ONLY_ROUNDS = 2;
    private int ASSESSMENT_SHAPE_ONLY_ROUNDS = 2;
    private int ASSESSMENT_MIXED_ROUNDS = 5;

    private const int ASSESSMENT_SINGLE_ROUNDS_FOR_EACH_STIM = 5;
    private const int ASSESSMENT_MIXED_ROUNDS_FOR_EACH_STIM = 4;

    private const int COLOR_PRACTICE_ROUND_STIM = 1;
    private const int SHAPE_PRACTICE_ROUND_STIM = 1;
    private const int COLOR_MIXED_PRACTICE_ROUND_STIM = 1;
    private const int SHAPE_MIXED_PRACTICE_ROUND_STIM = 1;
    /// <summary>
    /// Multipliers used by SetParameters to turn set counts into the block boundaries.
    /// </summary>
    private const int stimsPerShapeOrColorOnlyAssessment = 4;
    private const int stimsPerMixedAssessment = 8;

    // Modes
    private StimType currentStimType;

    /// <summary>
    /// Stage of the run. It starts at Greeting, the enum's default value, and is advanced by
    /// InstructionsStateUpdate and ITIStateUpdate. MAX means every stage is finished.
    /// </summary>
    private Stage currentStage;

    /// <summary>
    /// Deadline in Time.time seconds shared by the ITI, PreTask, Task and Feedback states. An enter
    /// callback sets it and the matching update callback compares Time.time against it.
    /// </summary>
    private float endTime;
    private float timeToTurnOffStim;

    /// <summary>
    /// Rebuilt for every stage in InstructionsStateEnter.
    /// </summary>
    private List<Trial> trialOrder = new List<Trial>(); // Holds the trial order with its parameters
    /// <summary>
    /// Starts at -1 so that the pre-increment in ITIStateUpdate reaches 0 for the first trial.
    /// </summary>
    private int currentTrialIndex = -1; // The index of the current trial number minus 1 into currentTrialOrder 
    /// <summary>
    /// Passed to both single-rule generators. It makes TestElement skip the problem-type run limit,
    /// which would otherwise always fire inside a block made of one problem type.
    /// </summary>
    private bool onlyShapeOrColorSets = true;
    /// <summary>
    /// Shortcuts into the current trial. They throw if currentTrialIndex is outside trialOrder, so
    /// they are only read while a trial is running.
    /// </summary>
    private ProblemType CurrentProblemType => trialOrder[currentTrialIndex].problemType;
    private StimShape CurrentStimShape => trialOrder[currentTrialIndex].stimShape;
    private StimColor CurrentStimColor => trialOrder[currentTrialIndex].stimColor;
    // Defines time
    private const float feedbackTime = 1.5f;
    /// <summary>
    /// Durations in seconds compared with Time.time: feedback shows for 1.5 s, the mixed-assessment
    /// ITI lasts 0.5 s, a response is accepted for up to 15 s, and the stimulus disappears after 1
    /// s.
    /// </summary>
    private const float itiTime = 0.5f;
    private const float taskTime = 15;
    private const float stimDisplayTime = 1;
    /// <summary>
    /// Pause between the rule indicator appearing and the stimulus. It is replaced by SetParameters
    /// or by the slider handler.
    /// </summary>
    private float preTaskTime = 0.5f;

    // Start is called before the first frame update
    private void Start()
    {
        // The listeners only raise flags, and the state update callbacks act on them on their next
        // frame.
        playButton.onClick.AddListener(PlayButtonClicked);
        leftButton.onClick.AddListener(LeftButtonClicked);
        rightButton.onClick.AddListener(RightButtonClicked);

        // The configuration is loaded before the machine is built and started, because
        // InstructionsStateEnter reads every on-screen string from it.
        ApplyConfiguration();

        stateMachine = ConstructStateMachine();
        stateMachine.Start();
    }

    private void Update()
    {
        // Runs the current state's update callback once per frame, so every timer and click check
        // happens here.
        stateMachine.Update();
    }

    private void HandlePreTaskTimeSliderChange()
    {
        // The new value takes effect at the next PreTaskStateEnter, which adds it to Time.time.
        preTaskTime = preTaskTimeSlider.value;
        preTaskTimeSliderNumber.text = preTaskTime.ToString();
    }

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

    private void Instructions()
    {
        // Each helper activates one trigger. The transitions registered in ConstructStateMachine
        // decide where that trigger leads from the current state.
        stateMachine.ActivateTriggerImmediate(StateTrigger.Instructions);
    }

    private void ITI()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.ITI);
    }

    private void PreTask()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.PreTask);
    }

    private void Task()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Task);
    }

    private void Feedback()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Feedback);
    }

    private void Done()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Done);
    }

    /// <summary>
    /// The rule the participant must apply on a trial.
    /// </summary>
    public enum ProblemType { Color, Shape, MAX }

    public enum StimColor { Red, Blue, MAX }

    public enum StimShape { Square, Circle, MAX }

    /// <summary>
    /// The button pressed on a trial. MAX records a trial that timed out without a response.
    /// </summary>
    public enum Direction { Left, Right, MAX }

    public enum FirstAssessment { Shapes, Colors, MAX }

    /// <summary>
    /// Animals is an alias with the same value as CatsAndDogs.
    /// </summary>
    public enum StimType { Shapes, CatsAndDogs, MAX, Animals = CatsAndDogs }

    /// <summary>
    /// The order matters: InstructionsStateUpdate moves from Greeting to ColorPractice with
    /// currentStage++, and MAX marks the end of the run.
    /// </summary>
    public enum Stage { Greeting, ColorPractice, ColorRemedial, ShapePractice, ShapeRemedial, MixedPractice, MixedRemedial, MixedAssessment, MAX }

    /// <summary>
    /// One trial: the rule to apply plus the stimulus shape and color. The correct button follows
    /// from the rule, with red or square on the left and blue or circle on the right.
    /// </summary>
    private struct Trial
    {
        public ProblemType problemType;
        public StimShape stimShape;
        public StimColor stimColor;
        public Trial(ProblemType problemType, StimShape stimShape, StimColor stimColor)
        {
            this.problemType = problemType;
            this.stimShape = stimShape;
            this.stimColor = stimColor;
        }
    }

    /// <summary>
    /// The attributes declare each configurable string with its display label and default text.
    /// ApplyConfiguration gets the filled instance from BatteryManager.GetConfiguration.
    /// </summary>
    [PropertyChoiceTitle("Rule Switch Options", "RuleSwitchOptions")]

    [StringFieldDisplay(nameof(IntroTitleField), "Intro Title Field", "Rule Switch")]
    [StringFieldDisplay(nameof(IntroWelcome), "Intro Welcome", "Welcome to Rule Switch! Please press Continue to learn how to play.")]
    [StringFieldDisplay(nameof(ContinueButton), "Continue Button", "Continue")]
    [StringFieldDisplay(nameof(QuitButton), "Quit Button", "Quit")]
    [StringFieldDisplay(nameof(PracticeColorTitle), "Practice Color Title", "Color Practice")]
    [StringFieldDisplay(nameof(PracticeColorInstructions), "Practice Color Instructions", "Tap on the button that corresponds to the color of the item above. Try to answer before the shape goes away!")]
    [StringFieldDisplay(nameof(PracticeColorPlayButton), "Practice Color Play Button", "Practice")]
    [StringFieldDisplay(nameof(PracticeColorRemedialTitle), "Practice Color Remedial Title", "Color Remedial")]
    [StringFieldDisplay(nameof(PracticeColorRemedialInstructions), "Practice Color Remedial Instructions", "It looks like you had some wrong. Remember: tap on the button that corresponds to the color of the item above. Try to answer before the shape goes away!")]
    [StringFieldDisplay(nameof(PracticeColorRemedialPlayButton), "Practice Color Remedial Play Button", "Try Again")]
    [StringFieldDisplay(nameof(PracticeShapeTitle), "Practice Shape Title", "Shape Practice")]
    [StringFieldDisplay(nameof(PracticeShapeInstructions), "Practice Shape Instructions", "Now you should only pay attention to the shapes. Tap on the button that corresponds to the shape of the item above. Try to answer before the shape goes away!")]
    [StringFieldDisplay(nameof(PracticeShapePlayButton), "Practice Shape Play Button", "Practice")]
    [StringFieldDisplay(nameof(PracticeShapeRemedialTitle), "Practice Shape Remedial Title", "Shape Remedial")]
    [StringFieldDisplay(nameof(PracticeShapeRemedialInstructions), "Practice Shape Remedial Instructions", "It looks like you had some wrong. Remember: tap on the button that corresponds to the shape of the item above. Try to answer before the shape goes away!")]
    [StringFieldDisplay(nameof(PracticeShapeRemedialPlayButton), "Practice Shape Remedial Play Button", "Try Again")]
    [StringFieldDisplay(nameof(PracticeMixedTitle), "Practice Mixed Title", "Mixed Practice")]
    [StringFieldDisplay(nameof(PracticeMixedInstructions), "Practice Mixed Instructions", "Now you will practice both problem types together. The bottom of the screen will tell you what kind of problem it is, and the buttons will change accordingly. Try to answer before the shape goes away!")]
    [StringFieldDisplay(nameof(PracticeMixedPlayButton), "Practice Mixed Play Button", "Practice")]
    [StringFieldDisplay(nameof(PracticeMixedRemedialTitle), "Practice Mixed Remedial Title", "Mixed Remedial")]
    [StringFieldDisplay(nameof(PracticeMixedRemedialInstructions), "Practice Mixed Remedial Instructions", "It looks like you had some wrong. Remember: the bottom of the screen will tell you what kind of problem it is, and the buttons will change accordingly. Try to answer before the shape goes away!")]
    [StringFieldDisplay(nameof(PracticeMixedRemedialPlayButton), "Practice Mixed Remedial Play Button", "Try Again")]
    [StringFieldDisplay(nameof(AssessmentMixedTitle), "Assessment Mixed Title", "Mixed Assessment")]
    [StringFieldDisplay(nameof(AssessmentMixedInstructions), "Assessment Mixed Instructions", "Now you will play the mixed assessment for real! Try to answer before the shape goes away!")]
    [StringFieldDisplay(nameof(AssessmentMixedPlayButton), "Assessment Mixed Play Button", "Play")]
    public class ConfigurationOptions :
        CommonPropertyGroup,
        IBatteryStageConfiguration
    {
        public string BatteryStageName => "Flanker";

        [DisplayInputField(nameof(IntroTitleField))]
        public string IntroTitleField { get; set; }
        [DisplayInputField(nameof(IntroWelcome))]
        public string IntroWelcome { get; set; }
        [DisplayInputField(nameof(QuitButton))]
        public string QuitButton { get; set; }
        [DisplayInputField(nameof(ContinueButton))]
        public string ContinueButton { get; set; }

        [DisplayInputField(nameof(PracticeColorTitle))]
        public string PracticeColorTitle { get; set; }
        [DisplayInputField(nameof(PracticeColorInstructions))]
        public string PracticeColorInstructions { get; set; }
        [DisplayInputField(nameof(PracticeColorPlayButton))]
        public string PracticeColorPlayButton { get; set; }

        [DisplayInputField(nameof(PracticeColorRemedialTitle))]
        public string PracticeColorRemedialTitle { get; set; }
        [DisplayInputField(nameof(PracticeColorRemedialInstructions))]
        public string PracticeColorRemedialInstructions { get; set; }
        [DisplayInputField(nameof(PracticeColorRemedialPlayButton))]
        public string PracticeColorRemedialPlayButton { get; set; }

        [DisplayInputField(nameof(PracticeShapeTitle))]
        public string PracticeShapeTitle { get; set; }
        [DisplayInputField(nameof(PracticeShapeInstructions))]
        public string PracticeShapeInstructions { get; set; }
        [DisplayInputField(nameof(PracticeShapePlayButton))]
        public string PracticeShapePlayButton { get; set; }

        [DisplayInputField(nameof(PracticeShapeRemedialTitle))]
        public string PracticeShapeRemedialTitle { get; set; }
        [DisplayInputField(nameof(PracticeShapeRemedialInstructions))]
        public string PracticeShapeRemedialInstructions { get; set; }
        [DisplayInputField(nameof(PracticeShapeRemedialPlayButton))]
        public string PracticeShapeRemedialPlayButton { get; set; }

        [DisplayInputField(nameof(PracticeMixedTitle))]
        public string PracticeMixedTitle { get; set; }
        [DisplayInputField(nameof(PracticeMixedInstructions))]
        public string PracticeMixedInstructions { get; set; }
        [DisplayInputField(nameof(PracticeMixedPlayButton))]
        public string PracticeMixedPlayButton { get; set; }

        [DisplayInputField(nameof(PracticeMixedRemedialTitle))]
        public string PracticeMixedRemedialTitle { get; set; }
        [DisplayInputField(nameof(PracticeMixedRemedialInstructions))]
        public string PracticeMixedRemedialInstructions { get; set; }
        [DisplayInputField(nameof(PracticeMixedRemedialPlayButton))]
        public string PracticeMixedRemedialPlayButton { get; set; }

        [DisplayInputField(nameof(AssessmentMixedTitle))]
        public string AssessmentMixedTitle { get; set; }
        [DisplayInputField(nameof(AssessmentMixedInstructions))]
        public string AssessmentMixedInstructions { get; set; }
        [DisplayInputField(nameof(AssessmentMixedPlayButton))]
        public string AssessmentMixedPlayButton { get; set; }
    }

    /// <summary>
    /// Chooses whether the color-only block comes before the shape-only block in the mixed
    /// assessment. InstructionsStateEnter and GetCurrentAssessmentBlock both read it, so the trial
    /// order and the logged block labels agree.
    /// </summary>
    private bool colorFirstAssessment = true;

    public ConfigurationOptions Configuration => configuration;
    private ConfigurationOptions configuration;

    /// <summary>
    /// The button pressed on each trial of the current stage, appended by TaskStateUpdate.
    /// FeedbackStateEnter scores the last entry.
    /// </summary>
    private List<Direction> responses = new List<Direction>();

    /// <summary>
    /// Reaction times of assessment hits, in Epoch.Time units. Each hit is added to one of the
    /// color or shape lists, one of the switch or non-switch lists, and the all list.
    /// </summary>
    private List<double> colorHitReactionTimes = new List<double>();
    private List<double> shapeHitReactionTimes = new List<double>();
    private List<double> switchHitReactionTimes = new List<double>();
    private List<double> nonSwitchHitReactionTimes = new List<double>();
    private List<double> allHitReactionTimes = new List<double>();

    /// <summary>
    /// Resets per-stage state (errors, trial index, trials and responses) and restores the
    /// instruction-screen buttons. It then loads the texts and trials for currentStage: practice
    /// and remedial stages use fixed lists, while the mixed assessment joins two generated
    /// single-rule blocks, in the order set by colorFirstAssessment, and then a generated mixed
    /// block.
    /// </summary>
    private void InstructionsStateEnter()
    {
        practiceErrors = 0;
        currentTrialIndex = -1;
        trialOrder.Clear();
        responses.Clear();
        leftButton.image.color = buttonsOriginalColor;
        rightButton.image.color = buttonsOriginalColor;
        leftButton.image.sprite = buttonsOriginalSprite;
        rightButton.image.sprite = buttonsOriginalSprite;
        taskPanel.SetActive(false);
        instructionsPanel.SetActive(true);
        playButton.gameObject.SetActive(true);
        menuButton.GetComponentInChildren<TMP_Text>().text = configuration.QuitButton;
        title.gameObject.SetActive(true);
        switch (currentStage)
        {
            case Stage.Greeting:
                title.text = configuration.IntroTitleField;
                instructionsText.text = configuration.IntroWelcome;
                // Greeting adds no trials; InstructionsStateUpdate moves past it without entering
                // ITI.
                playButton.GetComponentInChildren<Text>().text = configuration.ContinueButton;
                break;
            case Stage.ColorPractice:
                title.text = configuration.PracticeColorTitle;
                instructionsText.text = configuration.PracticeColorInstructions;
                playButton.GetComponentInChildren<Text>().text = configuration.PracticeColorPlayButton;
                // Fixed two-trial list that uses each button once. Here the blue square needs the
                // right button and the red circle needs the left.
                trialOrder.Add(new Trial(ProblemType.Color, StimShape.Square, StimColor.Blue));
                trialOrder.Add(new Trial(ProblemType.Color, StimShape.Circle, StimColor.Red));
                // Prints the trial list to the Unity console, one trial per line, followed by a
                // blank line.
                for (int i = 0; i < trialOrder.Count; i++)
                {
                    Debug.Log($"{trialOrder[i].problemType}, {trialOrder[i].stimShape}, {trialOrder[i].stimColor}");
                }
                Debug.Log(" ");
                break;
            case Stage.ColorRemedial:
                title.text = configuration.PracticeColorRemedialTitle;
                instructionsText.text = configuration.PracticeColorRemedialInstructions;
                playButton.GetComponentInChildren<Text>().text = configuration.PracticeColorRemedialPlayButton;
                trialOrder.Add(new Trial(ProblemType.Color, StimShape.Circle, StimColor.Blue));
                trialOrder.Add(new Trial(ProblemType.Color, StimShape.Square, StimColor.Red));
                for (int i = 0; i < trialOrder.Count; i++)
                {
                    Debug.Log($"{trialOrder[i].problemType}, {trialOrder[i].stimShape}, {trialOrder[i].stimColor}");
                }
                Debug.Log(" ");
                break;
            case Stage.ShapePractice:
                title.text = configuration.PracticeShapeTitle;
                instructionsText.text = configuration.PracticeShapeInstructions;
                playButton.GetComponentInChildren<Text>().text = configuration.PracticeShapePlayButton;
                trialOrder.Add(new Trial(ProblemType.Shape, StimShape.Circle, StimColor.Red));
                trialOrder.Add(new Trial(ProblemType.Shape, StimShape.Square, StimColor.Blue));
                for (int i = 0; i < trialOrder.Count; i++)
                {
                    Debug.Log($"{trialOrder[i].problemType}, {trialOrder[i].stimShape}, {trialOrder[i].stimColor}");
                }
                Debug.Log(" ");
                break;
            case Stage.ShapeRemedial:
                title.text = configuration.PracticeShapeRemedialTitle;
                instructionsText.text = configuration.PracticeShapeRemedialInstructions;
                playButton.GetComponentInChildren<Text>().text = configuration.PracticeShapeRemedialPlayButton;
                trialOrder.Add(new Trial(ProblemType.Shape, StimShape.Square, StimColor.Blue));
                trialOrder.Add(new Trial(ProblemType.Shape, StimShape.Circle, StimColor.Red));
                for (int i = 0; i < trialOrder.Count; i++)
                {
                    Debug.Log($"{trialOrder[i].problemType}, {trialOrder[i].stimShape}, {trialOrder[i].stimColor}");
                }
                Debug.Log(" ");
                break;
            case Stage.MixedPractice:
                title.text = configuration.PracticeMixedTitle;
                instructionsText.text = configuration.PracticeMixedInstructions;
                playButton.GetComponentInChildren<Text>().text = configuration.PracticeMixedPlayButton;
                // Two shape trials and then two color trials, so each rule uses each button once.
                // The red square goes left and the blue circle right by shape, and the red circle
                // goes left and the blue square right by color.
                trialOrder.Add(new Trial(ProblemType.Shape, StimShape.Square, StimColor.Red));
                trialOrder.Add(new Trial(ProblemType.Shape, StimShape.Circle, StimColor.Blue));
                trialOrder.Add(new Trial(ProblemType.Color, StimShape.Circle, StimColor.Red));
                trialOrder.Add(new Trial(ProblemType.Color, StimShape.Square, StimColor.Blue));

                for (int i = 0; i < trialOrder.Count; i++)
                {
                    Debug.Log($"{trialOrder[i].problemType}, {trialOrder[i].stimShape}, {trialOrder[i].stimColor}");
                }
                Debug.Log(" ");
                break;
            case Stage.MixedRemedial:
                title.text = configuration.PracticeMixedRemedialTitle;
                instructionsText.text = configuration.PracticeMixedRemedialInstructions;
                playButton.GetComponentInChildren<Text>().text = configuration.PracticeMixedRemedialPlayButton;
                // Rules alternate Color, Shape, Color, Shape, so every trial after the first
                // changes rule.
                trialOrder.Add(new Trial(ProblemType.Color, StimShape.Circle, StimColor.Blue));
                trialOrder.Add(new Trial(ProblemType.Shape, StimShape.Circle, StimColor.Blue));
                trialOrder.Add(new Trial(ProblemType.Color, StimShape.Square, StimColor.Red));
                trialOrder.Add(new Trial(ProblemType.Shape, StimShape.Square, StimColor.Red));

                for (int i = 0; i < trialOrder.Count; i++)
                {
                    Debug.Log($"{trialOrder[i].problemType}, {trialOrder[i].stimShape}, {trialOrder[i].stimColor}");
                }
                Debug.Log(" ");
                break;
            case Stage.MixedAssessment:
                title.text = configuration.AssessmentMixedTitle;
                instructionsText.text = configuration.AssessmentMixedInstructions;
                playButton.GetComponentInChildren<Text>().text = configuration.AssessmentMixedPlayButton;

                // With a count of zero for one rule, that rule's four trial types are given no
                // trials. Each single-rule block therefore holds one problem type only.
                if (colorFirstAssessment)
                {
                    trialOrder = new RuleSwitchSequenceGenerator(ASSESSMENT_COLOR_ONLY_ROUNDS, 0, onlyShapeOrColorSets)
                        .GenerateStimList();
                    trialOrder.AddRange(new RuleSwitchSequenceGenerator(0, ASSESSMENT_SHAPE_ONLY_ROUNDS, onlyShapeOrColorSets).GenerateStimList());
                }
                else
                {
                    trialOrder = new RuleSwitchSequenceGenerator(0, ASSESSMENT_SHAPE_ONLY_ROUNDS, onlyShapeOrColorSets)
                        .GenerateStimList();
                    trialOrder.AddRange(new RuleSwitchSequenceGenerator(ASSESSMENT_COLOR_ONLY_ROUNDS, 0, onlyShapeOrColorSets).GenerateStimList());

                }
                // Every one of the eight trial types gets ASSESSMENT_MIXED_ROUNDS, and this
                // generator keeps the problem-type run limit active.
                trialOrder.AddRange(new RuleSwitchSequenceGenerator(ASSESSMENT_MIXED_ROUNDS).GenerateStimList());

                for (int i = 0; i < trialOrder.Count; i++)
                {
                    Debug.Log($"{trialOrder[i].problemType}, {trialOrder[i].stimShape}, {trialOrder[i].stimColor}");
                }
                Debug.Log(" ");
                break;

            default:
                Debug.LogError($"Stage unsupported: {currentStage}");
                break;
        }


    }

    public void ApplyConfiguration()
    {
        configuration = BatteryManager.GetConfiguration<ConfigurationOptions>();
    }

    /// <summary>
    /// On the greeting, pressing play advances to ColorPractice and fires Instructions again. The
    /// self-transition reruns InstructionsStateEnter, so the new stage's texts and trials load. On
    /// any other stage, pressing play starts the trials through ITI.
    /// </summary>
    private void InstructionsStateUpdate()
    {
        if (currentStage == Stage.Greeting && playButtonClicked)
        {
            currentStage++;
            // Cleared before the trigger so the re-entered Instructions state does not take this
            // click as a second press.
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
        // Hiding the play button here also covers the stage-to-stage loop, because
        // InstructionsStateEnter shows it again.
        instructionsPanel.SetActive(false);
        playButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the mixed assessment waits itiTime. Other stages keep the last endTime, so
    /// ITIStateUpdate moves on as soon as Time.time has passed it.
    /// </summary>
    private void ITIStateEnter()
    {
        if (currentStage == Stage.MixedAssessment)
            endTime = Time.time + itiTime;
    }

    private void ITIStateUpdate()
    {

        if (Time.time >= endTime)
        {
            // Moves to the next trial. With 4 trials the index runs 0 to 3, and reaching 4 ends
            // the stage.
            if (++currentTrialIndex < trialOrder.Count)
            {
                PreTask();
            }
            else
            {
                // A practice stage goes to its remedial stage if shouldPlayRemedial is set, and
                // otherwise to the next practice or the assessment. Remedial stages always move
                // on, and the mixed assessment ends the run at MAX.
                switch (currentStage)
                {
                    case Stage.ColorPractice:
                        if (shouldPlayRemedial)
                        {
                            currentStage = Stage.ColorRemedial;
                        }
                        else
                        {
                            currentStage = Stage.ShapePractice;
                        }
                        break;
                    case Stage.ColorRemedial:
                        currentStage = Stage.ShapePractice;
                        break;
                    case Stage.ShapePractice:
                        if (shouldPlayRemedial)
                        {
                            currentStage = Stage.ShapeRemedial;
                        }
                        else
                        {
                            currentStage = Stage.MixedPractice;
                        }
                        break;
                    case Stage.ShapeRemedial:
                        currentStage = Stage.MixedPractice;
                        break;
                    case Stage.MixedPractice:
                        if (shouldPlayRemedial)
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
                        Debug.LogError($"Stage unsupported: {currentStage}");
                        break;
                }
                // Cleared so the next stage starts with no pending remedial round.
                shouldPlayRemedial = false;
                if (currentStage == Stage.MAX)
                {
                    Done();
                }
                else
                {
                    Instructions();
                }
            }
        }
    }

    /// <summary>
    /// Scores the response that TaskStateUpdate has just appended against the current trial. Each
    /// wrong answer, including a timeout, raises practiceErrors, which InstructionsStateEnter reset
    /// for this stage. Only the three practice stages can set shouldPlayRemedial. In MixedPractice,
    /// for example, a first error gives 1, which is not above 1; a second gives 2, which flags a
    /// remedial round.
    /// </summary>
    private void FeedbackStateEnter()
    {
        feedbackPanel.SetActive(true);
        var correct = CheckAnswer(responses[responses.Count - 1], trialOrder[currentTrialIndex].problemType,
            trialOrder[currentTrialIndex].stimShape, trialOrder[currentTrialIndex].stimColor);
        if (correct)
        {
            feedbackImage.sprite = feedbackHappy;
        }
        else
        {
            feedbackImage.sprite = feedbackSad;

            practiceErrors++;
            if (currentStage == Stage.ColorPractice || currentStage == Stage.ShapePractice)
            {
                if (practiceErrors > permissibleSinglePracticeErrors)
                {
                    shouldPlayRemedial = true;
                }
            }
            else if (currentStage == Stage.MixedPractice)
            {
                if (practiceErrors > permissibleMixedPracticeErrors)
                {
                    shouldPlayRemedial = true;
                }
            }
        }

        // Feedback stays on screen for feedbackTime before FeedbackStateUpdate fires ITI.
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

    /// <summary>
    /// Shows the task panel and the rule indicator before the stimulus. The stim object is active
    /// but transparent until TaskStateEnter assigns its sprite and color. Both buttons switch to
    /// their trial look, red and square on the left and blue and circle on the right.
    /// </summary>
    private void PreTaskStateEnter()
    {
        taskPanel.SetActive(true);
        menuButton.GetComponentInChildren<TMP_Text>().text = configuration.QuitButton;
        title.gameObject.SetActive(false);
        typeIndicator.gameObject.SetActive(true);
        stim.gameObject.SetActive(true);
        stim.color = Color.clear;
        var tempProblemType = trialOrder[currentTrialIndex].problemType;
        var tempStimShape = trialOrder[currentTrialIndex].stimShape;
        var tempStimColor = trialOrder[currentTrialIndex].stimColor;

        leftButton.image.color = buttonsRedColor;
        rightButton.image.color = buttonsBlueColor;
        leftButton.image.sprite = buttonsSquareSprite;
        rightButton.image.sprite = buttonsCircleSprite;

        switch (tempProblemType)
        {
            case ProblemType.Color:
                title.text = "";
                typeIndicator.text = "Color";
                break;
            case ProblemType.Shape:
                title.text = "";
                // Capitalizes stimNounSingular for the indicator, so "shape" becomes "Shape". It
                // reads index 0, so the noun must not be empty.
                var stimNounSingularCapitalized = $"{char.ToUpper(stimNounSingular[0])}{stimNounSingular.Substring(1)}";
                typeIndicator.text = stimNounSingularCapitalized;
                break;
            default:
                Debug.Log($"Unknown problem type: {tempProblemType}");
                break;
        }
        // The stimulus appears preTaskTime seconds after the indicator.
        endTime = Time.time + preTaskTime;
    }

    private void PreTaskStateUpdate()
    {
        if (Time.time >= endTime)
        {
            Task();
        }
    }

    /// <summary>
    /// Enables the buttons, shows the stimulus and starts three clocks. presentationTime
    /// (Epoch.Time) is kept for reaction time, endTime marks the 15 s response deadline, and
    /// timeToTurnOffStim hides the stimulus after 1 s.
    /// </summary>
    private void TaskStateEnter()
    {
        leftButton.interactable = true;
        rightButton.interactable = true;
        var tempProblemType = trialOrder[currentTrialIndex].problemType;
        var tempStimShape = trialOrder[currentTrialIndex].stimShape;
        var tempStimColor = trialOrder[currentTrialIndex].stimColor;

        var shape = tempStimShape;
        var color = tempStimColor;

        // Shapes mode picks one of four colored sprites and sets a white tint, which leaves the
        // sprite's own colors unchanged. CatsAndDogs mode picks the cat or dog sprite by shape and
        // tints it red or blue.
        if (currentStimType == StimType.Shapes)
        {
            stim.color = Color.white;
            switch (shape, color)
            {
                case (StimShape.Square, StimColor.Red):
                    stim.sprite = redSquare;
                    break;
                case (StimShape.Square, StimColor.Blue):
                    stim.sprite = blueSquare;
                    break;
                case (StimShape.Circle, StimColor.Red):
                    stim.sprite = redCircle;
                    break;
                case (StimShape.Circle, StimColor.Blue):
                    stim.sprite = blueCircle;
                    break;
                default:
                    Debug.LogError($"Stim unsupported: {(StimShape.Square, StimColor.Blue)}");
                    break;

            }
        }
        else if (currentStimType == StimType.CatsAndDogs)
        {
            if (shape == StimShape.Square)
            {
                stim.sprite = catSprite;
            }
            else
            {
                stim.sprite = dogSprite;
            }
            if (color == StimColor.Blue)
            {
                stim.color = Color.blue;
            }
            else
            {
                stim.color = Color.red;
            }
        }
        presentationTime = Epoch.Time;
        endTime = Time.time + taskTime;
        timeToTurnOffStim = Time.time + stimDisplayTime;
    }

    /// <summary>
    /// Runs on each frame of a trial. It hides the stimulus once its display time ends, then ends
    /// the trial on a timeout or a press. The timeout is checked first, so a press after the
    /// deadline counts as no response, and left is checked before right. Every exit appends to
    /// responses before Transition, so Feedback can read it.
    /// </summary>
    private void TaskStateUpdate()
    {
        void Transition()
        {
            // Practice and remedial stages show feedback. The mixed assessment goes straight to
            // the next ITI.
            if (currentStage == Stage.ColorPractice || currentStage == Stage.ColorRemedial
                    || currentStage == Stage.ShapePractice || currentStage == Stage.ShapeRemedial
                    || currentStage == Stage.MixedPractice || currentStage == Stage.MixedRemedial)
            {
                Feedback();
            }
            else
            {
                ITI();
            }
        }

        // Scores and logs a response only in the mixed assessment. Each trial gets exactly one
        // outcome: a hit when the answer matches the feature the rule names, no response when
        // responseColor is MAX, and otherwise a miss. The outcome is counted under its rule, under
        // switch or non-switch, and in the totals.
        void LogResponse(StimColor responseColor, StimShape responseShape)
        {
            if (currentStage == Stage.MixedAssessment)
            {
                var isCorrect = false;
                var responseTime = Epoch.Time;
                // The difference from the presentationTime stored in TaskStateEnter. For example,
                // presented at 100.0 and answered at 100.6 gives 0.6.
                var reactionTime = responseTime - presentationTime;

                var tempProblemType = trialOrder[currentTrialIndex].problemType;
                var tempStimShape = trialOrder[currentTrialIndex].stimShape;
                var tempStimColor = trialOrder[currentTrialIndex].stimColor;

                if (tempProblemType == ProblemType.Color && responseColor == tempStimColor)
                {
                    colorHits++;
                    colorHitReactionTimes.Add(reactionTime);
                    isCorrect = true;
                    if (TrialIsSwitch)
                    {
                        switchHits++;
                        switchHitReactionTimes.Add(reactionTime);
                    }
                    else
                    {
                        nonSwitchHits++;
                        nonSwitchHitReactionTimes.Add(reactionTime);
                    }
                    totalHits++;
                    allHitReactionTimes.Add(reactionTime);
                }
                else if (tempProblemType == ProblemType.Shape && responseShape == tempStimShape)
                {
                    shapeHits++;
                    shapeHitReactionTimes.Add(reactionTime);
                    isCorrect = true;
                    if (TrialIsSwitch)
                    {
                        switchHits++;
                        switchHitReactionTimes.Add(reactionTime);
                    }
                    else
                    {
                        nonSwitchHits++;
                        nonSwitchHitReactionTimes.Add(reactionTime);
                    }
                    totalHits++;
                    allHitReactionTimes.Add(reactionTime);
                }
                else if (responseColor == StimColor.MAX)
                {
                    if (CurrentProblemType == ProblemType.Color)
                    {
                        colorNoResponses++;
                    }
                    else
                    {
                        shapeNoResponses++;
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
                else
                {
                    if (CurrentProblemType == ProblemType.Color)
                    {
                        colorMisses++;
                    }
                    else
                    {
                        shapeMisses++;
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

                //Log the trial
                var congruence = (CurrentStimColor == StimColor.Red && CurrentStimShape == StimShape.Square) ||
                    (CurrentStimColor == StimColor.Blue && CurrentStimShape == StimShape.Circle);
                // A trial is congruent when both rules pick the same button: a red square points
                // left either way, and a blue circle points right. One JSON record per assessment
                // trial goes to trialLog.
                trialLog.LogJsonObject(new JsonObject
                {
                    { "Event", "Trial" },
                    { "Stage", GetCurrentAssessmentBlock().ToString() },
                    { "Trial", (double)currentTrialIndex },
                    { "ProblemType", CurrentProblemType.ToString() },
                    { "TargetColor", CurrentStimColor.ToString() },
                    { "TargetShape", CurrentStimShape.ToString() },
                    { "IsCongruent", congruence },
                    { "ResponseColor", responseColor.ToString() },
                    { "ResponseShape", responseShape.ToString() },
                    { "IsCorrect", isCorrect },
                    { "IsSwitchTrial", TrialIsSwitch },
                    { "PresentationTime", presentationTime },
                    { "ResponseTime", responseTime },
                    { "ReactionTime", reactionTime }
                });
            }
        }

        // Hides the stimulus after stimDisplayTime while the response window stays open.
        if (Time.time >= timeToTurnOffStim)
        {
            stim.color = Color.clear;
        }

        if (Time.time >= endTime) // Late response
        {
            // Direction.MAX marks the timeout; CheckAnswer scores it as wrong in practice
            // feedback.
            responses.Add(Direction.MAX);
            LogResponse(StimColor.MAX, StimShape.MAX);
            Transition();
        }
        else if (leftButtonClicked)
        {
            responses.Add(Direction.Left);
            // Left answers red on color trials and square on shape trials.
            LogResponse(StimColor.Red, StimShape.Square);

            leftButtonClicked = false;
            Transition();
        }
        else if (rightButtonClicked)
        {
            responses.Add(Direction.Right);
            // Right answers blue on color trials and circle on shape trials.
            LogResponse(StimColor.Blue, StimShape.Circle);

            rightButtonClicked = false;
            Transition();
        }
    }

    private void TaskStateExit()
    {
        // The buttons are made non-interactable here, so a press between trials raises no flag.
        stim.gameObject.SetActive(false);
        typeIndicator.gameObject.SetActive(false);
        leftButton.interactable = false;
        rightButton.interactable = false;
    }

    /// <summary>
    /// Builds the summary. Each accuracy divides a category's hits by its hits plus misses plus no
    /// responses, and each average covers hit reaction times only. For example, 30 color hits, 8
    /// misses and 2 no responses call GeneralMath.Accuracy(30, 40).
    /// </summary>
    private void DoneStateEnter()
    {
        var colorHitAccuracy = GeneralMath.Accuracy(colorHits, colorHits + colorMisses + colorNoResponses);
        var colorHitAverageReactionTime = GeneralMath.SafeAverage(colorHitReactionTimes, logManagerIsEmpty);
        var shapeHitAccuracy = GeneralMath.Accuracy(shapeHits, shapeHits + shapeMisses + shapeNoResponses);
        var shapeHitAverageReactionTime = GeneralMath.SafeAverage(shapeHitReactionTimes, logManagerIsEmpty);
        var switchHitAccuracy = GeneralMath.Accuracy(switchHits, switchHits + switchMisses + switchNoResponses);
        var switchHitAverageReactionTime = GeneralMath.SafeAverage(switchHitReactionTimes, logManagerIsEmpty);
        var nonSwitchHitAccuracy = GeneralMath.Accuracy(nonSwitchHits, nonSwitchHits + nonSwitchMisses + nonSwitchNoResponses);
        var nonSwitchHitAverageReactionTime = GeneralMath.SafeAverage(nonSwitchHitReactionTimes, logManagerIsEmpty);
        var totalHitAccuracy = GeneralMath.Accuracy(totalHits, totalHits + totalMisses + totalNoResponses);
        var totalHitAverageReactionTime = GeneralMath.SafeAverage(allHitReactionTimes, logManagerIsEmpty);
        // Log the overall data
        LogManager.GetBatteryLog().LogJsonObject("RuleSwitch", startTime, new JsonObject
        {
            { "Parameters", baseStageInfo.Serialize() },

            { "ColorHits", (double)colorHits },
            { "ColorMisses", (double)colorMisses },
            { "ColorNoResponses", (double)colorNoResponses },
            { "ColorHitAccuracy", colorHitAccuracy },
            { "ColorHitAverageReactionTime", colorHitAverageReactionTime },
            { "ShapeHits", (double)shapeHits },
            { "ShapeMisses", (double)shapeMisses },
            { "ShapeNoResponses", (double)shapeNoResponses },
            { "ShapeHitAccuracy", shapeHitAccuracy },
            { "ShapeHitAverageReactionTime", shapeHitAverageReactionTime },
            { "SwitchHits", (double)switchHits },
            { "SwitchMisses", (double)switchMisses },
            { "SwitchNoResponses", (double)switchNoResponses },
            { "SwitchHitAccuracy", switchHitAccuracy },
            { "SwitchHitAverageReactionTime", switchHitAverageReactionTime },
            { "NonSwitchHits", (double)nonSwitchHits },
            { "NonSwitchMisses", (double)nonSwitchMisses },
            { "NonSwitchNoResponses", (double)nonSwitchNoResponses },
            { "NonSwitchHitAccuracy", nonSwitchHitAccuracy },
            { "NonSwitchHitAverageReactionTime", nonSwitchHitAverageReactionTime },
            { "TotalHits", (double)totalHits },
            { "TotalMisses", (double)totalMisses },
            { "TotalNoResponses", (double)totalNoResponses },
            { "TotalHitAccuracy", totalHitAccuracy },
            { "TotalHitAverageReactionTime", totalHitAverageReactionTime },
        });
        // Writes the End event to the trial log before the battery may advance.
        FinishTask();

        // Either moves the battery on immediately, or shows the done panel with the menu button
        // relabeled to the Continue text.
        if (skipEnd)
        {
            BatteryManager.AdvanceBatteryStage();
        }
        else
        {
            donePanel.SetActive(true);
            menuButton.GetComponentInChildren<TMP_Text>().text = configuration.ContinueButton;
            menuButton.gameObject.SetActive(true);
        }
    }

    private void DoneStateUpdate()
    {
    }

    private void DoneStateExit()
    {

    }

    /// <summary>
    /// Left is correct for red on color trials and for square on shape trials; right is correct for
    /// blue and circle. Any other case, including Direction.MAX from a timeout, returns false.
    /// </summary>
    private bool CheckAnswer(Direction whichButton, ProblemType problemType, StimShape problemShape, StimColor problemColor) // returns if the answer is correct
    {
        if (problemType == ProblemType.Color)
        {
            if (problemColor == StimColor.Red && whichButton == Direction.Left)
            {
                return true;
            }
            if (problemColor == StimColor.Blue && whichButton == Direction.Right)
            {
                return true;
            }
        }
        else if (problemType == ProblemType.Shape)
        {
            if (problemShape == StimShape.Square && whichButton == Direction.Left)
            {
                return true;
            }
            if (problemShape == StimShape.Circle && whichButton == Direction.Right)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Labels the current assessment trial by its index. Indexes below lastTrialInBlock1 form the
    /// first single-rule block, indexes below lastTrialInBlock2 the second, and later ones the
    /// mixed block. With the defaults 20 and 40 and color first, index 5 is ColorAssessment, 25 is
    /// ShapeAssessment and 45 is MixedAssessment.
    /// </summary>
    private AssessmentBlock GetCurrentAssessmentBlock()
    {
        if (currentStage != Stage.MixedAssessment)
        {
            return AssessmentBlock.MAX;
        }

        if (currentTrialIndex < lastTrialInBlock1)
        {
            if (colorFirstAssessment)
            {
                return AssessmentBlock.ColorAssessment;
            }
            return AssessmentBlock.ShapeAssessment;
        }
        else if (currentTrialIndex < lastTrialInBlock2)
        {
            if (colorFirstAssessment)
            {
                return AssessmentBlock.ShapeAssessment;
            }
            return AssessmentBlock.ColorAssessment;
        }
        return AssessmentBlock.MixedAssessment;
    }

    private void EntryStateEnter()
    {
        // Recorded as the run start time for the battery summary log.
        startTime = Epoch.Time;
        Instructions();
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
        // The options panel is hidden once the run leaves the Entry state.
        optionsPanel.SetActive(false);
    }

    /// <summary>
    /// Registers seven states and the trigger transitions between them. Instructions can loop to
    /// itself, which happens when the greeting advances. ITI leads to PreTask, back to Instructions
    /// for a new stage, or to Done. Task leads to Feedback or straight to ITI, and Done has no
    /// outgoing transition.
    /// </summary>
    private StateMachine<StateBool, StateTrigger> ConstructStateMachine()
    {
        var ret = new StateMachine<StateBool, StateTrigger>(stateMachineVerbosity);

        var entryState = new UpdatingLambdaState(entryStateName, EntryStateEnter, EntryStateExit, EntryStateUpdate);
        var instructionsState = new UpdatingLambdaState(instructionsStateName, InstructionsStateEnter, InstructionsStateExit, InstructionsStateUpdate);
        // ITI and PreTask have no exit callback.
        var itiState = new UpdatingLambdaState(itiStateName, ITIStateEnter, null, ITIStateUpdate);
        var feedbackState = new UpdatingLambdaState(feedbackStateName, FeedbackStateEnter, FeedbackStateExit, FeedbackStateUpdate);
        var preTaskState = new UpdatingLambdaState(preTaskStateName, PreTaskStateEnter, null, PreTaskStateUpdate);
        var taskState = new UpdatingLambdaState(taskStateName, TaskStateEnter, TaskStateExit, TaskStateUpdate);
        var doneState = new UpdatingLambdaState(doneStateName, DoneStateEnter, DoneStateExit, DoneStateUpdate);

        ret.AddEntryState(entryState);
        ret.AddState(instructionsState);
        ret.AddState(itiState);
        ret.AddState(feedbackState);
        ret.AddState(preTaskState);
        ret.AddState(taskState);
        ret.AddState(doneState);

        ret.AddTransition(entryState, instructionsState, ret.CreateTriggerCondition(StateTrigger.Instructions));
        ret.AddTransition(instructionsState, instructionsState, ret.CreateTriggerCondition(StateTrigger.Instructions));
        ret.AddTransition(instructionsState, itiState, ret.CreateTriggerCondition(StateTrigger.ITI));
        ret.AddTransition(itiState, preTaskState, ret.CreateTriggerCondition(StateTrigger.PreTask));
        ret.AddTransition(preTaskState, taskState, ret.CreateTriggerCondition(StateTrigger.Task));
        ret.AddTransition(taskState, feedbackState, ret.CreateTriggerCondition(StateTrigger.Feedback));
        ret.AddTransition(feedbackState, itiState, ret.CreateTriggerCondition(StateTrigger.ITI));
        ret.AddTransition(taskState, itiState, ret.CreateTriggerCondition(StateTrigger.ITI));
        ret.AddTransition(itiState, instructionsState, ret.CreateTriggerCondition(StateTrigger.Instructions));
        ret.AddTransition(itiState, doneState, ret.CreateTriggerCondition(StateTrigger.Done));

        return ret;
    }

    private void SetGameModes(StimType ruleSwitchMode = StimType.Shapes)
    {
        // Read by TaskStateEnter to choose between shape sprites and tinted animal sprites.
        currentStimType = ruleSwitchMode;
    }

    /// <summary>
    /// Noun shown on the indicator for shape-rule trials, capitalized in PreTaskStateEnter.
    /// </summary>
    private String stimNounSingular = "shape";
    private String stimNounPlural = "shapes";

    private void FinishTask()
    {
        // The null-conditional call skips the End event when trialLog is null, as it is after
        // FocusLost.
        trialLog?.LogJsonObject(new JsonObject
        {
            { "Event", "End" },
            { "t", Epoch.Time }
        });
    }

    /// <summary>
    /// Copies the stage parameters into the engine and derives the block boundaries. With 2 color
    /// sets, 2 shape sets and 5 mixed sets, lastTrialInBlock1 = (2 + 2) * 4 = 16 and
    /// lastTrialInBlock2 = 5 * 8 = 40.
    /// </summary>
    private void SetParameters(RuleSwitchStageInfo rsParams)
    {
        SetGameModes(rsParams.StimType);
        preTaskTime = (float)rsParams.PreTaskTime;

        colorFirstAssessment = Convert.ToBoolean(rsParams.FirstAssessment);

        ASSESSMENT_MIXED_ROUNDS = rsParams.MixedAssessmentSets;
        ASSESSMENT_COLOR_ONLY_ROUNDS = rsParams.ColorAssessmentSets;
        ASSESSMENT_SHAPE_ONLY_ROUNDS = rsParams.ShapeAssessmentSets;

        lastTrialInBlock1 = (ASSESSMENT_COLOR_ONLY_ROUNDS + ASSESSMENT_SHAPE_ONLY_ROUNDS) * stimsPerShapeOrColorOnlyAssessment;
        lastTrialInBlock2 = ASSESSMENT_MIXED_ROUNDS * stimsPerMixedAssessment;

        skipEnd = rsParams.SkipEndScreen;
    }

    /// <summary>
    /// True when the current trial's rule differs from the previous trial in trialOrder, so index 0
    /// is never a switch. Because the assessment list is joined from blocks, the first trial of a
    /// block is a switch if the block before ended on the other rule.
    /// </summary>
    private bool TrialIsSwitch => trialOrder.Count > 1 && currentTrialIndex > 0 && !(trialOrder[currentTrialIndex].problemType == trialOrder[currentTrialIndex - 1].problemType);

    /// <summary>
    /// Assessment outcome counters filled by LogResponse and summarized by DoneStateEnter.
    /// InstructionsStateEnter does not reset them.
    /// </summary>
    private int colorHits = 0;
    private int colorMisses = 0;
    private int colorNoResponses = 0;
    private int shapeHits = 0;
    private int shapeMisses = 0;
    private int shapeNoResponses = 0;
    private int switchHits = 0;
    private int switchMisses = 0;
    private int switchNoResponses = 0;
    private int nonSwitchHits = 0;
    private int nonSwitchMisses = 0;
    private int nonSwitchNoResponses = 0;
    private int totalHits = 0;
    private int totalMisses = 0;
    private int totalNoResponses = 0;

    /// <summary>
    /// Both hold Epoch.Time values: startTime labels the summary log entry, and presentationTime is
    /// the base for each reaction time.
    /// </summary>
    private double startTime;
    private double presentationTime;

    /// <summary>
    /// Passed as the second argument of every GeneralMath.SafeAverage call in DoneStateEnter.
    /// </summary>
    private float logManagerIsEmpty;

    public override void FocusAcquired()
    { }

    public override void FocusLost()
    {
        // Drops the trial log reference; FinishTask's null check allows for this.
        this.trialLog = null;
    }

    public RuleSwitchStageInfo baseStageInfo;
    private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;
    public GeneralPartLog trialLog;
    /// <summary>
    /// Starts a run. It keeps the stage info for the summary log, creates the per-trial log and
    /// writes its Start event, then applies the parameters.
    /// </summary>
    public void BeginTask(RuleSwitchStageInfo baseStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        this.baseStageInfo = baseStageInfo;
        this.scriptContext = scriptContext;
        this.trialLog = LogManager.CreateGeneralLog("RuleSwitchTrial", baseStageInfo.Serialize(), scriptContext.Serialize());
        trialLog.LogJsonObject(new JsonObject
        {
            { "Event", "Start" },
            { "t", Epoch.Time },
            { "Parameters", baseStageInfo.Serialize() }
        });

        SetParameters(baseStageInfo);
    }
}
