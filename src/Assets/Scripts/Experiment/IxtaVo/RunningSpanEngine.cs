/*
 * Runs a running-span memory task as a Unity component: pictures are shown one at a time, then the
 * participant picks the last few pictures in order on an on-screen keyboard, and each trial is
 * scored and logged as JSON. PARTStart wires the Next button and the keystroke callback, picks the
 * stimulus set, creates the RunningSpanAlgorithm and builds the state machine, which Update then
 * ticks every frame. Control flows Entry, Explanation, PreCue, then a Cue/ISI loop until every
 * pattern item has been shown, then Input, whose Submit scores the answer and goes to Feedback in
 * practice or straight to ITI in assessment. ITI starts another trial, returns to PreCue when the
 * algorithm reports a finished stage, or goes to End, which logs totals and calls the done
 * callback. States share data through fields such as pattern, exitTime, CurrentCue, CurrentStage
 * and the remedial flags.
 */
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.StateMachine;
using RALNOFEN.Study;
using RALNOFEN.Utility;
using Cognitive.CorsiBlocks;
using LightJson;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static RunningSpanPictureSet;
namespace IxtaVo
{
    /// <summary>
    /// Implements the task engine for a running span task
    /// </summary>
    public class RunningSpanEngine : MonoBehaviour
    {
        /// <summary>
        /// Passed to the StateMachine constructor in ConstructStateMachine, so only its value at
        /// PARTStart time has any effect.
        /// </summary>
        public bool verboseValue = false;

        /// <summary>
        /// Each trigger is fired by the small wrapper method of the same name and leads into the
        /// state it names; ConstructStateMachine defines which source states accept it.
        /// </summary>
        public enum StateTrigger
        {
            Explanation = 0,
            PreCue,
            Cue,
            Feedback,
            ISI,
            ITI,
            Input,
            End,
            MAX
        }

        /// <summary>
        /// Fills the state machine's first type parameter; no boolean conditions are defined, so
        /// every transition here is trigger-driven.
        /// </summary>
        public enum StateBool
        {
            MAX
        }

        /// <summary>
        /// ITIUpdate advances CurrentStage with ++ and wraps MAX back to Practice, so the declared
        /// order is the order stages run.
        /// </summary>
        public enum Stage
        {
            Practice = 0,
            Assessment = 1,
            MAX
        }

        /// <summary>
        /// Counts assessment trials only; Submit increments it after writing the trial log, so the
        /// first assessment trial is logged as Trial 0.
        /// </summary>
        public int TrialNumber { get; private set; }
        [Header("Options Panel")]
        [Header("Explanation Panel")]
        [SerializeField] private GameObject explanationPanel;
        [SerializeField] private TMP_Text explanationTitle;
        [SerializeField] private TMP_Text explanationTextField;
        [SerializeField] private Image explanationImage;
        [SerializeField] private Sprite explanationAnimalsSprite;
        [SerializeField] private Sprite explanationFruitsAndVeggiesSprite;

        [Header("PreCuePractice Panel")]
        [SerializeField] private GameObject preCuePracticePanel;
        [SerializeField] private TMP_Text preCuePracticeTopTextField;
        [SerializeField] private TMP_Text preCuePracticeBottomTextField;
        [SerializeField] private GameObject preCuePracticeFirstImageBorder;
        [SerializeField] private GameObject preCuePracticeSecondImageBorder;
        [SerializeField] private Image preCuePracticeImage1;
        [SerializeField] private Image preCuePracticeImage2;
        [SerializeField] private Image preCuePracticeImage3;
        [SerializeField] private Sprite preCueAnimalsSprite1;
        [SerializeField] private Sprite preCueAnimalsSprite2;
        [SerializeField] private Sprite preCueAnimalsSprite3;
        [SerializeField] private Sprite preCueFruitsAndVeggiesSprite1;
        [SerializeField] private Sprite preCueFruitsAndVeggiesSprite2;
        [SerializeField] private Sprite preCueFruitsAndVeggiesSprite3;


        [Header("PreCue Panel")]
        [SerializeField] private GameObject preCuePanel;
        [SerializeField] private TMP_Text preCueTextField;
        [SerializeField] private Image preCueImage1;
        [SerializeField] private Image preCueImage2;
        [SerializeField] private Image preCueImage3;
        [SerializeField] private GameObject preCueFirstImageBorder;
        [SerializeField] private GameObject preCueSecondImageBorder;


        [Header("Stim Panel")]
        [SerializeField] private GameObject stimPanel;
        [SerializeField] private RunningSpanSlidingDisplay slidingDisplay;

        [Header("Input Panel")]
        [SerializeField] private GameObject inputPanel;
        [SerializeField] private GameObject inputContainer;
        [SerializeField] private GameObject inputSlot;
        [SerializeField] private RunningSpanScrollView scrollView;

        [Header("Interval Panel")]
        [SerializeField] private GameObject intervalPanel;
        [SerializeField] private Image positiveFeedback;
        [SerializeField] private Image negativeFeedback;
        [SerializeField] private TextMeshProUGUI feedbackText;


        [Header("End Panel")]
        [SerializeField] private GameObject endPanel;
        [SerializeField] private TMP_Text numCorrectTextField;

        [Header("Buttons")]
        [SerializeField] private Button nextButton;
        [SerializeField] private TextMeshProUGUI nextButtonText;
        [SerializeField] private Button quitButton;
        [SerializeField] private GameObject quitButtonPART;

        [Header("Keyboard")]
        [SerializeField] public RunningSpanKeyboard keyboard;

        // private fields
        private const string entryStateName = "Entry";
        private const string initStateName = "Init";
        private const string explanationStateName = "Explanation";
        private const string feedbackStateName = "Feedback";
        private const string preCueStateName = "PreCue";
        private const string cueStateName = "Cue";
        private const string isiStateName = "ISI";
        private const string itiStateName = "ITI";
        private const string inputStateName = "Input";
        private const string endStateName = "End";

