/*
 * Tracks a target count and lives from right and wrong answers stored in a RingBuffer. After a
 * correct answer is added, the count rises by one whenever the buffer's Head is true. After a
 * wrong answer is added, the count is lowered and a life is lost once the buffer holds two entries
 * with a false Head. Each change clears the buffer.
 */
using RALNOFEN.DataStructures.Generic;
using UnityEngine;

public class LifeAlgorithm {
    private int numOfTargets;
    private int minimumNumOfTargets;
    private int lives;
    private int maximumLives;
    private int targetReductionAmount;
    private RingBuffer<bool> lastResponsesCorrect = new RingBuffer<bool>(2);

    public LifeAlgorithm(int minimumNumOfTargets = 2, int lives = 2, int targetReductionAmount = 2) {
        this.minimumNumOfTargets = minimumNumOfTargets;
        this.numOfTargets = minimumNumOfTargets;
        this.lives = lives;
        this.maximumLives = lives;
        this.targetReductionAmount = targetReductionAmount;
    }

    public void Reset() {
        lives = maximumLives;
        numOfTargets = minimumNumOfTargets;
    }

    public void CorrectAnswer() {
        lastResponsesCorrect.Add(true);
        if (TargetNumShouldIncrease()) {
            numOfTargets += 1;
            lastResponsesCorrect.Clear();
        }
    }

    public void IncorrectAnswer() {
        lastResponsesCorrect.Add(false);
        if (TargetNumShouldDecrease()) {
            numOfTargets -= targetReductionAmount;
            // With the defaults (minimum 2, reduction 2), 5 targets drop to 3, while 3 would drop
            // to 1 and is raised back to 2.
            numOfTargets = (numOfTargets < minimumNumOfTargets) ? minimumNumOfTargets : numOfTargets;
            // A life is lost only when the count is lowered, not on every wrong answer.
            lives -= 1;
            lastResponsesCorrect.Clear();
        }
    }

    /// <summary>
    /// Defer to the top of Assets/PASATPlusScripts/15 Mr. Pizza Basket Toss/Cards/README.md
    /// </summary>
    private bool TargetNumShouldIncrease() {
        if (lastResponsesCorrect.Head) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Defer to the top of Assets/PASATPlusScripts/15 Mr. Pizza Basket Toss/Cards/README.md
    /// </summary>
    private bool TargetNumShouldDecrease() {
        if (lastResponsesCorrect.Count == 2 && !lastResponsesCorrect.Head) {
            return true;
        }
        return false;
    }

    public int GetNumOfTargets() {
        return numOfTargets;
    }

    public int GetRemainingLives() {
        return lives;
    }
}
