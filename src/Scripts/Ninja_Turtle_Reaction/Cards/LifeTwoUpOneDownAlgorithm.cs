/*
 * Adjusts a target count and lives from recent right and wrong answers, like LifeAlgorithm but
 * with a three-entry RingBuffer and pattern checks over two or three stored answers. The count
 * rises by one, or falls by targetReductionAmount with a clamp at the minimum and the loss of a
 * life. Either change clears the buffer, so each adjustment needs fresh answers. BestScoreRecord
 * keeps the highest count from which a rise was earned, and SetNumOfTargets lets callers set the
 * count directly.
 */
using RALNOFEN.DataStructures.Generic;
using UnityEngine;

public class LifeTwoUpOneDownAlgorithm {
    private int numOfTargets;
    private int minimumNumOfTargets;
    private int lives;
    private int maximumLives;
    private int targetReductionAmount;
    public int BestScoreRecord { get; private set; } = 0; // Record the turn where number of targets is higher.
    private RingBuffer<bool> lastResponsesCorrect = new RingBuffer<bool>(3);

    public LifeTwoUpOneDownAlgorithm(int minimumNumOfTargets = 2, int lives = 3, int targetReductionAmount = 1) {
        this.minimumNumOfTargets = minimumNumOfTargets;
        this.numOfTargets = minimumNumOfTargets;
        this.lives = lives;
        this.maximumLives = lives;
        this.targetReductionAmount = targetReductionAmount;
    }

    public void Reset() {
        lives = maximumLives;
        numOfTargets = minimumNumOfTargets;
        BestScoreRecord = 0;
    }

    public void CorrectAnswer() {
        lastResponsesCorrect.Add(true);
        if (TargetNumShouldIncrease()) {
            // The record is taken before the increment, so rising from 4 to 5 records 4.
            BestScoreRecord = Mathf.Max(BestScoreRecord, numOfTargets);
            numOfTargets += 1;
            lastResponsesCorrect.Clear();
        }
    }

    public void IncorrectAnswer() {
        lastResponsesCorrect.Add(false);
        if (TargetNumShouldDecrease()) {
            numOfTargets -= targetReductionAmount;
            // With the defaults (minimum 2, reduction 1), 4 targets become 3, while at 2 the count
            // stays 2 but a life is still lost.
            numOfTargets = (numOfTargets < minimumNumOfTargets) ? minimumNumOfTargets : numOfTargets;
            lives -= 1;
            lastResponsesCorrect.Clear();
        }
    }

    /// <summary>
    /// Defer to the top of Assets/PASATPlusScripts/15 Mr. Pizza Basket Toss/Cards/README.md
    /// </summary>
    private bool TargetNumShouldIncrease() {
        // With two entries only index 1 decides. With three entries, either Head with Tail or
        // index 1 with Head decides, and fewer than two entries never trigger a change.
        if (lastResponsesCorrect.Count == 2) {
            if (lastResponsesCorrect[1]) return true;
            return false;
        }
        if (lastResponsesCorrect.Count == 3) {
            if (lastResponsesCorrect.Head && lastResponsesCorrect.Tail)
                return true;
            else if (lastResponsesCorrect[1] && lastResponsesCorrect.Head)
                return true;
            return false;
        }
        return false;
    }

    /// <summary>
    /// Defer to the top of Assets/PASATPlusScripts/15 Mr. Pizza Basket Toss/Cards/README.md
    /// </summary>
    private bool TargetNumShouldDecrease() {
        if (lastResponsesCorrect.Count == 2) {
            if (!lastResponsesCorrect[1]) return true;
            return false;
        }
        if (lastResponsesCorrect.Count == 3) {
            if (!lastResponsesCorrect.Head && !lastResponsesCorrect.Tail)
                return true;
            else if (!lastResponsesCorrect[1] && !lastResponsesCorrect.Head)
                return true;
            return false;
        }
        return false;
    }
    public int GetNumOfTargets() {
        return numOfTargets;
    }

    public void SetNumOfTargets(int numOfTargets) {
        // No clamp to the minimum is applied here.
        this.numOfTargets = numOfTargets;
    }

    public int GetRemainingLives() {
        return lives;
    }
}