        /// <summary>
        /// DilateTime switches Time.timeScale to this value; every timer here compares against
        /// Time.time, which follows timeScale, so 10 makes cues, intervals and the input timeout
        /// pass ten times faster.
        /// </summary>
        private float timeDilation = 10;
        /// <summary>
        /// Absolute Time.time deadline shared by all timed states: each Enter method sets it, the
        /// matching Update compares against it, and UpdateInputDisplay pushes it forward on every
        /// keystroke.
        /// </summary>
        private float exitTime;
        /// <summary>
        /// Durations in seconds of scaled game time: each picture stays for cueTime, ISI and ITI
        /// blanks last isiTime and itiTime, practice feedback lasts feedbackTime, and Input submits
        /// after selectionTime without a keystroke.
        /// </summary>
        private const float cueTime = 1.5f;
        private const float isiTime = 0.5f;
        private const float itiTime = 1f;
        private const float feedbackTime = 2f;
        private const float selectionTime = 15f;
        private int action = -1;
        private int buttonPressed = -1;

        //END SCREEN METRICS
        private int numPerfectTrials = 0;
        /// <summary>
        /// These end-screen counters and the totals below are updated in Submit only when
        /// CurrentStage is Assessment, so practice trials never affect the EndOfTask log.
        /// </summary>
        private int numCorrectImperfectTrials = 0;
        private int numCorrectResponsesInCorrectSpot = 0;
        private int numCorrectResponsesInWrongSpot = 0;
        private int totalTargets = 0;
        private int totalFillers = 0;
        /// <summary>
        /// Set in EntryEnter, so the logged Duration covers the explanation and practice stages as
        /// well as assessment.
        /// </summary>
        private double assessmentStartTime = 0;

        //CSV METRICS
        private string fillerSequence;
        private string targetSequence;
        private string responseSequence;
        public int clearCount;
        /// <summary>
        /// Set in CuePrep when the pattern is loaded, so the logged ResponseTime spans picture
        /// presentation plus input, not input alone.
        /// </summary>
        private double trialStartTime;

        /// <summary>
        /// Set by the Next button listener and cleared by whichever Update method consumes it, so
        /// one click advances the machine only once.
        /// </summary>
        private bool nextButtonClicked = false;
        /// <summary>
        /// These wording fields stay empty until EntryEnter fills them from stimulusSet;
        /// instruction texts built before that see empty strings.
        /// </summary>
        private string stimulusSetNamePlural = "";
        private string stimulusSetNameSingular = "";
        private string stimulusSetHome = "";
        private string stimulusSetTenders = "";
        private RunningSpanStimulusSet stimulusSet;
        /// <summary>
        /// Session number from ProtocolManager; PARTStart turns it into the stimulus set when no
        /// override is given.
        /// </summary>
        private int conditionOffset;

        private const int maxNumOfPracticeTrials = 2;
        /// <summary>
        /// practiceTrialErrors is zeroed in CuePrep at the start of every trial, so
        /// ShowFeedbackPanel reflects only the trial just submitted.
        /// </summary>
        private int practiceTrialsComplete = 0;
        private int practiceTrialErrors = 0;
        /// <summary>
        /// Repeat-practice rule: an error in practice sets remedial; at the next stage end
        /// ITIUpdate stays in Practice, PreCueEnter shows the repeat text and sets
        /// remedialCompleted, and the stage end after that advances and clears both flags, so at
        /// most one repeat runs per practice stage.
        /// </summary>
        private bool remedial = false;
        private bool remedialCompleted = false;
        HashSet<int> duplicateCheckWindow = new HashSet<int>();

        private StateMachine<StateBool, StateTrigger> runningSpanStateMachine;
        private RunningSpanAlgorithm algorithm;


        /// <summary>
        /// Reads through to the keyboard's picture set, so it reflects whatever set
        /// keyboard.LoadStimSet last loaded.
        /// </summary>
        private RunningSpanPictureSet pictureSet
        {
            get
            {
                return keyboard.pictureSet;
            }
        }

        /// <summary>
        /// Full stimulus sequence of the current trial; its last NumberOfTargetStimuli entries are
        /// the targets and the rest are fillers. CuePrep replaces it and Submit clears it.
        /// </summary>
        private List<int> pattern = new List<int>();
        private List<int> fillers = new List<int>();
        private List<int> targets = new List<int>();
        private RingBuffer<bool> lastResponsesPerfect = new RingBuffer<bool>(2);  //store a record of last 2 trials

        /// <summary>
        /// Read live from the algorithm each time, so it is only usable after PARTStart has created
        /// the algorithm.
        /// </summary>
        public int NumberOfTargetStimuli { get { return algorithm.GetNumOfTargets(); } }

        /// <summary>
        /// Clear and RemoveAt calls in this class act on the list keyboard.pictureInput returns,
        /// which also holds the participant's picks.
        /// </summary>
        private List<int> input { get { return keyboard.pictureInput; } }
        /// <summary>
        /// Number of pictures fully shown in this trial: CuePrep zeroes it and CueExit increments
        /// it, and ISIUpdate compares it with pattern.Count to decide between another cue and
        /// input.
        /// </summary>
        public int CurrentCue { get; private set; }

        private RunningSpanPatternGenerator patternGenerator;

        /// <summary>
        /// MAX means no override; any other value replaces the session-based choice in PARTStart.
        /// </summary>
        public RunningSpanStimulusSet overrideStimset = RunningSpanStimulusSet.MAX;

        /// <summary>
        /// Starts at Practice, the enum default.
        /// </summary>
        public Stage CurrentStage { get; set; }

        private void Awake()
        {
            // Built in Awake, so the generator exists before any PARTStart call regardless of
            // which component starts first.
            patternGenerator = new RunningSpanPatternGenerator(this);
        }

        private void Start()
        {
        }

        bool _hasPARTStarted = false;
        private Action _engineDone;
        private GeneralPartLog log;

