/*
 * Drives the magnitude-comparison activity as a state machine that is built and started only when
 * PARTStart is called; from then on, Update ticks it each frame. The flow runs Entry, Init,
 * Instructions, Task, then either back to Instructions for another practice round or on to End,
 * which fires the callback given to PARTStart. Button clicks only raise flags, which the current
 * state's update method consumes. TaskUpdate polls the task's trial count, correct count and Done
 * flag to pick transitions and enforce trial timeouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.StateMachine;
using RALNOFEN.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EvvoNexMagnitude
{
  public partial class MagnitudeComparisonEngine : MonoBehaviour
  {
    [SerializeField] private Button startButton;
    [SerializeField] private TMP_Text startButtonText;
    [SerializeField] private Button quitButton;
    [SerializeField] private Button submitButton;
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private GameObject instructionsPanel;
    [SerializeField] private GameObject taskPanel;
    [SerializeField] private GameObject donePanel;
    [SerializeField] private TMP_Text instructionsText;
    [SerializeField] private Toggle submitButtonModeToggle;
    [SerializeField] private Toggle touchToStartModeToggle;
    [SerializeField] private Toggle clickAndDragModeToggle;
    [SerializeField] private TMP_Dropdown numberSetDropdown;

    [SerializeField] private MagnitudeComparisonTask task;

    [SerializeField] private Sprite customCardImage;

    [SerializeField] private Sprite happyFeedback;
    [SerializeField] private Sprite sadFeedback;
    [SerializeField] private Image feedbackZone;
    [SerializeField] private GameObject feedbackPanel;


    #region Settings/Options

    /// <summary>
    /// IsPracticeStage starts true, and only the practice check in TaskUpdate turns it off.
    /// </summary>
    public bool IsPracticeStage { get; protected set; } = true;
    public bool SubmitClicked { get; set; } = false;
    public bool SubmitMode { get; protected set; } = false;

    private bool startButtonClicked = false;

    /// <summary>
    /// Number of practice trials the player must answer before the practice result is judged.
    /// </summary>
    private int NumOfPracticeTrials { get { return 2; }}
    MagnitudeComparisonNumberSets.NumberSet numberSet;

    #endregion

    private bool remedial = false;
    private bool _hasPARTStarted = false;
    private Action _engineDone;

    public GeneralPartLog Log { get; private set; }

    /// <summary>
    /// Must be called before the engine does anything. It stores the completion callback and log,
    /// wires the buttons and the number-set dropdown, builds and starts the state machine, and then
    /// lets Update run it.
    /// </summary>
    public void PARTStart(Action engineDone, GeneralPartLog log)
    {
      _engineDone = engineDone;
      Log = log;

      startButton.onClick.AddListener(StartButtonClicked);
      submitButton.onClick.AddListener(SubmitButtonClicked);
      numberSetDropdown.onValueChanged.AddListener((int a) => { HandleNumberSetDropDownValueChange(); });

      stateMachine = ConstructStateMachine();
      stateMachine.Start();

      _hasPARTStarted = true;
    }

    void Start()
    {
    }

    #region State Machine

    private enum StateTrigger
    {
      Init = 0,
      Instructions,
      Task,
      End
    }

    /// <summary>
    /// Seconds a trial may run in the task state before it is burned as unanswered.
    /// </summary>
    private const float trialTimeLimit = 15f;

    private const string entryStateName = "Entry";
    private const string initStateName = "Init";
    private const string instructionsStateName = "Instructions";
    private const string taskStateName = "Task";
    private const string endStateName = "End";

    private StateMachine<StateBool, StateTrigger> stateMachine;


    void Update()
    {
      // Update runs before PARTStart has created the state machine, so it returns until then.
      if (_hasPARTStarted == false)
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

    void HandleNumberSetDropDownValueChange()
    {
      // Index 0 selects whole numbers and index 1 fractions. Any other index falls back to whole
      // numbers and logs the index.
      switch(numberSetDropdown.value)
      {
        case 0:
        numberSet = MagnitudeComparisonNumberSets.NumberSet.WholeNumbers;
        break;
        case 1:
        numberSet = MagnitudeComparisonNumberSets.NumberSet.Fractions;
        break;
        default:
        numberSet = MagnitudeComparisonNumberSets.NumberSet.WholeNumbers;
        Debug.Log($"Dropdown value {numberSetDropdown.value} not found.");
        break;
      }
    }

    /// <summary>
    /// Each helper fires its trigger immediately; the transitions added in ConstructStateMachine
    /// decide whether that trigger moves the current state.
    /// </summary>
    private void Init()
    {
      stateMachine.ActivateTriggerImmediate(StateTrigger.Init);
    }

    private void Instructions()
    {
      stateMachine.ActivateTriggerImmediate(StateTrigger.Instructions);
    }

    private void Task()
    {
      stateMachine.ActivateTriggerImmediate(StateTrigger.Task);
    }

    private void End()
    {
      stateMachine.ActivateTriggerImmediate(StateTrigger.End);
    }


    private void EntryEnter()
    {

      // Entry fires the Init trigger as soon as it is entered; EntryUpdate also fires it on a
      // start-button click.
      Init();
    }

    private void EntryUpdate()
    {
      if (startButtonClicked == true)
      {
        startButtonClicked = false;
        Init();
      }
    }

    private void EntryExit()
    {
      // Leaving Entry forces submit-button mode off and hides the options panel.
      SubmitMode = false;
      optionsPanel.SetActive(false);
    }


    /// <summary>
    /// Init does no work of its own and returns the Instructions trigger straight away.
    /// </summary>
    private StateTrigger? InitEnter()
    {
      return StateTrigger.Instructions;
    }


    private void InstructionsEnter()
    {
      instructionsPanel.SetActive(true);
      startButton.gameObject.SetActive(true);

      // The first practice round, a remedial round and the test stage each get their own text. The
      // first branch requires remedial to be false, so a remedial round always gets the second
      // text.
      if (IsPracticeStage == true && remedial == false)
      {
        instructionsText.text = "Tap on the higher number as fast as you can without making a mistake. Press the Submit button when you’re done to keep playing.";
        startButtonText.text = "Let's Practice!";
      }
      else if (remedial == true)
      {
        instructionsText.text = "Let's try another practice!\n\nTap on the higher number as fast as you can without making a mistake. Press the Submit button when you’re done to keep playing.";
        startButtonText.text = "Let's Practice!";
      }
      else
      {
        instructionsText.text = "Now we will start the game! Remember, tap on the higher number as fast as you can without making a mistake. Press the Submit button for the next pair.";
        startButtonText.text = "Let's Play!";
      }

      startButton.gameObject.SetActive(true);
    }

    private void InstructionsUpdate()
    {
      // The flag is cleared before Task is triggered, so a later state cannot see the same click
      // again.
      if (startButtonClicked == true)
      {
        startButtonClicked = false;
        Task();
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

      if (SubmitMode == true)
      {
        submitButton.gameObject.SetActive(true);
      }
      else if (SubmitMode == false)
      {
        submitButton.gameObject.SetActive(false);
      }

      // The trial timer restarts and the task starts with the current stage and number set, so the
      // dropdown choice made before this point is what the task uses.
      currentTrialTime = 0f;
      task.StartTask(customCardImage, IsPracticeStage, numberSet);

    }

    private float currentTrialTime = 0;
    private int lastTrialNumber;
    
    private void TaskUpdate()
    {
      currentTrialTime += Time.deltaTime;

      // A changed trial number means the task moved on, so the timeout timer restarts for the new
      // trial.
      if(task.trialNumber != lastTrialNumber)
      {
        lastTrialNumber = task.trialNumber;
        currentTrialTime = 0;
      }


      // CHECK FOR PRACTICE STATUS
      if (IsPracticeStage && task.trialNumber >= NumOfPracticeTrials)
      {
        // Practice is judged once two trials are done. If the first round is not all correct, a
        // remedial round starts. If the remedial round is not all correct, play still moves to the
        // test. An all-correct round also moves to the test. The flags are set before triggering
        // so that InstructionsEnter reads the new values.
        if (task.numCorrect != NumOfPracticeTrials)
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
      else
      {
        // When practice is not being judged, a finished task ends the run. Otherwise, a trial
        // running longer than 15 seconds is burned and the timer restarts.
        if (task.Done)
        {
          End();
        }
        else if(currentTrialTime > trialTimeLimit)
        {
          task.BurnTrial();
          currentTrialTime = 0;
        }
      }
    }

    private void TaskExit()
    {
      taskPanel.gameObject.SetActive(false);
    }

    private void EndEnter()
    {
      // The task writes its end-of-task log before the completion callback, which in turn closes
      // the log file.
      task.LogEndOfTask();
      _engineDone?.Invoke();
    }

    private void EndUpdate()
    {

    }

    private void EndExit()
    {

    }
    #endregion


    #region Feedback

    /// <summary>
    /// Shows happy or sad feedback for 1.5 seconds, then hides it, on a coroutine run by this
    /// component.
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

    private void ShowFeedback(bool correct)
    {
      feedbackZone.sprite = correct ? happyFeedback : sadFeedback;
      feedbackZone.gameObject.SetActive(true);
      feedbackPanel.SetActive(true);
    }

    private void HideFeedback()
    {
      feedbackPanel.SetActive(false);
      feedbackZone.gameObject.SetActive(false);
    }

    #endregion


    #region StateMachineMethods

    /// <summary>
    /// Builds the state graph. Task to Instructions, used for practice rounds, is the only backward
    /// route. End has no outgoing transition, so it is terminal.
    /// </summary>
    private StateMachine<StateBool, StateTrigger> ConstructStateMachine()
    {
      StateMachine<StateBool, StateTrigger> newStateMachine = new StateMachine<StateBool, StateTrigger>();

      State entryState = new UpdatingLambdaState(
        entryStateName,
        EntryEnter,
        EntryExit,
        EntryUpdate
      );

      State initState = new TriggeringLambdaState<StateTrigger>(
        initStateName,
        InitEnter
      );

      State instructionsState = new UpdatingLambdaState(
        instructionsStateName,
        InstructionsEnter,
        InstructionsExit,
        InstructionsUpdate
      );

      State taskState = new UpdatingLambdaState(
        taskStateName,
        TaskEnter,
        TaskExit,
        TaskUpdate
      );

      State endState = new UpdatingLambdaState(
        endStateName,
        EndEnter,
        EndExit,
        EndUpdate
      );

      newStateMachine.AddEntryState(entryState);
      newStateMachine.AddState(initState);
      newStateMachine.AddState(instructionsState);
      newStateMachine.AddState(taskState);
      newStateMachine.AddState(endState);

      newStateMachine.AddTransition(
        entryState,
        initState,
        newStateMachine.CreateTriggerCondition(StateTrigger.Init)
      );

      newStateMachine.AddTransition(
        initState,
        instructionsState,
        newStateMachine.CreateTriggerCondition(StateTrigger.Instructions)
      );

      newStateMachine.AddTransition(
        instructionsState,
        taskState,
        newStateMachine.CreateTriggerCondition(StateTrigger.Task)
      );

      newStateMachine.AddTransition(
        taskState,
        instructionsState,
        newStateMachine.CreateTriggerCondition(StateTrigger.Instructions)
      );

      newStateMachine.AddTransition(
        taskState,
        endState,
        newStateMachine.CreateTriggerCondition(StateTrigger.End)
      );

      return newStateMachine;
    }



    #endregion
  }
}
