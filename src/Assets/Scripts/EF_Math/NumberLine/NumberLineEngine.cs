/*
 * Runs the number-line activity as a state machine: Entry goes to Init, Init to Instructions, and
 * Instructions to Task. Task loops back to Instructions after the practice round and goes to End
 * when the task reports it is done. PARTStart must be called first, because it stores the
 * completion callback and log, wires the button and dropdown listeners, and builds and starts the
 * machine; until then Update does nothing. Button handlers only raise flags, which the state
 * update methods poll each frame and clear. In Task, each trial is timed and skipped after 15
 * seconds. After three practice trials the engine either repeats practice once or moves on to the
 * scored stage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.StateMachine;

using TMPro;

namespace EvvoNexNumberLine
{
    public partial class NumberLineEngine : MonoBehaviour
    {
        [SerializeField]
        private Button startButton;
        [SerializeField]
        private Button quitButton;
        [SerializeField]
        private Button submitButton;

        [SerializeField]
        private GameObject optionsPanel;
        [SerializeField]
        private GameObject instructionsPanel;
        [SerializeField]
        private GameObject taskPanel;
        [SerializeField]
        private GameObject donePanel;

        [SerializeField]
        private TMP_Text instructionsText;
        [SerializeField]
        private Toggle submitButtonModeToggle;
        [SerializeField]
        private TMP_Dropdown numberSetDropdown;

        [SerializeField]
        private NumberLineTask task;

        [SerializeField]
        private Sprite customCardImage;

        /// <summary>
        /// Set by the start button and consumed by whichever state's update polls it, so one click
        /// advances one state.
        /// </summary>
        private bool startButtonClicked = false;

        public bool SubmitClicked { get; set; } = false;

        /// <summary>
        /// Starts at the enum's first value, WholeNumbers, until the dropdown fires a change.
        /// </summary>
        private NumberLineNumberSets.NumberSet numberSet;

        public bool SubmitMode { get; protected set; } = false;
        public bool IsPracticeStage { get; protected set; } = true;
        /// <summary>
        /// True while the one allowed repeat of practice is running after a practice round that was
        /// not all correct.
        /// </summary>
        private bool remedial = false;

        private int NumOfPracticeTrials { get { return 3; } }

        /// <summary>
        /// Seconds spent on the current trial, summed from Time.deltaTime and reset whenever the
        /// task's trial number changes.
        /// </summary>
        private float currentTrialTime = 0;

        private int lastTrialNumber = 0;

        /// <summary>
        /// In seconds, compared with currentTrialTime.
        /// </summary>
        private const float trialTimeLimit = 15;

        #region state machine

        enum StateTrigger
        {
            Init,
            Instructions,
            Task,
            End
        }

        private const string entryStateName = "Entry";
        private const string initStateName = "Init";
        private const string instructionsStateName = "Instructions";
        private const string taskStateName = "Task";
        private const string endStateName = "End";

        private StateMachine<StateBool, StateTrigger> stateMachine;

        #endregion

        private bool _hasPARTStarted = false;
        private Action _engineDone = null;
        public GeneralPartLog Log { get; private set; }

        public void PARTStart(Action engineDone, GeneralPartLog log)
        {
            _engineDone = engineDone;
            Log = log;

            startButton.onClick.AddListener(StartButtonClicked);
            submitButton.onClick.AddListener(SubmitButtonClicked);
            // The dropdown's new value is ignored here; the handler reads numberSetDropdown.value
            // itself.
            numberSetDropdown.onValueChanged.AddListener((value) => { HandleNumberSetDropDownValueChange(); });

            stateMachine = ConstructStateMachine();
            stateMachine.Start();

            _hasPARTStarted = true;
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            // Guards against updating before PARTStart has built the state machine.
            if (!_hasPARTStarted)
            {
                return;
            }

            stateMachine.Update();
        }

        private void StartButtonClicked()
        {
            startButtonClicked = true;
        }

        private void SubmitButtonClicked()
        {
            SubmitClicked = true;
        }

        private void HandleNumberSetDropDownValueChange()
        {
            // Dropdown index 0 maps to whole numbers and 1 to fractions; any other index falls
            // back to whole numbers and logs it.
            switch (numberSetDropdown.value)
            {
                case 0:
                    numberSet = NumberLineNumberSets.NumberSet.WholeNumbers;
                    break;
                case 1:
                    numberSet = NumberLineNumberSets.NumberSet.Fractions;
                    break;
                default:
                    numberSet = NumberLineNumberSets.NumberSet.WholeNumbers;
                    Debug.Log(string.Format("Dropdown value {0} not found.", numberSetDropdown.value));
                    break;
            }
        }

        #region state machine functions

        private void Init()
        {
            stateMachine.ActivateTriggerImmediate(StateTrigger.Init);
        }

        private void Instructions()
        {
            stateMachine.ActivateTriggerImmediate(StateTrigger.Instructions);
        }

        private void Cue()
        {
            stateMachine.ActivateTriggerImmediate(StateTrigger.Task);
        }

        private void End()
        {
            stateMachine.ActivateTriggerImmediate(StateTrigger.End);
        }

        private void EntryEnter()
        {
            // Submit mode is switched on before leaving Entry, so TaskEnter shows the submit
            // button and reads this flag.
            SubmitMode = true;
            Init();
        }

        private void EntryUpdate()
        {
            if (startButtonClicked)
            {
                startButtonClicked = false;
                Init();
            }
        }

        private void EntryExit()
        {
            optionsPanel.SetActive(false);
        }

        /// <summary>
        /// Init is a triggering state that returns the Instructions trigger at once, so it passes
        /// straight through.
        /// </summary>
        private StateTrigger? InitEnter()
        {
            return StateTrigger.Instructions;
        }

        private void InstructionsEnter()
        {
            instructionsPanel.SetActive(true);

            // Picks one of three texts: the first practice round, the repeat of practice
            // (remedial), or the scored stage once IsPracticeStage is false.
            if (IsPracticeStage && !remedial)
            {
                instructionsText.text =
                    "For this game, you are going to mark numbers where they belong on a number line. Drag the numbers to their spot. Let's practice! The white mark will show your estimation and the green mark will show you where the number actually belongs. When you're ready to see the next number, press the Submit button. Press Start to begin.";
            }
            else if (remedial)
            {
                instructionsText.text =
                    "Let's try another practice!\n\nRemember: drag the numbers to where they belong on the line.";
            }
            else
            {
                instructionsText.text =
                    "Now let’s start the game! Drag the numbers to their spot on the number line. This time, there will be no green mark to tell you where the number actually belongs. Press Start to begin";
            }
            
            startButton.gameObject.SetActive(true);
        }

        private void InstructionsUpdate()
        {
            if (startButtonClicked)
            {
                startButtonClicked = false;
                Cue();
            }
        }

        private void InstructionsExit()
        {
            instructionsPanel.SetActive(false);
            startButton.gameObject.SetActive(false);
        }

        private void TaskEnter()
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

            // Each time Task is entered the trial timer restarts, and the task is started with the
            // current stage and number set.
            currentTrialTime = 0;
            task.StartTask(customCardImage, IsPracticeStage, numberSet);
        }

        private void TaskUpdate()
        {
            // Time keeps adding up until the task's trial number moves on, e.g. trial 2 begins and
            // the timer drops back to 0.
            currentTrialTime += Time.deltaTime;
            if (task.TrialNumber != lastTrialNumber)
            {
                lastTrialNumber = task.TrialNumber;
                currentTrialTime = 0;
            }

            // The practice check comes before the Done check. For example, after three practice
            // trials with 2 correct, the first time sets remedial and reruns Instructions with
            // IsPracticeStage still true. The second time ends practice, and 3 correct ends it at
            // once.
            if (IsPracticeStage && task.TrialNumber >= NumOfPracticeTrials)
            {
                if (task.NumCorrect != NumOfPracticeTrials)
                {
                    if (!remedial)
                    {
                        remedial = true;
                        Instructions();
                    }
                    else
                    {
                        IsPracticeStage = false;
                        remedial = false;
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
                task.BurnTrial();
                currentTrialTime = 0f;
            }
        }

        private void TaskExit()
        {
            taskPanel.gameObject.SetActive(false);
        }

        private void EndEnter()
        {
            // Calls the completion callback on entering End; a null callback is skipped.
            _engineDone?.Invoke();
        }

        private void EndUpdate()
        {

        }

        private void EndExit()
        {
        }


        private StateMachine<StateBool, StateTrigger> ConstructStateMachine()
        {
            StateMachine<StateBool, StateTrigger> sm = new StateMachine<StateBool, StateTrigger>(false);

            State entry = new UpdatingLambdaState(entryStateName, EntryEnter, EntryExit, EntryUpdate);
            // Init has no update or exit handler; its enter method returns the trigger that moves
            // it on.
            State init = new TriggeringLambdaState<StateTrigger>(initStateName, InitEnter, null);
            State instructions = new UpdatingLambdaState(instructionsStateName, InstructionsEnter, InstructionsExit, InstructionsUpdate);
            State task = new UpdatingLambdaState(taskStateName, TaskEnter, TaskExit, TaskUpdate);
            State end = new UpdatingLambdaState(endStateName, EndEnter, EndExit, EndUpdate);

            sm.AddEntryState(entry);
            sm.AddState(init);
            sm.AddState(instructions);
            sm.AddState(task);
            sm.AddState(end);

            // Task is the only state with two exits, back to Instructions for the stage change or
            // on to End; End has no outgoing transition.
            sm.AddTransition(entry, init, sm.CreateTriggerCondition(StateTrigger.Init));
            sm.AddTransition(init, instructions, sm.CreateTriggerCondition(StateTrigger.Instructions));
            sm.AddTransition(instructions, task, sm.CreateTriggerCondition(StateTrigger.Task));
            sm.AddTransition(task, instructions, sm.CreateTriggerCondition(StateTrigger.Instructions));
            sm.AddTransition(task, end, sm.CreateTriggerCondition(StateTrigger.End));
            return sm;
        }

        #endregion
    }
}
