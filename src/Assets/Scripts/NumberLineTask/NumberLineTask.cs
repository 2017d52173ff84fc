/*
 * Runs the number-line trials. StartTask sets the line's bounds, builds a stack of practice or
 * test cards and resets the counters. Update then watches the top card being dragged and dropped
 * onto the line. Each drop is submitted either at once or when the engine's submit flag is raised.
 * It is logged with its percentage error, and the next card is revealed after a delay. BurnTrial
 * records an unanswered trial instead, and Done is set once the test stack is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RALNOFEN.Utility;
using UnityEngine.UI;
using LightJson;

using RALNOFEN.DataStructures.Generic;
using static EvvoNexNumberLine.NumberLineNumberSets;

namespace EvvoNexNumberLine
{
  public class NumberLineTask : MonoBehaviour
  {

    #region StimuliManagement
    [SerializeField] private NumberLineEngine engine;  //Controller

    [SerializeField] private NumberLineCardStack cardStack;
    [SerializeField] private NumberLine numberLine;
    [SerializeField] private GameObject donePanel;
    [SerializeField] private ProgressBar progressBar;

    public bool Done { get; private set; }
    private System.Random rand = new System.Random();
    public int TrialNumber { get; protected set; }
    public int NumCorrect { get; protected set; }
    private bool hasDragged = false;
    private List<float> listOfSelectionValues = new();
    /// <summary>
    /// -1 means no first drop has been recorded for the current trial.
    /// </summary>
    private float firstAnswer = -1f;

    public const int totalNumberOfPracticeTrials = 3;

    private const int totalNumberOfTrials = 22;

    private double startTime;
    private double presentationTime;
    private double firstClickTime;

    /// <summary>
    /// A selection counts as correct when it is within 10 percent of the line's range from the
    /// target.
    /// </summary>
    private const float percentDifferenceForCorrectness = 10f;
    private int minValueLog = -1;
    private int maxValueLog = -1;
    private NumberSet numberSetForLogging;

    private int totalAnsweredWithinCorrectnessThreshold;
    private List<double> allPercentageAbsoluteErrors = new List<double>();
    private int totalNoResponse;

    private int totalNumbersInProblemSet = fractions.Count;
    private int lowerBound = 0;
    private int upperBound = 1;
    private int lastRandomNumber = -1;

    public void StartTask(Sprite customCardImage, bool isPractice, NumberSet numberSet)
    {
      cardStack.Clear();

      numberLine.Clear();
      numberLine.ClearMarks();
      TrialNumber = 0;
      NumCorrect = 0;
      firstAnswer = -1f;

      switch (numberSet)
      {
        case NumberSet.WholeNumbers:
          // Whole numbers use a 0–1000 line and fractions a 0–1 line; this range feeds the
          // percentage error.
          numberLine.SetBounds(0, 1000);
          break;
        case NumberSet.Fractions:
          numberLine.SetBounds(0, 1);
          break;
        default:
          break;
      }

      DepletableBag<string> DB = new DepletableBag<string>();
      List<string> practiceSet = new List<string>();

      // Practice uses a fixed list whose first three entries become the cards. The test draws from
      // a bag and also sets the minimum and maximum values kept for logging.
      if (isPractice == true)
      {
        // Lets ensure that our stared practice is no harder than our default.
        switch (numberSet)
        {
          case NumberSet.WholeNumbers:
            practiceSet = new List<string>(wholeNumbersPractice);
            break;
          case NumberSet.Fractions:
            practiceSet = new List<string>(fractionsPractice);
            break;
          default:
            practiceSet = new List<string>(wholeNumbersPractice);
            Debug.Log($"Unrecognized NumberSet {numberSet}");
            break;
        }
      }
      else
      {
        switch (numberSet)
        {
          case NumberSet.WholeNumbers:
            DB = new DepletableBag<string>(wholeNumbers);
            minValueLog = wholeNumbersMinValue;
            maxValueLog = wholeNumbersMaxValue;
            break;
          case NumberSet.Fractions:
            DB = new DepletableBag<string>(fractions);
            minValueLog = fractionsMinValue;
            maxValueLog = fractionsMaxValue;
            break;
          default:
            DB = new DepletableBag<string>(wholeNumbers);
            Debug.Log($"Unrecognized NumberSet {numberSet}");
            break;
        }
      }

      numberSetForLogging = numberSet;

      DB.AutoRefill = true;

      List<string> cardValues = new List<string>();

      if (engine.IsPracticeStage)
      {
        progressBar.gameObject.SetActive(false);

        for (int i = 0; i < totalNumberOfPracticeTrials; i++)
        {
          cardValues.Add(practiceSet[i]);
        }
      }
      else
      {
        progressBar.gameObject.SetActive(true);

        for (int i = 0; i < totalNumberOfTrials; i++)
        {
          cardValues.Add(DB.PopNext());
        }
      }

      cardStack.LoadStack(cardValues, numberLine, engine.SubmitMode, customCardImage);

      gameObject.SetActive(true);
      donePanel.SetActive(false);

      if (engine.IsPracticeStage == false)
      {
        progressBar.ChangeFillPercent(0f);
      }


      // Both timestamps start now. presentationTime is reset after each trial and is the base for
      // ResponseTime in the log.
      startTime = Epoch.Time;
      presentationTime = Epoch.Time;
    }

    private void Update()
    {
      // Only the first drop of a trial is kept as FirstSelection; later drops before submitting do
      // not overwrite it.
      if (firstAnswer == -1f)
      {
        if (numberLine.HasBeenDroppedOn)
        {
          firstAnswer = numberLine.Selection;
        }
      }

      if (cardStack.HasCards == false)
      {
        return;
      }

      NumberLineCard topCard = (NumberLineCard)cardStack.TopCard;

      // On the first drag of the current top card, the click time is noted. The line is then
      // cleared and given that card's value as the correct answer.
      if (hasDragged == false)
      {
        if (topCard.Dragging == true)
        {
          firstClickTime = Epoch.Time;
          hasDragged = true;
          numberLine.Clear();
          numberLine.ClearMarks();
          numberLine.SetCorrectAnswer(cardStack.TopCard.Value);
        }
      }

      // Until something is dropped on the line, any submit click is discarded, so it cannot submit
      // a later drop.
      if (numberLine.HasBeenDroppedOn == false)
      {
        engine.SubmitClicked = false;
        return;
      }

      // In submit mode, a drop waits for the submit button; otherwise it is submitted in the same
      // frame it lands.
      if (engine.SubmitMode == true)
      {
        if (engine.SubmitClicked == true)
        {
          SubmitAnswer();
          engine.SubmitClicked = false;
          return;
        }
      }
      else if (engine.SubmitMode == false)
      {
        SubmitAnswer();
      }
    }

    void SubmitAnswer()
    {
      // Order matters here: LogTrial reads the top card and the trial number before the counter
      // increments and the card is popped.
      numberLine.SubmitDrop(cardStack.TopCard.transform);

      LogTrial(false);

      TrialNumber++;


      listOfSelectionValues.Add(numberLine.Selection);

      numberLine.HasBeenDroppedOn = false;

      cardStack.PopAndDestroyTopCard(false);

      // Progress is completed trials over 22, so after 11 trials the bar is half full.
      progressBar.ChangeFillPercent(TrialNumber / (float)totalNumberOfTrials);


      StartCoroutine(WaitThenRevealNext());
      hasDragged = false;
      presentationTime = Epoch.Time;

      DoneCheck();
      firstAnswer = -1f;
    }

    /// <summary>
    /// Logs a trial with no response as timed out and marks the card wrong. The card is removed
    /// half a second later, and then completion is checked. Does nothing when no cards remain.
    /// </summary>
    public void BurnTrial()
    {
      if (cardStack.HasCards == false)
      {
        return;
      }

      cardStack.TopCard.MarkWrong();
      numberLine.NoResponse();

      LogTrial(true);

      TrialNumber++;

      numberLine.HasBeenDroppedOn = false;
      hasDragged = false;
      presentationTime = Epoch.Time;
      StartCoroutine(WaitThenDestroy());
      firstAnswer = -1f;
    }

    private void DoneCheck()
    {
      // Done is set only in the test stage, once the last card has left the stack.
      if (engine.IsPracticeStage == false)
      {
        if (cardStack.HasCards == false)
        {
          Done = true;

          double sum = 0.0;

          foreach (float value in listOfSelectionValues)
          {
            sum += value;
          }

          sum /= listOfSelectionValues.Count;
        }
      }
    }

    private IEnumerator WaitThenDestroy()
    {
      yield return new WaitForSeconds(.5f);
      DestroyCards();
      DoneCheck();
    }

    private void DestroyCards()
    {
      cardStack.PopAndDestroyTopCard(true);

      progressBar.ChangeFillPercent(TrialNumber / (float)totalNumberOfTrials);

    }

    private IEnumerator WaitThenRevealNext()
    {
      yield return new WaitForSeconds(2);

      cardStack.TopCard.Obfuscate(false);
    }


    /// <summary>
    /// Uses the card values and the number line values to determine if the selection is correct.
    /// </summary>
    private bool CheckAnswerIsWithinCorrectThreshold(float response, float target, int numberLineRange)
    {
      if(GetPercentageAbsoluteError(response, target, numberLineRange) <= percentDifferenceForCorrectness)
      {
        return true;
      }

      return false;
    }

    private double GetPercentageAbsoluteError(double response, double target, int numberLineRange)
    {
      // A zero range triggers a warning and is replaced by -1; the absolute value at the end makes
      // the sign irrelevant.
      if(numberLineRange == 0)
      {
        Debug.LogWarning("Number Line Range cannot be 0!");
        numberLineRange = -1;
      }

      // The error is |response - target| / range * 100. On a 0–1000 line, target 300 and selection
      // 380 give 8, within the threshold. On a 0–1 line, target 0.5 and selection 0.62 give 12,
      // outside it.
      double difference = response - target;
      double percentDifference = difference / numberLineRange;
      percentDifference *= 100.0;
      return Math.Abs(percentDifference);
    }

    private void LogTrial(bool timedOut)
    {
      float value = cardStack.TopCard.Value;

      string textValue = cardStack.TopCard.TextValue;

      double currentTime = Epoch.Time;

      // Timed-out trials keep -1 for error and selection and count as incorrect. Only answered
      // trials add to the error list and the correct counts.
      double percentAbsoluteError = -1;

      bool correct = false;

      if(timedOut == false)
      {
        // calculate correctness.
        float numberLineSelection = numberLine.Selection;

        percentAbsoluteError = GetPercentageAbsoluteError(numberLine.Selection, value, numberLine.UpperBound - numberLine.LowerBound);

        allPercentageAbsoluteErrors.Add(percentAbsoluteError);

        correct = CheckAnswerIsWithinCorrectThreshold(numberLine.Selection, value, numberLine.UpperBound - numberLine.LowerBound);

        totalAnsweredWithinCorrectnessThreshold += correct == true ? 1 : 0; 
        NumCorrect += correct ? 1 : 0;
      }



      // Difficulty levels
      bool practice = engine.IsPracticeStage;

      // ResponseTime is measured from the current card's presentation, not from the first drag.
      engine.Log.LogJsonObject(new JsonObject
      {
        { "Event", "Trial" },
        { "Stage", practice ? "practice" : "test" },
        { "Trial", TrialNumber },
        { "NumberSet", numberSetForLogging.ToString() },
        { "Number", textValue },
        { "Value", value },
        { "Selection", timedOut ? -1f : numberLine.Selection },
        { "FirstSelection", firstAnswer },
        { "PercentAbsoluteError", percentAbsoluteError },
        { "Correct", correct },
        { "TimedOut", timedOut },
        { "ResponseTime", currentTime - presentationTime }
      });
    }

    #endregion
  }
}