        /// <summary>
        /// Until this runs Update returns early; it registers the Next button and keystroke
        /// listeners, then creates the algorithm before the state machine so state methods such as
        /// PreCueEnter can query NumberOfTargetStimuli.
        /// </summary>
        public void PARTStart(Action engineDone, GeneralPartLog log)
        {
            _engineDone = engineDone;
            this.log = log;
            Debug.Log("[RunningSpanEngine] PARTStart\n");
            nextButton.onClick.AddListener(NextButtonClick);
            keyboard.ListenForKeystroke(UpdateInputDisplay);
            conditionOffset = ProtocolManager.SessionNumber;
            // With no override, the absolute session number modulo the set count cycles
            // consecutive sessions through the sets in enum order, and Abs keeps a negative
            // session number from giving a negative cast value.
            stimulusSet = overrideStimset != RunningSpanStimulusSet.MAX
                ? overrideStimset
                : (RunningSpanStimulusSet)(Math.Abs(conditionOffset) % (int)RunningSpanStimulusSet.MAX);

            algorithm = new RunningSpanAlgorithm(this, block1Span: 2, block2Span: 3);

            runningSpanStateMachine = ConstructStateMachine();
            runningSpanStateMachine.Start();
            // Set last so Update never ticks a machine that has not been built and started.
            _hasPARTStarted = true;
        }

        // Update is called once per frame
        void Update()
        {
            // Guard for frames before PARTStart, when runningSpanStateMachine is still null.
            if (!_hasPARTStarted) { return;  }
            runningSpanStateMachine.Update();
            // Mirrors the pattern reference every frame; like stagePeeker, nothing in this class
            // reads it back.
            patternPeeker = pattern;
        }

        public List<int> patternPeeker;

        public Stage stagePeeker;

        public bool remedialPeeker;

        /// <summary>
        /// Toggles between normal speed and timeDilation; any scale other than exactly 1 is treated
        /// as dilated and reset to 1.
        /// </summary>
        void DilateTime()
        {
            if (Time.timeScale == 1)
            {
                Time.timeScale = timeDilation;
            }
            else
            {
                Time.timeScale = 1;
            }
        }


        void NextButtonClick()
        {
            nextButtonClicked = true;
        }

        /// <summary>
        /// Scores the submitted picks against the targets, updates assessment totals, tells the
        /// algorithm whether the trial was correct, logs the trial, clears per-trial data and fires
        /// Feedback or ITI.
        /// </summary>
        void Submit()
        {
            int correctResponsesInCorrectSpot = 0;
            int correctResponsesInWrongSpot = 0;
            string fillerString = "";
            string targetString = "";
            string responseString = "";


            // Entries are joined without separators, so picks [4, 2] log as "42"; an empty answer
            // logs as "-1".
            if (input.Count > 0)
            {
                for (int x = 0; x < input.Count; x++)
                {
                    int num = input[x];
                    responseString += num.ToString();
                }
            }
            else
            {
                responseString += "-1";
            }

            // Split of pattern into fillers and targets: pattern [3, 7, 1, 4, 2] with 2 targets
            // gives fillers [3, 7, 1] ("371") and targets [4, 2] ("42"). It runs before
            // algorithm.Answer, so it uses the target count in force while this trial ran.
            fillers.Clear();
            for (int i = 0; i < pattern.Count - NumberOfTargetStimuli; i++)
            {
                fillers.Add(pattern[i]);
                int num = pattern[i];
                fillerString += num.ToString();
            }
            targets.Clear();
            for (int i = pattern.Count - NumberOfTargetStimuli; i < pattern.Count; i++)
            {
                targets.Add(pattern[i]);
                int num = pattern[i];
                targetString += num.ToString();
            }
            (_, correctResponsesInCorrectSpot, correctResponsesInWrongSpot) = CorrectnessChecker.CheckCorrectness(targets, input);

            stagePeeker = CurrentStage;
            if (CurrentStage == Stage.Assessment)
            {
                totalTargets += targets.Count;
                totalFillers += fillers.Count;
                numCorrectResponsesInCorrectSpot += correctResponsesInCorrectSpot;
                numCorrectResponsesInWrongSpot += correctResponsesInWrongSpot;
            }

            // Perfect trial only when every target is in its spot. If all targets were given but
            // some out of place, e.g. targets [4, 2] and picks [2, 4], the trial is still wrong,
            // counting as a practice error or an assessment imperfect trial. Anything less is
            // wrong with no imperfect credit.
            if (correctResponsesInCorrectSpot == targets.Count)
            {
                algorithm.Answer(correct: true);
                if (CurrentStage == Stage.Assessment)
                {
                    numPerfectTrials++;
                }
            }
            else if (correctResponsesInCorrectSpot + correctResponsesInWrongSpot == targets.Count)
            {
                if (CurrentStage == Stage.Practice)
                {
                    practiceTrialErrors++;
                    remedial = true;
                }
                else
                {
                    numCorrectImperfectTrials++;
                }
                algorithm.Answer(correct: false);
            }
            else
            {
                if (CurrentStage == Stage.Practice)
                {
                    practiceTrialErrors++;
                    remedial = true;
                }
                algorithm.Answer(correct: false);
            }

            // TrialNumber is logged before it is incremented below.
            log.LogJsonObject(new JsonObject
            {
                { "Event", "Trial" },
                { "Stage", CurrentStage.ToString() },
                { "Trial", TrialNumber },
                { "Targets", targets.Count },
                { "Fillers", fillerString },
                { "TargetSequence", targetString },
                { "Response", responseString },
                { "CorrectInCorrectSpot", correctResponsesInCorrectSpot },
                { "CorrectInWrongSpot", correctResponsesInWrongSpot },
                { "ResponseTime", Epoch.Time - trialStartTime }
            });
            // pattern is cleared only after the log and scoring above have used it, and the next
            // trial's CuePrep refills it.
            keyboard.Close();
            if (CurrentStage == Stage.Assessment) { TrialNumber++; }

            pattern.Clear();
            clearCount = 0;
            // Practice trials get a feedback screen before the inter-trial interval; assessment
            // trials go straight to ITI.
            if (CurrentStage == Stage.Practice) { Feedback(); }
            else { ITI(); }
        }

