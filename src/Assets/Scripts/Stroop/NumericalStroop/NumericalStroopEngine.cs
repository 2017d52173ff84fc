/*
 * Drives the Numerical Stroop task through a small state machine with Entry, Init, Instructions,
 * Task and End states. PARTStart wires the buttons and the stimulus dropdown and builds and starts
 * the machine; only after that does Update tick it each frame. Button clicks just set flags that
 * the state update callbacks read and clear. The Task state watches the task's trial count,
 * correct count, done flag and a per-trial timer to decide whether to repeat practice, move to the
 * main game or end. Reaching End logs the end of the task and calls back to whoever started the
 * engine.
 */
using RALNOFEN.StateMachine;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NumericalStroop
{
    public partial class NumericalStroopEngine : MonoBehaviour
    {
        [SerializeField] private Button startButton;
        [SerializeField] private Button quitButton;
        [SerializeField] private Button submitButton;
        [SerializeField] private GameObject optionsPanel;
        [SerializeField] private GameObject instructionsPanel;
        [SerializeField] private GameObject taskPanel;
        [SerializeField] private GameObject donePanel;
        [SerializeField] private TMP_Text instructionsText;
        [SerializeField] private Toggle submitButtonModeToggle;
        [SerializeField] private TMP_Dropdown stimSelectDropdown;
        [SerializeField] private NumericalStroopTask task;
        [SerializeField] private Sprite customCardImage;
        [SerializeField] public StackTracker stackTracker;
        [SerializeField] private Sprite happyFeedback;
        [SerializeField] private Sprite sadFeedback;
        [SerializeField] private Image feedbackZone;
        [SerializeField] private GameObject feedbackPanel;

        /// <summary>
        /// The setter is public, so outside code can set or clear this flag; here only the submit
        /// button sets it, to true.
        /// </summary>
        public bool SubmitClicked { get; set; }
        /// <summary>
        /// Starts true. TaskUpdate sets it false once practice ends, whether practice was passed or
        /// one remedial round has been used.
        /// </summary>
        public bool IsPracticeStage { get; protected set; } = true;
        public bool SubmitMode { get; protected set; }

        /// <summary>
        /// Raised by the start button and consumed by the Entry and Instructions update callbacks.
        /// The remedial flag below marks that one practice round has already failed.
        /// </summary>
        private bool startButtonClicked;
        private bool remedial;

        /// <summary>
        /// Seconds spent on the current trial. It is reset whenever the task's trial number changes
        /// or a trial times out.
        /// </summary>
        private float currentTrialTime;
        public readonly int numOfPracticeTrials = 4;
        public StimType currentStimType;
        private int lastTrialNumber;
        /// <summary>
        /// A trial that runs past 15 seconds is burned through task.BurnTrial.
        /// </summary>
        private const float trialTimeLimit = 15;

        private const string entryStateName = "Entry";
    private const string initStateName = "Init";
    private const string instructionsStateName = "Instructions";
    private const string taskStateName = "Task";
    private const string endStateName = "End";
    
    public enum StimType
    {
        Animals,
        Dots,
        Numbers,
        MAX
    }
    
    private enum StateTrigger
    {
        Init,
        Instructions,
        Task,
        End
    }

    private StateMachine<StateBool, StateTrigger> stateMachine;
    private bool _hasPARTStarted;
    private Action _engineDone;
        
    public GeneralPartLog Log { get; private set; }

    /// <summary>
    /// Must be called before anything runs: Update does nothing until the flag at the end is set,
    /// so the machine is never ticked before it exists.
    /// </summary>
    public void PARTStart(Action engineDone, GeneralPartLog log)
    {
        _engineDone = engineDone;
        Log = log;
        
        startButton.onClick.AddListener(StartButtonClicked);
        submitButton.onClick.AddListener(SubmitButtonClicked);
        
        // The listener ignores the passed index and rereads the dropdown's value.
        stimSelectDropdown.onValueChanged.AddListener( delegate { HandleStimSelectDropDownValueChange(); });
        
        stateMachine = ConstructStateMachine();
        stateMachine.Start();
        _hasPARTStarted = true;
    }

        void Start()
        {
      
        }

        void Update()
    {
        if (_hasPARTStarted == false) return;
        stateMachine.Update();
    }

    void StartButtonClicked()
    {
        startButtonClicked = true;
    }
    
    void SubmitButtonClicked()
    {
        SubmitClicked = true;
    }

    // dropdown menu on the options screen that will set the type of Stroop stimuli this task will use
    private void HandleStimSelectDropDownValueChange()
    {
            switch (stimSelectDropdown.value)
            {
                // animals
                case 0:
                    currentStimType = StimType.Animals;
                    break;
                // dots
                case 1:
                    currentStimType = StimType.Dots;
                    break;
                // numbers
                case 2:
                    currentStimType = StimType.Numbers;
                    break;
                // bad value
                default:
                    currentStimType = StimType.Animals;
                    Debug.Log($"Dropdown value {stimSelectDropdown.value} not found.");
                    break;
            }
    }

    #region Triggers
    void Init()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Init);
    }

    void Instructions()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Instructions);
    }
    
    void Task()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Task);
    }

    void End()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.End);
    }
    #endregion
    
    #region Callbacks

        /// <summary>
        /// Fires the Init trigger as soon as Entry is entered, without waiting for the start button
        /// that EntryUpdate checks.
        /// </summary>
        void EntryEnter()
        {
            Init();
        }

        void EntryUpdate()
        {
            if (startButtonClicked)
            {
                startButtonClicked = false;
                Init();
            }
        }

        /// <summary>
        /// Leaving Entry always turns submit mode off and hides the options panel.
        /// </summary>
        void EntryExit()
        {
            SubmitMode = false;
            optionsPanel.SetActive(false);
        }

        /// <summary>
        /// Init does no work of its own. It returns the Instructions trigger, the only trigger with
        /// a transition out of Init.
        /// </summary>
        StateTrigger? InitEnter()
        {
            return StateTrigger.Instructions;
        }

        void InstructionsEnter()
        {
            instructionsPanel.SetActive(true);

            // The remedial text wins over the first practice text because the first branch needs
            // remedial to be false. After practice ends both flags are false, so the main-game
            // text shows.
            if (IsPracticeStage && !remedial)
            {
                instructionsText.text = "Tap on the side with more animals as fast as you can without making a mistake.";
            }
            else if (remedial)
            {
                instructionsText.text = "It looks like you had some wrong." +
                    "\n\nRemember: Tap on the side with more animals as fast as you can without making a mistake.";
            }
            else
            {
                instructionsText.text = "Now we will start the game! Tap on the side with more animals as fast as you can without making a mistake.";
            }

            if (SubmitMode)
            {
                instructionsText.text += "\n\n Press the Submit button when you're happy with your selection.";
            }

            // The start button is shown here and hidden again in InstructionsExit; its click moves
            // the machine to Task.
            instructionsText.text += "\n\nPress \"Start\" to begin.";

            startButton.gameObject.SetActive(true);
        }

        void InstructionsUpdate()
        {
            if (startButtonClicked)
            {
                startButtonClicked = false;
                Task();
            }
        }
        
        void InstructionsExit()
        {
            instructionsPanel.SetActive(false);
            startButton.gameObject.SetActive(false);
        }

        void TaskEnter()
        {
            taskPanel.SetActive(true);

            if (SubmitMode)
            {
                submitButton.gameObject.SetActive(true);
            }
            else
            {
                submitButton.gameObject.SetActive(false);
            }

            currentTrialTime = 0;
            // The task is started anew on every entry to Task, with the current practice flag, so
            // each practice round and the main game get their own start.
            task.StartTask(currentStimType, customCardImage, IsPracticeStage);
        }

        void TaskUpdate()
        { 
            currentTrialTime += Time.deltaTime;

            // A new trial number means the previous trial ended, so the timer restarts.
            if (task.trialNumber != lastTrialNumber)
            {
                lastTrialNumber = task.trialNumber;
                currentTrialTime = 0;
            }

            // Practice ends after numOfPracticeTrials trials. With all 4 correct, the main game
            // follows. With, say, 3 correct the first time, remedial is set and Instructions shows
            // the retry text while practice stays on. A second failing round goes on to the main
            // game anyway.
            if (IsPracticeStage &&
                task.trialNumber >= numOfPracticeTrials)
            {
                if (task.numCorrect != numOfPracticeTrials)
                {
                    if (remedial == true)
                    {
                        IsPracticeStage = false;
                        remedial = false;
                        Instructions();
                    }
                    else
                    {
                        remedial = true;
                        Instructions();
                    }
                }
                else
                {
                    IsPracticeStage = false;
                    remedial = false;
                    Instructions();
                }
            }
            else if (task.Done)
            {
                End();
            }
            else if (currentTrialTime > trialTimeLimit)
            {
                // A timeout burns the trial and restarts the timer. The trial-number check above
                // also resets the timer if burning moves the trial on.
                task.BurnTrial();
                currentTrialTime = 0;
            }
        }

        void TaskExit()
        {
            taskPanel.gameObject.SetActive(false);
        }

        void EndEnter()
        {
            // The end of the task is logged before calling back, because the controller passes a
            // callback that closes the log file.
            task.LogEndOfTask();
            _engineDone?.Invoke();
        }

        void EndUpdate()
        {

        }

        void EndExit()
        {

        }

        /// <summary>
        /// Shows the happy or sad sprite for 1.5 seconds and then hides it. Running this as a
        /// coroutine keeps the wait off the calling frame.
        /// </summary>
        public void StartFeedbackCoroutine(bool correct)
        {
            StartCoroutine(ShowFeedbackThenHide(correct));
        }

        public IEnumerator ShowFeedbackThenHide(bool correct)
        {
            ShowFeedback(correct);
            yield return new WaitForSeconds(1.5f);
            HideFeedback();
        }

        void ShowFeedback(bool correct)
        {
            if (correct)
            {
                feedbackZone.sprite = happyFeedback;
            }
            else
            {
                feedbackZone.sprite = sadFeedback;
            }

            feedbackZone.gameObject.SetActive(true);
            feedbackPanel.SetActive(true);
        }

        void HideFeedback()
        {
            feedbackPanel.SetActive(false);
            feedbackZone.gameObject.SetActive(false);
        }

    #endregion

    #region StateMachine Construction

    private StateMachine<StateBool, StateTrigger> ConstructStateMachine()
    {
        StateMachine<StateBool, StateTrigger> machine = new StateMachine<StateBool, StateTrigger>(false);

        //Create the states
        State entryState = new UpdatingLambdaState(entryStateName, EntryEnter, EntryExit, EntryUpdate);
        State initState = new TriggeringLambdaState<StateTrigger>(initStateName, InitEnter);
        State instructionsState = new UpdatingLambdaState(instructionsStateName, InstructionsEnter, InstructionsExit, InstructionsUpdate);
        State taskState = new UpdatingLambdaState(taskStateName, TaskEnter, TaskExit, TaskUpdate);
        State endState = new UpdatingLambdaState(endStateName, EndEnter, EndExit, EndUpdate);

        // Add states to state machine
        machine.AddEntryState(entryState);
        machine.AddState(initState);
        machine.AddState(instructionsState);
        machine.AddState(taskState);
        machine.AddState(endState);

        // Add transitions
        machine.AddTransition(entryState, initState,
            machine.CreateTriggerCondition(StateTrigger.Init));
        machine.AddTransition(initState, instructionsState,
            machine.CreateTriggerCondition(StateTrigger.Instructions));
        machine.AddTransition(instructionsState, taskState,
            machine.CreateTriggerCondition(StateTrigger.Task));
        machine.AddTransition(taskState, instructionsState,
            machine.CreateTriggerCondition(StateTrigger.Instructions));
        machine.AddTransition(taskState, endState,
            machine.CreateTriggerCondition(StateTrigger.End));
        
        return machine;
    }

    #endregion

    }
}
