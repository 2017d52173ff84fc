/*
 * StartTask fills both card stacks from the stage's pairs in the order a DepletableBag yields
 * them. Update then watches the top cards for taps and the engine's submit flag. An answer, or
 * BurnTrial on timeout, ends a trial by logging it and disabling both top cards, then removes them
 * after half a second. The disabled flag is what stops Update and BurnTrial from acting twice on
 * one trial. Done is set when a non-practice stage runs out of cards, and the counters feed
 * LogEndOfTask.
 */
using System.Collections;
using System.Collections.Generic;
using LightJson;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Utility;
using UnityEngine;

namespace EvvoNexMagnitude
{
  /// <summary>
  /// Runs the comparison trials: a card on each stack a trial, and tapping the larger number is correct.
  /// </summary>
  public class MagnitudeComparisonTask : MonoBehaviour
  {
    [SerializeField] private MagnitudeComparisonEngine engine;
    [SerializeField] private MagnitudeComparisonCardStack leftCardStack;
    [SerializeField] private MagnitudeComparisonCardStack rightCardStack;

    public int trialNumber;
    public int numCorrect;
    public bool Done { get; private set; }

    private int numIncorrect;
    private int numNoResponse;
    private MagnitudeComparisonNumberSets.NumberSet numberSet;
    private double startTime;
    private double presentationTime;

    public void StartTask(Sprite customCardImage, bool isPractice, MagnitudeComparisonNumberSets.NumberSet numberSet)
    {
      // Stops any pending WaitThenDestroy from an earlier run, so it cannot pop cards from the new
      // stacks.
      StopAllCoroutines();
      leftCardStack.Clear();
      rightCardStack.Clear();

      trialNumber = 0;
      numCorrect = numIncorrect = numNoResponse = 0;
      Done = false;
      this.numberSet = numberSet;

      List<string> leftNumbers = new List<string>();
      List<string> rightNumbers = new List<string>();
      DepletableBag<MagnitudeComparisonNumberPair> pairs = new DepletableBag<MagnitudeComparisonNumberPair>(MagnitudeComparisonNumberSets.GetPairs(numberSet, isPractice));
      while (pairs.TryPopNext(out MagnitudeComparisonNumberPair pair))
      {
        // Each pair's two numbers go to the same index of the two lists, so the two top cards
        // always form one pair.
        leftNumbers.Add(pair.Number1);
        rightNumbers.Add(pair.Number2);
      }
      leftCardStack.LoadStack(leftNumbers, customCardImage);
      rightCardStack.LoadStack(rightNumbers, customCardImage);

      startTime = Epoch.Time;
      presentationTime = Epoch.Time;
    }

    void Update()
    {
      // Nothing happens while either stack is empty, or between trials while EndTrial has the left
      // top card disabled.
      if (!leftCardStack.HasCards || !rightCardStack.HasCards || leftCardStack.TopCard.Disabled)
      {
        return;
      }

      MagnitudeComparisonCard left = leftCardStack.TopCard;
      MagnitudeComparisonCard right = rightCardStack.TopCard;
      // A tap selects that card and deselects the other, and if both were tapped in one frame the
      // left card wins. Outside submit mode the tap also submits at once; in submit mode the
      // answer waits for the engine's SubmitClicked.
      if (left.PointerHasBeenClicked || right.PointerHasBeenClicked)
      {
        left.Select(left.PointerHasBeenClicked);
        right.Select(!left.PointerHasBeenClicked);
        left.ResetPointerClick();
        right.ResetPointerClick();
        if (!engine.SubmitMode)
        {
          engine.SubmitClicked = true;
        }
      }

      if (engine.SubmitClicked)
      {
        // The flag is cleared even when nothing is selected, so a submit with no choice is
        // dropped.
        engine.SubmitClicked = false;
        if (left.IsSelected || right.IsSelected)
        {
          SubmitAnswer(left.IsSelected ? left : right);
        }
      }
    }

    void SubmitAnswer(MagnitudeComparisonCard chosen)
    {
      MagnitudeComparisonNumberPair pair = new MagnitudeComparisonNumberPair(leftCardStack.TopCard.TextValue, rightCardStack.TopCard.TextValue);
      // The pair is rebuilt from the top cards' text to get LargerNumber, and the answer is
      // correct when the chosen card's text equals it.
      bool correct = pair.LargerNumber == chosen.TextValue;
      if (correct)
      {
        numCorrect++;
        chosen.MarkCorrect();
      }
      else
      {
        numIncorrect++;
        chosen.MarkWrong();
      }

      // Feedback plays only in practice stages; test trials are only marked and logged.
      if (engine.IsPracticeStage)
      {
        engine.StartFeedbackCoroutine(correct);
      }
      LogTrial(chosen.TextValue, correct, false);
      EndTrial();
    }

    // Called when the trial was not answered in the allotted time: marks both cards wrong and logs a timed-out trial.
    public void BurnTrial()
    {
      // Does nothing when no trial is showing or the trial already ended, so a timeout after an
      // answer is not counted twice.
      if (!leftCardStack.HasCards || leftCardStack.TopCard.Disabled)
      {
        return;
      }

      leftCardStack.TopCard.MarkWrong();
      rightCardStack.TopCard.MarkWrong();
      numNoResponse++;
      // An empty response is logged. Logging before EndTrial records the trial under its number
      // before the increment.
      LogTrial("", false, true);
      EndTrial();
    }

    public void LogEndOfTask()
    {
      // trialNumber counts answered and timed-out trials, so no-responses lower accuracy: 8
      // correct out of 10 trials is 0.8, and zero trials gives 0.
      engine.Log.LogJsonObject(new JsonObject
      {
        { "Event", "EndOfTask" },
        { "NumberSet", numberSet.ToString() },
        { "Trials", trialNumber },
        { "Correct", numCorrect },
        { "Incorrect", numIncorrect },
        { "NoResponse", numNoResponse },
        { "Accuracy", trialNumber > 0 ? numCorrect / (double)trialNumber : 0.0 },
        { "Duration", Epoch.Time - startTime }
      });
    }

    void EndTrial()
    {
      leftCardStack.TopCard.Disabled = true;
      rightCardStack.TopCard.Disabled = true;
      trialNumber++;
      StartCoroutine(WaitThenDestroy());
    }

    /// <summary>
    /// Both cards are removed together after half a second, and the response timer restarts then
    /// for the next pair. A practice stage never sets Done here.
    /// </summary>
    IEnumerator WaitThenDestroy()
    {
      yield return new WaitForSeconds(.5f);
      leftCardStack.PopAndDestroyTopCard(true);
      rightCardStack.PopAndDestroyTopCard(true);
      presentationTime = Epoch.Time;
      if (!engine.IsPracticeStage && !leftCardStack.HasCards)
      {
        Done = true;
      }
    }

    /// <summary>
    /// ResponseTime runs from when the current pair was shown, either at StartTask or when the
    /// previous cards were removed.
    /// </summary>
    void LogTrial(string response, bool correct, bool timedOut)
    {
      engine.Log.LogJsonObject(new JsonObject
      {
        { "Event", "Trial" },
        { "Stage", engine.IsPracticeStage ? "practice" : "test" },
        { "Trial", trialNumber },
        { "NumberSet", numberSet.ToString() },
        { "Left", leftCardStack.TopCard.TextValue },
        { "Right", rightCardStack.TopCard.TextValue },
        { "Response", response },
        { "Correct", correct },
        { "TimedOut", timedOut },
        { "ResponseTime", Epoch.Time - presentationTime }
      });
    }
  }
}