        (int perfect, int imperfect) GetPerfectAndImperfectResponses()
        {
            // Counts position matches first, then out-of-place matches among what is left. Targets
            // [4, 2] with picks [4, 2] give (2, 0); with picks [2, 4] the first pass finds nothing
            // and the second pairs 4 with 4 and 2 with 2, giving (0, 2). Copies keep targets and
            // the keyboard list untouched.
            int perfectResponses = 0;
            int imperfectResponses = 0;
            List<int> targetsCopy = new List<int>();
            foreach (int num in targets)
            {
                targetsCopy.Add(num);
            }
            List<int> inputCopy = new List<int>();
            foreach (int num in input)
            {
                inputCopy.Add(num);
            }
            // Walks backwards so RemoveAt(i) never shifts the indices still to be compared.
            for (int i = inputCopy.Count - 1; i >= 0; i--)
            {
                if (inputCopy[i] == targetsCopy[i])
                {
                    inputCopy.RemoveAt(i);
                    targetsCopy.RemoveAt(i);
                    perfectResponses++;
                }
            }

            // Second pass: for each remaining pick from the end, scans remaining targets from the
            // end; a match removes both, counts one imperfect response, resets the target index to
            // the new end and steps to the previous pick.
            int remainingResponsesIndex = inputCopy.Count - 1;
            int remainingTargetsIndex = targetsCopy.Count - 1;
            while (remainingResponsesIndex >= 0)
            {
                while (remainingTargetsIndex >= 0)
                {
                    if (inputCopy[remainingResponsesIndex] == targetsCopy[remainingTargetsIndex])
                    {
                        inputCopy.RemoveAt(remainingResponsesIndex);
                        targetsCopy.RemoveAt(remainingTargetsIndex);
                        imperfectResponses++;
                        remainingTargetsIndex = targetsCopy.Count - 1;
                        remainingResponsesIndex--;
                    }
                    else
                    {
                        remainingTargetsIndex--;
                    }
                }
                remainingResponsesIndex--;
            }
            return (perfectResponses, imperfectResponses);
        }


        /// <summary>
        /// Keystroke callback: repaints the answer slots under inputContainer from the current
        /// picks, scrolls the slot view, and restarts the input timeout.
        /// </summary>
        void UpdateInputDisplay()
        {
            Image[] childObjects = inputContainer.GetComponentsInChildren<Image>();

            // More picks than slots drops the newest pick, so the list never holds more entries
            // than there are slots.
            if (input.Count > (childObjects.Length))
            {
                input.RemoveAt(input.Count - 1);
            }
            else if (input.Count <= (childObjects.Length))
            {
                // Each filled slot shows the keyboard image at the picked index; the template slot
                // sprite marks empty ones.
                for (int i = 0; i < input.Count; i++)
                {
                    childObjects[i].sprite = keyboard.images[input[i]].sprite;
                }
                if (input.Count == 0)
                {
                    for (int i = 0; i < childObjects.Length; i++)
                    {
                        childObjects[i].sprite = inputSlot.GetComponent<Image>().sprite;
                    }
                    scrollView.SlerpToBeginning();
                }
                else if (input.Count < (childObjects.Length))
                {
                    for (int i = input.Count; i < childObjects.Length; i++)
                    {
                        childObjects[i].sprite = inputSlot.GetComponent<Image>().sprite;
                    }
                    // Integer half of the slot count picks the scroll target: with 4 slots and 1
                    // pick, 1 < 2 scrolls to index 0; with 3 slots and 1 pick, 1 < 1 fails and it
                    // scrolls to index 2. When every slot is filled nothing is blanked or
                    // scrolled.
                    if (input.Count < (childObjects.Length / 2))
                    {
                        scrollView.SlerpToNextInput(input.Count - 1, childObjects.Length);
                    }
                    else
                    {
                        scrollView.SlerpToNextInput(input.Count + 1, childObjects.Length);
                    }
                }
            }

            // Timeout counts from the last keystroke, so a participant still choosing is not cut
            // off by InputEnter's original deadline.
            exitTime = Time.time + selectionTime;
        }

        /// <summary>
        /// The Next and quit buttons follow show, so hiding this panel also hides them until
        /// another panel shows them.
        /// </summary>
        void ShowExplanationPanel(bool show, string title = "", string textField = "", string nextButtonText = "")
        {
            switch (stimulusSet)
            {
                case RunningSpanStimulusSet.animals:
                    explanationImage.sprite = explanationAnimalsSprite;
                    break;
                case RunningSpanStimulusSet.fruitsAndVeggies:
                    explanationImage.sprite = explanationFruitsAndVeggiesSprite;
                    break;
                default:
                    Debug.Log(String.Format("Unrecognized stimulusSet: {0}", stimulusSet));
                    break;
            }
            explanationTitle.text = title;
            explanationTextField.text = textField;
            explanationPanel.SetActive(show);
            this.nextButtonText.text = nextButtonText;
            nextButton.gameObject.SetActive(show);
            quitButtonPART.SetActive(show);
        }

        /// <summary>
        /// Practice variant of the pre-cue screen: two text fields plus the three set-specific
        /// example pictures, with border flags marking which trailing pictures are targets.
        /// </summary>
        void ShowPreCuePracticePanel(bool show, string topText, string bottomText, bool firstBorderOn, bool secondBorderOn, string nextButtonText)
        {

            preCuePracticeTopTextField.text = topText;
            preCuePracticeBottomTextField.text = bottomText;
            switch (stimulusSet)
            {
                case RunningSpanStimulusSet.animals:
                    preCuePracticeImage1.sprite = preCueAnimalsSprite1;
                    preCuePracticeImage2.sprite = preCueAnimalsSprite2;
                    preCuePracticeImage3.sprite = preCueAnimalsSprite3;
                    break;
                case RunningSpanStimulusSet.fruitsAndVeggies:
                    preCuePracticeImage1.sprite = preCueFruitsAndVeggiesSprite1;
                    preCuePracticeImage2.sprite = preCueFruitsAndVeggiesSprite2;
                    preCuePracticeImage3.sprite = preCueFruitsAndVeggiesSprite3;
                    break;
                default:
                    Debug.Log(String.Format("Unrecognized stimulusSet: {0}", stimulusSet));
                    break;
            }
            // show border around nTarget images
            preCuePracticeFirstImageBorder.gameObject.SetActive(firstBorderOn);
            preCuePracticeSecondImageBorder.gameObject.SetActive(secondBorderOn);

            preCuePracticePanel.SetActive(show);
            this.nextButtonText.text = nextButtonText;
            nextButton.gameObject.SetActive(show);
            quitButtonPART.SetActive(show);
        }

