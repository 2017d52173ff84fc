/*
 * Runs a paced serial addition task as a Unity panel. A state machine moves through two tutorial
 * screens, an explanation, stimulus setup, and then a loop of cue, optional highlight, response
 * and inter-trial states. Each cue number must be added to the one before it, and the participant
 * answers within 30 seconds. Each block runs a practice run of 6 trials and a scored run of 10,
 * and a poor practice run earns one retry. BeginTask must be called first: it opens the trial log
 * and builds the state machine, and Update drives the machine only after that. Every trial is
 * logged as JSON, and at the end a summary row goes to the battery log before the battery advances
 * or aborts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RALNOFEN.Audio;
using RALNOFEN.Localization;
using RALNOFEN.Scripting;
using RALNOFEN.StateMachine;
using LightJson;
using RALNOFEN.Utility;
using Stimuli;
using RALNOFEN.Study;
using System;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;

/// <summary>
/// The states each map to an Enter, Exit and Update method below. Those methods fire transitions
/// through the trigger helpers, so most behaviour lives in the per-state methods and the shared
/// fields they read and reset.
/// </summary>
public class PasatPlusEngine : ModePanel {

    /// <summary>
    /// Each trigger names the state it leads to; MAX is not used as a state.
    /// </summary>
    private enum StateTrigger {
        Explanation,
        Tutorial1,
        Tutorial2,
        StimPrep,
        ISI,
        Cue,
        Highlight,
        Response,
        Feedback,
        ITI,
        End,
        MAX
    };

    /// <summary>
    /// Has no members besides MAX; the state machine takes it as its bool type, but no bool
    /// conditions are created here.
    /// </summary>
    public enum StateBool {
        MAX
    };
    public enum CueType { Single, Divided, MAX };
    /// <summary>
    /// MAX marks the end of the block sequence: ITIEnter increments currentProblemSet and ends the
    /// task once it reaches MAX, so two blocks run. round1 is another name for FirstBlock.
    /// </summary>
    public enum TrialBlock { FirstBlock, SecondBlock, MAX, round1 = FirstBlock };
    public enum ResponseType { NumPad, MultipleChoice, MAX };

    [Header("Testing")]
    public string responsePeeker = "";
    public string sumPeeker = "";
    private int singlePresentedNumber = -1;
    private int leftPresentedNumber = -1;
    private int rightPresentedNumber = -1;
    private int currentCue = -1;
    private int currentDistractor = -1;
    private int previousNumber = -1;
    /// <summary>
    /// Holds the literal "None" until the first StimPrep copies the controller's AnswerOptions into
    /// it; later runs keep that first value in their trial logs.
    /// </summary>
    private string setOfAnswerOptions = "None";
    /// <summary>
    /// True while the current run is practice; practice runs use numTrialsPerPracticeBlock and are
    /// left out of the scored counts.
    /// </summary>
    private bool isPractice = true;

    [Header("Panels")]
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private GameObject tutorialPanel1;
    [SerializeField] private GameObject tutorialPanel2;
    [SerializeField] private GameObject instructionsPanel;
    [SerializeField] private GameObject singleCuePanel;
    [SerializeField] private GameObject dividedCuePanel;
    [SerializeField] private GameObject numPadResponsePanel;
    [SerializeField] private GameObject multipleChoiceResponsePanel;
    [SerializeField] private GameObject donePanel;

    // Single number panel
    [Header("Panel Controllers")]
    [SerializeField] private PasatSingleCue singleCueController;
    
    // Divided number panel
    [SerializeField] private PasatDividedCue dividedCueController;
    
    // Num pad panel
    [SerializeField] private PasatNumPadResponse numPadResponseController;
    
    // Multiple choice panel
    [SerializeField] private PasatMultipleChoiceSelectResponse multipleChoiceResponseController;

    [SerializeField] private TMP_Text explanationText;

    [Header("Buttons")]
    [SerializeField] private Button tutorialNextButton;
    [SerializeField] private Button startButton;
    [SerializeField] private TMP_Text startButtonText;
    [SerializeField] private Button quitButton;

    [Header("Mode Select")]
    [SerializeField] private Stimuli.PasatPlusStageInfo _baseStageInfo;

    private RALNOFEN.Scripting.GlobalRuntimeContext _scriptContext;
    private GeneralPartLog _partTaskLogger;

    private string entryStateName = "Entry";
    private string tutorial1StateName = "Tutorial1";
    private string tutorial2StateName = "Tutorial2";
    private string explanationStateName = "Explanation";
    private string stimPrepStateName = "StimPrep";
    private string cueStateName = "Cue";
    private string highlightStateName = "Highlight";
    private string responseStateName = "Response";
    private string itiStateName = "ITI";
    private string endStateName = "End";

    private int totalTrials;
    private double presentationTime;
    private double highlightTime;
    private bool correctlyAnswered;
    private bool timedOut;
    private int numCorrect;
    private int numIncorrect;
    private int numNoResponse;
    /// <summary>
    /// Epoch time taken when leaving Entry, reported as the task start in the battery log.
    /// </summary>
    private double startTime;
    private bool startButtonPressed;
    private bool tutorialNextButtonPressed;
    /// <summary>
    /// Limits practice colour feedback to once per trial; cleared in ResponseExit.
    /// </summary>
    private bool hasShownFeedback;
    /// <summary>
    /// Cue numbers of the current run, one added per CueEnter and cleared in StimPrepEnter, so
    /// index trialNumber is always the number just shown.
    /// </summary>
    private List<int> stimuliNumbers = new List<int>();
    /// <summary>
    /// Practice trials after the first that were not answered correctly in the current run; reset
    /// on each Explanation entry and checked against 3 in ITIEnter.
    /// </summary>
    private int incorrectPracticeAnswers;
    private int correctPracticeAnswers;
    /// <summary>
    /// isRemedial asks the next Explanation to show the retry text. hasCompletedRemedial records
    /// that the retry was given, so a second poor practice run moves on instead of repeating.
    /// </summary>
    private bool isRemedial;
    private bool hasCompletedRemedial;
    private int practiceSessionNumber;
    /// <summary>
    /// Stays -1 until a cue has a predecessor; ResponseEnter uses -1 to skip answering on the first
    /// cue of a run.
    /// </summary>
    private int currentCorrectAnswer = -1;
    private int minSum = -1;
    private int maxSum = -1;
    
    private bool _studyMode = true;
    private bool _partHasBegun;
    
    /// <summary>
    /// Deadline in Time.time seconds for the current timed state; StimPrep, Cue, Highlight and
    /// Response each set it and poll it in their Update.
    /// </summary>
    private float endTime;
    private const float STIM_PREP_DURATION = 1f;
    private const float CUE_DURATION = 3f;
    private const float HIGHLIGHT_DURATION = 1f;
    private const float RESPONSE_DURATION = 30f;

    private RALNOFEN.StateMachine.StateMachine<StateBool, StateTrigger> stateMachine;

    /// <summary>
    /// These counts include the first cue, which has no answer: a practice run of 6 asks for 5
    /// sums, and a block of 10 asks for 9.
    /// </summary>
    private int numTrialsPerPracticeBlock = 6;
    private int numTrialsPerBlock = 10;
    private TrialBlock currentProblemSet;
    private int trialNumber;
    private CueType cueType = CueType.Single;
    private ResponseType responseType = ResponseType.MultipleChoice;

    private void Start() {

    }

    private void Update() {
        // Does nothing until BeginTask has built the state machine.
        PartLifecycleUpdate();
    }

    /// <summary>
    /// Button listeners only raise flags; the active state's Update consumes and clears them, so
    /// one click advances one state.
    /// </summary>
    private void StartButtonPressed() {
        startButtonPressed = true;
    }

    private void TutorialNextButtonPressed() {
        tutorialNextButtonPressed = true;
    }
    
    #region StateMachine

    /// <summary>
    /// In study mode the options panel is skipped and the tutorial starts at once with quit hidden;
    /// otherwise the options panel waits for the start button.
    /// </summary>
    private void EntryEnter() {
        if(_studyMode) {
            quitButton.gameObject.SetActive(false);
            Tutorial1();
        }
        else {
            optionsPanel.SetActive(true);
        }
    }

    private void EntryUpdate() {
        if (startButtonPressed) {
            startButtonPressed = false;
            Tutorial1();
        }
    }

    private void EntryExit() {
        startTime = Epoch.Time;
        optionsPanel.SetActive(false);
    }

    /// <summary>
    /// The start button doubles as the first tutorial's Next button, so its label changes here and
    /// is set again for each run in ExplanationEnter.
    /// </summary>
    private void Tutorial1Enter() {
        quitButton.gameObject.SetActive(false);
        tutorialPanel1.SetActive(true);

        startButtonText.text = "Next";
    }

    private void Tutorial1Update() {
        if (startButtonPressed) {
            startButtonPressed = false;
            Tutorial2();
        }
    }

    private void Tutorial1Exit() {
        tutorialPanel1.SetActive(false);
        // Hidden so Tutorial2 can only be left through tutorialNextButton.
        startButton.gameObject.SetActive(false);
    }

    private void Tutorial2Enter() {
        tutorialPanel2.SetActive(true);
    }

    private void Tutorial2Update() {
        if (tutorialNextButtonPressed) {
            tutorialNextButtonPressed = false;
            Explanation();
        }
    }

    private void Tutorial2Exit() {
        // Quit is shown again only outside study mode.
        quitButton.gameObject.SetActive(!_studyMode);
        tutorialPanel2.SetActive(false);
        startButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Chooses the intro text from the block and the flags, checking the remedial retry first, then
    /// practice, then scored play. Showing the retry text consumes isRemedial and sets
    /// hasCompletedRemedial, which ITIEnter reads to decide whether another poor run repeats. The
    /// practice error count restarts here for every run.
    /// </summary>
    private void ExplanationEnter() {
        startButton.gameObject.SetActive(true);
        instructionsPanel.SetActive(true);
        incorrectPracticeAnswers = 0;

        switch (currentProblemSet) {
            case (TrialBlock.FirstBlock): {
                if (isRemedial) {
                    explanationText.text = 
                        "It looks like you had a few wrong. Let's try another practice!";
                    startButtonText.text = "Let's Practice!";
                    isRemedial = false;
                    hasCompletedRemedial = true;
                }
                else if (isPractice) {
                    explanationText.text = 
                        "Let's start with some practice! When you see a number on the screen, add it to the number you saw right before it. Then, tap the box on the bottom with the right answer. You won't have an answer for the very first number.";
                    startButtonText.text = "Let's Practice!";
                }
                else {
                    // Moving to scored trials clears both remedial flags.
                    isRemedial = false;
                    hasCompletedRemedial = false;
                    explanationText.text = "Now you will play a few rounds for real!";
                    startButtonText.text = "Let's Play!";
                }

                break;
            }
            case (TrialBlock.SecondBlock): {
                if (isRemedial) {
                    explanationText.text = 
                        "It looks like you had a few wrong. Let's try another practice!";
                    startButtonText.text = "Let's Practice!";
                    isRemedial = false;
                    hasCompletedRemedial = true;
                }
                else if (isPractice) {
                    // A fresh second-block practice can earn its own retry, so any earlier retry
                    // is forgotten.
                    hasCompletedRemedial = false;
                    explanationText.text = 
                        "Let's do another practice round. Remember, you won't answer when the very first number appears.";
                    startButtonText.text = "Let's Practice!";
                }
                else {
                    explanationText.text = 
                        "Now you will play a few rounds for real again!";
                    startButtonText.text = "Let's Play!";
                }

                break;
            }
            default: {
                Debug.Log($"Unrecognized TrialBlock: {currentProblemSet}");
                break;
            }
        }
    }

    private void ExplanationUpdate() {
        if (startButtonPressed) {
            startButtonPressed = false;
            StimPrep();
        }
    }

    private void ExplanationExit() {
        
    }
    
    /// <summary>
    /// Turns on the cue and answer panels for the configured types, then leaves the answer buttons
    /// and the deadline to TurnOnMultipleChoiceButtons.
    /// </summary>
    private void StimPrepEnter() {
        // Clearing here keeps stimuliNumbers aligned with trialNumber, which is 0 when a run
        // starts.
        stimuliNumbers.Clear();
        
        switch (cueType) {
            case CueType.Single: {
                singleCuePanel.SetActive(true);
                break;
            }
            case CueType.Divided: {
                dividedCuePanel.SetActive(true);
                break;
            }
            default: {
                Debug.Log($"CueType {cueType} not found.");
                break;
            }
        }

        switch (responseType) {
            case ResponseType.NumPad: {
                numPadResponsePanel.SetActive(true);
                break;
            }
            case ResponseType.MultipleChoice: {
                multipleChoiceResponsePanel.SetActive(true);
                break;
            }
            default: {
                Debug.Log($"ResponseType {responseType} not found.");
                break;
            }
        }

        StartCoroutine(TurnOnMultipleChoiceButtons());
    }

    private IEnumerator TurnOnMultipleChoiceButtons() {
        // Waits until the end of the frame in which StimPrepEnter switched the panels on, then
        // builds the buttons.
        yield return new WaitForEndOfFrame();

        (int min, int max) = singleCueController.GetMinAndMaxAnswer();

        minSum = min;
        maxSum = max;

        multipleChoiceResponseController.CreateAndPopulateButtonAnswers(minSum, maxSum);

        if(setOfAnswerOptions == "None") {
            setOfAnswerOptions = multipleChoiceResponseController.AnswerOptions;
        }
        
        instructionsPanel.SetActive(false);
        startButton.gameObject.SetActive(false);
        
        // StimPrepUpdate moves to Cue once Time.time reaches this value.
        endTime = Time.time + 1f;
    }

    private void StimPrepUpdate() {
        if (Time.time >= endTime) {
            Cue();
        }
    }

    private void StimPrepExit() {
        
    }
    
    /// <summary>
    /// Generates and shows the next cue, appends it to stimuliNumbers, and copies the controller's
    /// current and previous numbers for logging.
    /// </summary>
    private void CueEnter() {
        switch (cueType) {
            case CueType.Single: {
                stimuliNumbers.Add(singleCueController.GenerateCueNumber(currentProblemSet));
                
                (int min, int max) = singleCueController.GetMinAndMaxAnswer();

                minSum = min;
                maxSum = max;

                previousNumber = singleCueController.LastCueNumber;
                currentCue = singleCueController.CurrentCueNumber;
                singleCueController.DisplayNumber(true);

                break;
            }
            case CueType.Divided: {
                // The divided controller returns the cue number itself; the left, right and
                // distractor values are only kept in fields.
                stimuliNumbers.Add(dividedCueController.GenerateCueAndDistractorNumbers());

                leftPresentedNumber = dividedCueController.LeftNumber;
                rightPresentedNumber = dividedCueController.RightNumber;
                previousNumber = dividedCueController.LastCueNumber;
                currentCue = dividedCueController.CurrentCueNumber;
                currentDistractor = dividedCueController.CurrentDistractorNumber;
                dividedCueController.DisplayNumbers(true);

                break;
            }
            default: {
                Debug.Log($"CueType {cueType} not found.");
                break;
            }
        }

        // With numbers 3 then 5, trialNumber is 1 here and the answer is 5 + 3 = 8. On a run's
        // first cue there is one number, so the answer keeps the -1 from the reset.
        if (stimuliNumbers.Count > 1) {
            currentCorrectAnswer = stimuliNumbers[trialNumber] + stimuliNumbers[trialNumber - 1];
        }

        // presentationTime is epoch time for the log, while endTime uses Unity's Time.time for the
        // countdown.
        presentationTime = Epoch.Time;
        endTime = Time.time + CUE_DURATION;
    }
    
    /// <summary>
    /// Single cues go straight to answering; divided cues pass through Highlight first.
    /// </summary>
    private void CueUpdate() {
        if (Time.time >= endTime) {
            switch (cueType) {
                case CueType.Single: {
                    Response();
                    break;
                }
                case CueType.Divided: {
                    Highlight();
                    break;
                }
                default: {
                    Debug.Log($"CueType {cueType} not found.");
                    break;
                }
            }
        }
    }

    private void CueExit() {
        // Both controllers are hidden regardless of cue type.
        singleCueController.DisplayNumber(false);
        dividedCueController.DisplayNumbers(false);
    }

    /// <summary>
    /// Marks the cue among the divided numbers for HIGHLIGHT_DURATION seconds before answering
    /// opens.
    /// </summary>
    private void HighlightEnter() {
        dividedCueController.HighlightCue(true);
        highlightTime = Epoch.Time;
        endTime = Time.time + HIGHLIGHT_DURATION;
    }
    
    private void HighlightUpdate() {
        if (Time.time >= endTime) {
            Response();
        }
    }

    private void HighlightExit() {
        dividedCueController.HighlightCue(false);
    }

    private void ResponseEnter() {
        // The first cue of a run has nothing to add to, so answering is skipped and the state
        // machine goes straight to ITI.
        if (currentCorrectAnswer == -1) {
            ITI();
            return;
        }

        switch (responseType) {
            case ResponseType.NumPad: {
                numPadResponseController.PromptForAnswer();
                break;
            }
            case ResponseType.MultipleChoice: {
                break;
            }
            default: {
                Debug.Log($"ResponseType {responseType} not found.");
                break;
            }
        }
        
        // Buttons are enabled for either response type, and the response window starts here.
        multipleChoiceResponseController.EnableAllButtons(true);

        endTime = Time.time + RESPONSE_DURATION;
    }

    /// <summary>
    /// Polls the active controller every frame. Any ending answer ends the trial at once.
    /// correctlyAnswered latches true and is cleared only in ResponseExit. The deadline ends the
    /// trial as timed out if nothing ended it first.
    /// </summary>
    private void ResponseUpdate() {
        var answeredCorrectly = false;
        int response = 0;
        var endTrial = false;

        switch (responseType) {
            case ResponseType.NumPad: {
                answeredCorrectly = numPadResponseController.CheckForAnswer(currentCorrectAnswer, out response);
                if (currentCorrectAnswer.ToString().Length == response) {
                    endTrial = true;
                }
                break;
            }
            case ResponseType.MultipleChoice: {
                // A response above 0 counts as a selection: buttons are locked and, during
                // practice, right or wrong colour feedback is shown once.
                answeredCorrectly = multipleChoiceResponseController.CheckForAnswerAndResetResponse(currentCorrectAnswer, out response, out responsePeeker);
                if (response > 0) {
                    multipleChoiceResponseController.EnableAllButtons(false);
                    endTrial = true;
                    if (isPractice && !hasShownFeedback) {
                        multipleChoiceResponseController.ShowPracticeFeedbackColor(answeredCorrectly);
                        hasShownFeedback = true;
                    }
                }
                break;
            }
            default: {
                Debug.Log($"ResponseType {responseType} not found.");
                break;
            }
        }

        if (answeredCorrectly) {
            correctlyAnswered = true;
        }

        if (Time.time >= endTime) {
            multipleChoiceResponseController.EnableAllButtons(false);
            timedOut = true;
            endTrial = true;
        }

        if (endTrial) {
            ITI();
        }
    }

    /// <summary>
    /// Scores, logs and clears the trial. Practice errors count only trials after the first, and a
    /// practice timeout counts as an error too.
    /// </summary>
    private void ResponseExit() {
        hasShownFeedback = false;
        if (isPractice && !correctlyAnswered && trialNumber > 0) {
            incorrectPracticeAnswers++;
        }
        
        // Log trial
        var responseTime = Epoch.Time;
        bool trialStarted = trialNumber > 0;

        // Scored counts skip the first cue of a run. A wrong tap before the deadline counts as
        // incorrect, while no correct answer within 30 s counts as no response.
        if (!isPractice) {
            if (trialStarted) {
                if (correctlyAnswered) {
                    numCorrect++;
                }
                else if (timedOut) {
                    numNoResponse++;
                }
                else {
                    numIncorrect++;
                }
                totalTrials++;
            }
            
            // Scored and practice rows share fields, and practice rows add the running error
            // count. correct_sum is computed from currentCue and previousNumber as copied in
            // CueEnter.
            _partTaskLogger.LogJsonObject(new JsonObject {
                { "is_practice_trial", isPractice },
                { "trial_number", trialNumber },
                { "current_cue", currentCue },
                { "previous_number", previousNumber },
                { "correct_sum", currentCue + previousNumber },
                { "set_of_answer_options", setOfAnswerOptions },
                { "presentation_time", presentationTime },
                { "response_time", responseTime },
                { "reaction_time", responseTime - presentationTime },
                { "correctly_answered", correctlyAnswered },
                { "timed_out", timedOut }
            });
        }
        else {
            _partTaskLogger.LogJsonObject(new JsonObject {
                { "is_practice_trial", isPractice },
                { "trial_number", trialNumber },
                { "current_cue", currentCue },
                { "previous_number", previousNumber },
                { "correct_sum", currentCue + previousNumber },
                { "set_of_answer_options", setOfAnswerOptions },
                { "presentation_time", presentationTime },
                { "response_time", responseTime },
                { "reaction_time", responseTime - presentationTime },
                { "correctly_answered", correctlyAnswered },
                { "incorrect_practice_answers", incorrectPracticeAnswers },
                { "timed_out", timedOut }
            });
        }

        // The num pad is cleared after a half-second delay by ClearNumPad; multiple choice resets
        // at once.
        switch (responseType) {
            case ResponseType.NumPad: {
                StartCoroutine(ClearNumPad());
                break;
            }
            case ResponseType.MultipleChoice: {
                multipleChoiceResponseController.ResetResponse();
                break;
            }
            default: {
                Debug.Log($"ResponseType {responseType} not found.");
                break;
            }
        }

        // Cleared last so the scoring and logging above still see this trial's outcome.
        timedOut = false;
        correctlyAnswered = false;
    }

    private IEnumerator ClearNumPad() {
        yield return new WaitForSeconds(0.5f);
        numPadResponseController.ClearResponse();
    }

    /// <summary>
    /// Counts the finished trial and picks what follows: the next cue, a return to Explanation for
    /// another run, or End.
    /// </summary>
    private void ITIEnter() {
        trialNumber++;
        var numTrials = isPractice ? numTrialsPerPracticeBlock : numTrialsPerBlock;

        if (isRemedial) {
            hasCompletedRemedial = true;
        }

        // In a practice run of 6, trialNumber values 1 to 5 go back to Cue, and reaching 6 ends
        // the run.
        if (trialNumber < numTrials) {
            Cue();
            return;
        }
        
        // Go back to the explanation
        void ResetAndGoBackToExplanation() {
            singleCuePanel.SetActive(false);
            dividedCuePanel.SetActive(false);
            numPadResponsePanel.SetActive(false);
            multipleChoiceResponsePanel.SetActive(false);
            singleCueController.Reset();

            // For the next block or repeat practice
            trialNumber = 0;
            currentCorrectAnswer = -1;
            minSum = -1;
            maxSum = -1;
            Explanation();
        }
        
        // After practice, 3 or more errors give one retry run. A second such run, or fewer than 3
        // errors, moves on to the scored trials of the same block.
        if (isPractice) {
            if (incorrectPracticeAnswers >= 3) {
                incorrectPracticeAnswers = 0;

                if (!hasCompletedRemedial) {
                    isRemedial = true;
                }
                else {
                    isRemedial = false;
                    isPractice = false;
                }
            }
            else {
                isPractice = false;
            }

            ResetAndGoBackToExplanation();
        }
        else if (++currentProblemSet < TrialBlock.MAX) {
            ResetAndGoBackToExplanation();
            isPractice = true;
        }
        else {
            // Only the panels for the configured types are hidden before End.
            switch (cueType) {
                case CueType.Single: {
                    singleCuePanel.SetActive(false);
                    break;
                }
                case CueType.Divided: {
                    dividedCuePanel.SetActive(false);
                    break;
                }
                default: {
                    Debug.Log($"CueType {cueType} not found.");
                    break;
                }
            }

            switch (responseType) {
                case ResponseType.NumPad: {
                    numPadResponsePanel.SetActive(false);
                    break;
                }
                case ResponseType.MultipleChoice: {
                    multipleChoiceResponsePanel.SetActive(false);
                    break;
                }
                default: {
                    Debug.Log($"ResponseType {responseType} not found.");
                    break;
                }
            }

            End();
        }
    }

    /// <summary>
    /// Writes one summary row to the battery log, using the counts from ResponseExit and startTime
    /// from EntryExit, then finishes the task.
    /// </summary>
    private void EndEnter() {
        donePanel.SetActive(true);
        BatteryLog batteryLog = LogManager.GetBatteryLog();

        string taskName = "PasatPlus";
        double startEpochTime = startTime;
        JsonObject properties = new JsonObject {
            { "element", ProtocolManager.ElementNumber },
            { "front_end_name", $"Just Keep Summing" },
            { "CueType", cueType.ToString() },
            { "ResponseType", responseType.ToString() },
            { "TotalTrials", totalTrials },
            { "Correct", numCorrect },
            { "Incorrect", numIncorrect },
            { "NoResponse", numNoResponse },
        };

        batteryLog.LogJsonObject(taskName, startEpochTime, properties);
        
        FinishTask();
    }

    private void EndUpdate() {

    }

    private void EndExit() {

    }

    /// <summary>
    /// Each helper fires its trigger immediately; the matching transitions are defined in
    /// ConstructStateMachine.
    /// </summary>
    private void Tutorial1() {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Tutorial1);
    }
    
    private void Tutorial2() {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Tutorial2);
    }
    
    private void Explanation() {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Explanation);
    }

    private void StimPrep() {
        stateMachine.ActivateTriggerImmediate(StateTrigger.StimPrep);
    }

    private void Cue() {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Cue);
    }

    private void Highlight() {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Highlight);
    }

    private void Response() {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Response);
    }

    private void ITI() {
        stateMachine.ActivateTriggerImmediate(StateTrigger.ITI);
    }


    private void End() {
        stateMachine.ActivateTriggerImmediate(StateTrigger.End);
    }

    /// <summary>
    /// Builds the state graph. Entry leads through the tutorials to Explanation and StimPrep, and
    /// then the trial loop runs Cue, an optional Highlight, Response and ITI. From ITI the machine
    /// goes back to Cue, to Explanation or to End.
    /// </summary>
    private RALNOFEN.StateMachine.StateMachine<StateBool, StateTrigger> ConstructStateMachine() {
        var sm = new RALNOFEN.StateMachine.StateMachine<StateBool, StateTrigger>(false);

        State entry = new UpdatingLambdaState(entryStateName,
            EntryEnter, EntryExit, EntryUpdate);
        State tutorial1 = new UpdatingLambdaState(tutorial1StateName, 
            Tutorial1Enter, Tutorial1Exit, Tutorial1Update);
        State tutorial2 = new UpdatingLambdaState(tutorial2StateName, 
            Tutorial2Enter, Tutorial2Exit, Tutorial2Update);
        State explanation = new UpdatingLambdaState(explanationStateName,
            ExplanationEnter, ExplanationExit, ExplanationUpdate);
        State stimPrep = new UpdatingLambdaState(stimPrepStateName,
            StimPrepEnter, StimPrepExit, StimPrepUpdate);
        State cue = new UpdatingLambdaState(cueStateName,
            CueEnter, CueExit, CueUpdate);
        State highlight = new UpdatingLambdaState(highlightStateName, 
            HighlightEnter, HighlightExit, HighlightUpdate);
        State response = new UpdatingLambdaState(responseStateName, 
            ResponseEnter, ResponseExit, ResponseUpdate);
        // ITI has no update, and every path through ITIEnter fires the next trigger itself.
        State iti = new LambdaState(itiStateName, ITIEnter, null);
        State end = new UpdatingLambdaState(endStateName,
            EndEnter, EndExit, EndUpdate);

        sm.AddEntryState(entry);
        sm.AddState(tutorial1);
        sm.AddState(tutorial2);
        sm.AddState(explanation);
        sm.AddState(stimPrep);
        sm.AddState(cue);
        sm.AddState(highlight);
        sm.AddState(response);
        sm.AddState(iti);
        sm.AddState(end);
        
        // Add transitions
        sm.AddTransition(entry, tutorial1,
            sm.CreateTriggerCondition(StateTrigger.Tutorial1));
        sm.AddTransition(tutorial1, tutorial2,
            sm.CreateTriggerCondition(StateTrigger.Tutorial2));
        sm.AddTransition(tutorial2, explanation,
            sm.CreateTriggerCondition(StateTrigger.Explanation));
        
        sm.AddTransition(explanation, stimPrep,
            sm.CreateTriggerCondition(StateTrigger.StimPrep));
        
        sm.AddTransition(stimPrep, cue, 
            sm.CreateTriggerCondition(StateTrigger.Cue));
        sm.AddTransition(cue, highlight, 
            sm.CreateTriggerCondition(StateTrigger.Highlight));
        sm.AddTransition(cue, response, 
            sm.CreateTriggerCondition(StateTrigger.Response));
        sm.AddTransition(highlight, response, 
            sm.CreateTriggerCondition(StateTrigger.Response));
        sm.AddTransition(response, iti, 
            sm.CreateTriggerCondition(StateTrigger.ITI));
        sm.AddTransition(iti, cue, 
            sm.CreateTriggerCondition(StateTrigger.Cue));
        sm.AddTransition(iti, explanation, 
            sm.CreateTriggerCondition(StateTrigger.Explanation));
        sm.AddTransition(iti, end, 
            sm.CreateTriggerCondition(StateTrigger.End));

        return sm;
    }
    
    /// <summary>
    /// Asks for confirmation; only Yes ends the task, and No just closes the dialog.
    /// </summary>
    private void OnClickQuit() {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit",
            "Are you sure you want to quit?", response => {
                switch (response) {
                    case ModalDialog.Response.Yes:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.No:
                        // no action; just allow dialog to close
                        break;
                    default:
                        Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                        break;
                }
            }, null);
    }

    /// <summary>
    /// Set by a confirmed quit and read by FinishTask to abort the battery instead of advancing it;
    /// BeginTask clears it.
    /// </summary>
    private bool _isAborting;
    private void ConfirmQuit() {
        _isAborting = true;
        FinishTask();
    }

    /// <summary>
    /// Shows the quit button with its listener, then removes both again when player data is locked
    /// or the task runs in study mode.
    /// </summary>
    private void InitQuitButton()
    {
        quitButton.gameObject.SetActive(true);
        quitButton.onClick.AddListener(OnClickQuit);

       if(PlayerData.GlobalData.IsLocked || _studyMode)
       {
            quitButton.onClick.RemoveListener(OnClickQuit);
            quitButton.gameObject.SetActive(false);
       }
    }
    
    /// <summary>
    /// Stores the stage and script context, fixes the task to single cues with multiple-choice
    /// answers, and takes study mode from the locked flag. It opens the trial log before starting
    /// the state machine, so the log exists before any state runs.
    /// </summary>
    public void BeginTask(PasatPlusStageInfo baseStageInfo, GlobalRuntimeContext scriptContext) {
        _baseStageInfo = baseStageInfo;
        _scriptContext = scriptContext;
        cueType = CueType.Single;
        responseType = ResponseType.MultipleChoice;
        
        _studyMode = true;
        _studyMode = PlayerData.GlobalData.IsLocked;
        
        _partTaskLogger = LogManager.CreateGeneralLog("PasatPlus", baseStageInfo.Serialize(), _scriptContext.Serialize());

        InitQuitButton();
        _partHasBegun = true;
        _isAborting = false;

        PartLifecycleStart();
    }

    /// <summary>
    /// Reached from both End and a confirmed quit. It closes the trial log if one is held, then
    /// aborts or advances the battery depending on _isAborting.
    /// </summary>
    private void FinishTask() {
        _partTaskLogger?.CloseFile(true);
        _partTaskLogger = null;

        if (_isAborting) {
            BatteryManager.AbortBattery();
        }
        else {
            BatteryManager.AdvanceBatteryStage();
        }
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// Hooks up the buttons before the machine starts, so the first states can react to clicks.
    /// </summary>
    private void PartLifecycleStart() {
        startButton.onClick.AddListener(StartButtonPressed);
        tutorialNextButton.onClick.AddListener(TutorialNextButtonPressed);
        
        stateMachine = ConstructStateMachine();
        stateMachine.Start();
    }
    
    private void PartLifecycleUpdate() {
        if (!_partHasBegun)
            return;
        
        stateMachine.Update();
    }
    
    public override void FocusAcquired() {

    }

    /// <summary>
    /// Clears the trial log reference; FinishTask checks it for null before closing.
    /// </summary>
    public override void FocusLost() {
        _partTaskLogger = null;
    }
    
    #endregion
}