        /// <summary>
        /// Assessment variant with one text field; same set-specific pictures and border rules as
        /// the practice panel.
        /// </summary>
        void ShowPreCuePanel(bool show, string text, bool firstBorderOn, bool secondBorderOn, string nextButtonText)
        {

            preCueTextField.text = text;
            switch (stimulusSet)
            {
                case RunningSpanStimulusSet.animals:
                    preCueImage1.sprite = preCueAnimalsSprite1;
                    preCueImage2.sprite = preCueAnimalsSprite2;
                    preCueImage3.sprite = preCueAnimalsSprite3;
                    break;
                case RunningSpanStimulusSet.fruitsAndVeggies:
                    preCueImage1.sprite = preCueFruitsAndVeggiesSprite1;
                    preCueImage2.sprite = preCueFruitsAndVeggiesSprite2;
                    preCueImage3.sprite = preCueFruitsAndVeggiesSprite3;
                    break;
                default:
                    Debug.Log(String.Format("Unrecognized stimulusSet: {0}", stimulusSet));
                    break;
            }
            // show border around nTarget images
            preCueFirstImageBorder.gameObject.SetActive(firstBorderOn);
            preCueSecondImageBorder.gameObject.SetActive(secondBorderOn);

            preCuePanel.SetActive(show);
            this.nextButtonText.text = nextButtonText;
            nextButton.gameObject.SetActive(show);
            quitButtonPART.SetActive(show);
        }

        /// <summary>
        /// Showing and hiding are delegated to the sliding display rather than toggling a
        /// GameObject.
        /// </summary>
        void ShowStimPanel(bool show)
        {
            if (show == true) { slidingDisplay.ShowStimPanel(); }
            else { slidingDisplay.HideStimPanel(); }
        }

        void ShowInputPanel(bool show)
        {
            inputPanel.SetActive(show);
        }

        /// <summary>
        /// Every call hides both feedback images and the text, so ISI and ITI show a blank interval
        /// even after a feedback screen.
        /// </summary>
        void ShowIntervalPanel(bool show)
        {
            intervalPanel.SetActive(show);
            positiveFeedback.gameObject.SetActive(false);
            negativeFeedback.gameObject.SetActive(false);
            feedbackText.gameObject.SetActive(false);

        }

        /// <summary>
        /// Negative image when the trial just submitted had a practice error, positive otherwise;
        /// hiding turns both images off.
        /// </summary>
        void ShowFeedbackPanel(bool show, string caption = "")
        {
            intervalPanel.SetActive(show);
            if (show == false) { positiveFeedback.gameObject.SetActive(false); negativeFeedback.gameObject.SetActive(false); }
            else
            {
                if (practiceTrialErrors > 0)
                {
                    positiveFeedback.gameObject.SetActive(false);
                    negativeFeedback.gameObject.SetActive(true);
                }
                else
                {
                    positiveFeedback.gameObject.SetActive(true);
                    negativeFeedback.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Text is set before the panel becomes active, so it never shows a stale value.
        /// </summary>
        void ShowEndPanel(bool show, string numCorrectText)
        {
            numCorrectTextField.text = numCorrectText;
            endPanel.SetActive(show);
        }

        /// <summary>
        /// Prepares a trial: hides the pre-cue screens, clears old answer slots and picks, zeroes
        /// CurrentCue, generates a new pattern and loads it into the sliding display. Runs from
        /// PreCueExit for a stage's first trial and from ITIUpdate for later ones.
        /// </summary>
        void CuePrep()
        {
            preCuePanel.SetActive(false);
            preCuePracticePanel.SetActive(false);
            // Unity's Destroy takes effect at the end of the frame; InputEnter reloads slots only
            // after every cue has been shown.
            foreach (Transform child in inputContainer.transform)
            {
                Destroy(child.gameObject);
            }
            practiceTrialErrors = 0;
            input.Clear();
            CurrentCue = 0;
            pattern = patternGenerator.GeneratePattern();
            slidingDisplay.Reset();
            slidingDisplay.LoadStimuli(pattern);
            ShowStimPanel(true);

            // Starts the ResponseTime clock before the first picture appears.
            trialStartTime = Epoch.Time;
        }

        /// <summary>
        /// Each wrapper fires its trigger with ActivateTriggerImmediate; the move only happens if
        /// ConstructStateMachine gave the current state a transition for that trigger.
        /// </summary>
        void Explanation()
        {
            runningSpanStateMachine.ActivateTriggerImmediate(StateTrigger.Explanation);
        }

        void Feedback()
        {
            runningSpanStateMachine.ActivateTriggerImmediate(StateTrigger.Feedback);
        }

        void PreCue()
        {
            runningSpanStateMachine.ActivateTriggerImmediate(StateTrigger.PreCue);
        }

        void Cue()
        {
            runningSpanStateMachine.ActivateTriggerImmediate(StateTrigger.Cue);
        }

        void ISI()
        {
            runningSpanStateMachine.ActivateTriggerImmediate(StateTrigger.ISI);
        }

        void ITI()
        {
            runningSpanStateMachine.ActivateTriggerImmediate(StateTrigger.ITI);
        }

        void Input()
        {
            runningSpanStateMachine.ActivateTriggerImmediate(StateTrigger.Input);
        }

        void End()
        {
            runningSpanStateMachine.ActivateTriggerImmediate(StateTrigger.End);
        }

        //-----------State Methods------------//
        private void EntryEnter()
        {
            // stimulusSetHome is still empty here because the switch below fills it;
            // ExplanationEnter redraws the panel with the filled wording.
            ShowExplanationPanel(true, String.Format("{0} ESCAPE", stimulusSetHome), "", "Next");
            preCuePanel.SetActive(false);
            preCuePracticePanel.SetActive(false);

            ShowStimPanel(false);
            ShowInputPanel(false);
            ShowIntervalPanel(false);
            // The keyboard gets the same set as the instruction pictures, so picks index into
            // matching images.
            keyboard.LoadStimSet(stimulusSet);
            switch (stimulusSet)
            {
                case RunningSpanStimulusSet.animals:
                    stimulusSetNamePlural = "animals";
                    stimulusSetNameSingular = "animal";
                    stimulusSetHome = "zoo";
                    stimulusSetTenders = "zookeepers";
                    break;
                case RunningSpanStimulusSet.fruitsAndVeggies:
                    stimulusSetNamePlural = "fruits and veggies";
                    stimulusSetNameSingular = "fruit or veggie";
                    stimulusSetHome = "garden";
                    stimulusSetTenders = "gardeners";
                    break;
                default:
                    Debug.Log(String.Format("Unexpected stimulusSet: {0}", stimulusSet));
                    stimulusSetNamePlural = "error";
                    stimulusSetNameSingular = "error";
                    stimulusSetHome = "error";
                    stimulusSetTenders = "error";
                    break;
            }

            // Start of the logged task Duration.
            assessmentStartTime = Epoch.Time;
            // Entry never waits for input; it hands off to Explanation right away.
            Explanation();
        }

        /// <summary>
        /// Discards a stray click while in Entry so it cannot carry over into Explanation.
        /// </summary>
        private void EntryUpdate()
        {
            if (nextButtonClicked == true)
            {
                nextButtonClicked = false;
            }
        }

        /// <summary>
        /// Builds the story text from the set wording filled in EntryEnter and waits for Next.
        /// </summary>
        private void ExplanationEnter()
        {
            ShowStimPanel(false);

            stagePeeker = CurrentStage;
            string explanationText = "Some of the " + stimulusSetNamePlural + " at the " + stimulusSetHome + " have escaped!\n\n" +
                        "Help the " + stimulusSetTenders + " keep track of the " + stimulusSetNamePlural + " that escaped so they can come home safely.";

            ShowExplanationPanel(true, String.Format("{0} ESCAPE", stimulusSetHome.ToUpper()), explanationText, "Next");
        }

        private void ExplanationExit()
        {
            ShowExplanationPanel(false);
        }

        /// <summary>
        /// Next moves on to the pre-cue instructions.
        /// </summary>
        private void ExplanationUpdate()
        {
            if (nextButtonClicked == true)
            {
                nextButtonClicked = false;
                PreCue();
            }
        }

        /// <summary>
        /// Chooses the wording for the current target count, resets the algorithm, and shows the
        /// practice or assessment instruction screen for the current block; the pattern itself is
        /// generated later, on exit.
        /// </summary>
        private void PreCueEnter()
        {
            ShowStimPanel(false);
            stagePeeker = CurrentStage;


            string bottomText;
            string numToRecall;
            string buttonText;
            // Only 1 to 3 targets have wording; any other count shows "ERROR" in the instructions.
            switch (NumberOfTargetStimuli)
            {
                case 1:
                    numToRecall = stimulusSetNameSingular;
                    break;
                case 2:
                    numToRecall = "two " + stimulusSetNamePlural;
                    break;
                case 3:
                    numToRecall = "three " + stimulusSetNamePlural;
                    break;
                default:
                    numToRecall = "ERROR";
                    Debug.Log(String.Format("Unexpected number of targets: {0}", NumberOfTargetStimuli));
                    break;
            }
            switch (CurrentStage)
            {
                case Stage.Practice:
                    algorithm.Reset();
                    buttonText = "Let's Practice!";
                    if (algorithm.CurrentBlock == RunningSpanAlgorithm.Block.First)
                    {
                        string topText = "You will see all the " + stimulusSetNamePlural + " that escaped, but you only need to remember the <b>last " + numToRecall + "</b>.";
                        // Remedial repeat: zeroes the practice counters, adds the "another
                        // practice" prefix and marks the repeat as shown, which lets the next
                        // stage end advance.
                        if (remedial)
                        {
                            practiceTrialsComplete = 0;
                            practiceTrialErrors = 0;
                            topText = topText.Insert(0, "Let's try another practice!\n");
                            remedialCompleted = true;
                        }
                        bottomText = "Your job is to tell the " + stimulusSetTenders + " the last " + numToRecall + " that escaped.";
                        // Borders highlight the trailing target pictures: 2 targets switches on
                        // only the second border, 3 switches on both.
                        ShowPreCuePracticePanel(true, topText, bottomText, NumberOfTargetStimuli >= 3, NumberOfTargetStimuli >= 2, buttonText);
                    }
                    else if (algorithm.CurrentBlock == RunningSpanAlgorithm.Block.Second)
                    {
                        string topText;
                        if (remedial)
                        {
                            practiceTrialsComplete = 0;
                            practiceTrialErrors = 0;
                            remedialCompleted = true;
                            topText = "Let's try another practice!" + "\n\nYou will need to remember the <b>last " + numToRecall + "</b> that escaped.";
                        }
                        else
                        {
                            topText = "Are you up for a challenge?" + "\n\nNow you will need to remember the <b>last " + numToRecall + "</b> that escaped.";
                        }
                        bottomText = "Your job is to tell the " + stimulusSetTenders + " the last " + numToRecall + " you saw escape.";
                        ShowPreCuePracticePanel(true, topText, bottomText, NumberOfTargetStimuli >= 3, NumberOfTargetStimuli >= 2, buttonText);
                    }
                    else
                    {
                        Debug.Log(String.Format("Unrecognized number of targets: {0}", NumberOfTargetStimuli));
                    }
                    break;

                case Stage.Assessment:
                    // Practice counters are zeroed so leftover practice values do not carry into
                    // assessment.
                    practiceTrialErrors = 0;
                    practiceTrialsComplete = 0;
                    algorithm.Reset();
                    buttonText = "Let's Play!";

                    if (algorithm.CurrentBlock == RunningSpanAlgorithm.Block.First)
                    {
                        bottomText = "Now let's start the game!\n\n" + "Do your best to tell the " + stimulusSetTenders + " the <b>last " + numToRecall + "</b> that you see!";
                        ShowPreCuePanel(true, bottomText, NumberOfTargetStimuli >= 3, NumberOfTargetStimuli >= 2, buttonText);
                    }
                    else if (algorithm.CurrentBlock == RunningSpanAlgorithm.Block.Second)
                    {
                        bottomText = "Now let's start the game!\n\n" + "Do your best to tell the " + stimulusSetTenders + " the <b>last " + numToRecall + "</b> that you see!"; ;
                        ShowPreCuePanel(true, bottomText, NumberOfTargetStimuli >= 3, NumberOfTargetStimuli >= 2, buttonText);
                    }
                    else
                    {
                        Debug.Log("There shouldn't be more blocks than 1 or 2!");
                    }
                    break;

                default:
                    Debug.Log(String.Format("Unknown Stage {0}", CurrentStage));
                    break;
            }

            ShowStimPanel(false);
            ShowInputPanel(false);
            ShowIntervalPanel(false);
        }

        /// <summary>
        /// Next starts the trial; leaving PreCue runs CuePrep through PreCueExit.
        /// </summary>
        private void PreCueUpdate()
        {
            if (nextButtonClicked == true)
            {
                nextButtonClicked = false;
                Cue();
            }
        }

        /// <summary>
        /// Runs on every exit from PreCue, so the pattern and sliding display are ready before
        /// CueEnter shows the first picture.
        /// </summary>
        private void PreCueExit()
        {
            CuePrep();
        }

        /// <summary>
        /// Each entry advances the sliding display by one picture and sets its display deadline.
        /// </summary>
        private void CueEnter()
        {
            ShowExplanationPanel(false, "", "", "");
            ShowInputPanel(false);
            ShowIntervalPanel(false);
            slidingDisplay.Next();
            exitTime = Time.time + cueTime;
        }

        private void CueExit()
        {
            CurrentCue++;
        }

        /// <summary>
        /// With a 5-item pattern, CurrentCue is 0 to 4 on the five cues, all below 5, so each goes
        /// to ISI; CueExit raises it to 5 after the last, and ISIUpdate then goes to Input.
        /// </summary>
        private void CueUpdate()
        {
            if (Time.time >= exitTime)
            {
                if (CurrentCue < pattern.Count) { ISI(); }
            }
        }

        private void ISIEnter()
        {
            ShowIntervalPanel(true);
            exitTime = Time.time + isiTime;
        }

        private void ISIExit()
        {
            ShowIntervalPanel(false);
        }

        /// <summary>
        /// After the blank, shows the next picture or, once every picture has been shown, opens
        /// input.
        /// </summary>
        private void ISIUpdate()
        {
            if (Time.time >= exitTime)
            {
                if (CurrentCue < pattern.Count) { Cue(); }
                else { Input(); }
            }
        }

        /// <summary>
        /// Builds one answer slot per target under inputContainer, opens the keyboard and seeds the
        /// timeout.
        /// </summary>
        private void InputEnter()
        {
            scrollView.inputActive = true;
            ShowStimPanel(false);
            ShowInputPanel(true);
            scrollView.LoadInputObjects(inputContainer, NumberOfTargetStimuli);
            keyboard.Open();
            //use selection time as a seeding of exit time should the user use clicks over keystrokes
            exitTime = Time.time + selectionTime;
        }

        /// <summary>
        /// practiceTrialsComplete counts practice trials that reached the end of input.
        /// </summary>
        private void InputExit()
        {
            scrollView.inputActive = false;
            stagePeeker = CurrentStage;
            if (CurrentStage == Stage.Practice) { practiceTrialsComplete++; }
            ShowInputPanel(false);
        }

        /// <summary>
        /// Submits when the keyboard reports done or when selectionTime passes with no keystroke,
        /// possibly with fewer picks than targets.
        /// </summary>
        private void InputUpdate()
        {
            if (keyboard.IsDone() == true || exitTime < Time.time) { Submit(); }
        }

        /// <summary>
        /// Practice-only: Submit fires Feedback only in the Practice stage.
        /// </summary>
        private void FeedbackEnter()
        {
            ShowFeedbackPanel(true);
            exitTime = Time.time + feedbackTime;
        }

        private void FeedbackExit()
        {
            ShowFeedbackPanel(false);
        }

        /// <summary>
        /// Feedback always continues to ITI once its time is up.
        /// </summary>
        private void FeedbackUpdate()
        {
            if (Time.time >= exitTime) { ITI(); }
        }

        /// <summary>
        /// Blank interval between trials; ITIUpdate then chooses End, a new stage, or the next
        /// trial.
        /// </summary>
        private void ITIEnter()
        {
            ShowIntervalPanel(true);
            exitTime = Time.time + itiTime;
        }

        private void ITIExit()
        {
            ShowIntervalPanel(false);
        }

        /// <summary>
        /// Checked in order: assessmentDone ends the task, stageDone returns to PreCue, otherwise
        /// the next trial starts in the same stage.
        /// </summary>
        private void ITIUpdate()
        {
            if (Time.time >= exitTime)
            {
                if (algorithm.assessmentDone == true) { End(); }
                else if (algorithm.stageDone == true)
                {
                    algorithm.stageDone = false;
                    stagePeeker = CurrentStage;
                    // Advancing goes Practice to Assessment, and Assessment past MAX wraps back to
                    // Practice; a remedial flag without a finished repeat keeps the stage so
                    // PreCue runs the repeat practice.
                    if (!remedial)
                    {
                        stagePeeker = CurrentStage;
                        remedial = false;
                        remedialCompleted = false;
                        CurrentStage++;
                        if (CurrentStage == Stage.MAX)
                        {
                            CurrentStage = Stage.Practice;
                        }
                    }
                    else if (remedial)
                    {
                        if (remedialCompleted)
                        {
                            stagePeeker = CurrentStage;
                            remedial = false;
                            remedialCompleted = false;
                            CurrentStage++;
                            if (CurrentStage == Stage.MAX)
                            {
                                CurrentStage = Stage.Practice;
                            }
                        }
                    }
                    // CurrentCue is cleared here and CuePrep runs when PreCue exits, so the new
                    // stage starts from its first picture.
                    CurrentCue = 0;
                    PreCue();
                }
                else
                {
                    // Must run before ISI: Submit cleared pattern, so ISIUpdate would otherwise
                    // see 0 < 0 fail and jump to Input. With the new pattern it sees 0 and goes to
                    // the first Cue.
                    CuePrep();
                    ISI();
                }
            }
        }

        /// <summary>
        /// Terminal state: shows the assessment total of targets in their correct spot, logs the
        /// end-of-task summary and reports completion.
        /// </summary>
        private void EndEnter()
        {

            ShowStimPanel(false);

            ShowEndPanel(true, String.Format("{0}", numCorrectResponsesInCorrectSpot));
            quitButtonPART.SetActive(true);
            log.LogJsonObject(new JsonObject
            {
                { "Event", "EndOfTask" },
                { "Trials", TrialNumber },
                { "PerfectTrials", numPerfectTrials },
                { "CorrectImperfectTrials", numCorrectImperfectTrials },
                { "CorrectResponsesInCorrectSpot", numCorrectResponsesInCorrectSpot },
                { "CorrectResponsesInWrongSpot", numCorrectResponsesInWrongSpot },
                { "TotalTargets", totalTargets },
                { "TotalFillers", totalFillers },
                { "BestSpan", algorithm.BestScore },
                { "Duration", Epoch.Time - assessmentStartTime }
            });
            // The done callback is optional; a null callback is skipped.
            _engineDone?.Invoke();
        }

        /// <summary>
        /// End has no outgoing transitions, so nothing needs to happen per frame.
        /// </summary>
        private void EndUpdate()
        {

        }

        /// <summary>
        /// Wraps the state methods in lambda states, names Entry as the start state, and wires the
        /// transitions each trigger may take.
        /// </summary>
        private StateMachine<StateBool, StateTrigger> ConstructStateMachine()
        {
            StateMachine<StateBool, StateTrigger> newSM = new StateMachine<StateBool, StateTrigger>(verboseValue);

            State leEntry = new UpdatingLambdaState(entryStateName, EntryEnter, null, EntryUpdate);
            State leExplanation = new UpdatingLambdaState(explanationStateName, ExplanationEnter, ExplanationExit, ExplanationUpdate);
            State lePreCue = new UpdatingLambdaState(preCueStateName, PreCueEnter, PreCueExit, PreCueUpdate);
            State leISI = new UpdatingLambdaState(isiStateName, ISIEnter, ISIExit, ISIUpdate);
            State leITI = new UpdatingLambdaState(itiStateName, ITIEnter, ITIExit, ITIUpdate);
            State leCue = new UpdatingLambdaState(cueStateName, CueEnter, CueExit, CueUpdate);
            State leFeedback = new UpdatingLambdaState(feedbackStateName, FeedbackEnter, FeedbackExit, FeedbackUpdate);
            State leInput = new UpdatingLambdaState(inputStateName, InputEnter, InputExit, InputUpdate);
            State leEnd = new UpdatingLambdaState(endStateName, EndEnter, null, EndUpdate);

            newSM.AddEntryState(leEntry);
            newSM.AddState(leExplanation);
            newSM.AddState(lePreCue);
            newSM.AddState(leCue);
            newSM.AddState(leISI);
            newSM.AddState(leInput);
            newSM.AddState(leFeedback);
            newSM.AddState(leITI);
            newSM.AddState(leEnd);

            // Trial loop: PreCue to Cue, Cue to ISI, ISI back to Cue or on to Input, Input to
            // Feedback or ITI, Feedback to ITI.
            newSM.AddTransition(leEntry, leExplanation, newSM.CreateTriggerCondition(StateTrigger.Explanation));
            newSM.AddTransition(leExplanation, lePreCue, newSM.CreateTriggerCondition(StateTrigger.PreCue));
            newSM.AddTransition(lePreCue, leCue, newSM.CreateTriggerCondition(StateTrigger.Cue));
            newSM.AddTransition(leCue, leISI, newSM.CreateTriggerCondition(StateTrigger.ISI));
            newSM.AddTransition(leInput, leFeedback, newSM.CreateTriggerCondition(StateTrigger.Feedback));
            newSM.AddTransition(leFeedback, leITI, newSM.CreateTriggerCondition(StateTrigger.ITI));
            newSM.AddTransition(leInput, leITI, newSM.CreateTriggerCondition(StateTrigger.ITI));
            // From ITI a stage boundary goes back to PreCue, the next trial goes to ISI so it
            // opens with a blank interval, and the finished assessment goes to End.
            newSM.AddTransition(leITI, lePreCue, newSM.CreateTriggerCondition(StateTrigger.PreCue));
            newSM.AddTransition(leITI, leISI, newSM.CreateTriggerCondition(StateTrigger.ISI));
            newSM.AddTransition(leISI, leCue, newSM.CreateTriggerCondition(StateTrigger.Cue));
            newSM.AddTransition(leISI, leInput, newSM.CreateTriggerCondition(StateTrigger.Input));
            newSM.AddTransition(leITI, leEnd, newSM.CreateTriggerCondition(StateTrigger.End));

            return newSM;
        }
    }
}
