/*
 * Paces a running-span assessment one response at a time. Answer records a response, raises
 * BestScore to the current target count when the response is correct, and counts the trial toward
 * the current stage. A practice stage ends after two trials and leaves the target count alone. A
 * test block ends after its configured trial count; the target count and block then step up by one
 * until the cap is reached, at which point assessmentDone is set. The engine's stage is read on
 * every call, and trialIndex and stageDone return to zero only through Reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxtaVo
{
public class RunningSpanAlgorithm
{
    private RunningSpanEngine engine;

    private int numOfTargets;

    private bool IsPractice => engine.CurrentStage == RunningSpanEngine.Stage.Practice;

    public int BestScore {get; private set;}

    public enum Block
    {
        First = 0,
        Second,
        MAX
    }

    public Block CurrentBlock {get; private set;}

    // set in constructor.
    int numberPracticeTrialsAtEachLevel = 2;
    int numTrialsInBlock1 = 6;
    int numTrialsInBlock2 = 6;
    int startingLevel = 1;
    int maxTargets = 2;

    List<bool> responsesCorrect = new List<bool>();

    private const int defaultNumTrialsPerBlock = 6;

    /// <summary>
    /// block1Span is the first block's target count and block2Span the cap. With 3 and 4, the first
    /// block shows 3 targets, the second shows 4, and the assessment then ends; equal spans end it
    /// after the first block.
    /// </summary>
    public RunningSpanAlgorithm(RunningSpanEngine engine, int block1Span, int block2Span, int block1NumTrials = defaultNumTrialsPerBlock, int block2NumTrials = defaultNumTrialsPerBlock)
    {
        this.engine = engine;
        numTrialsInBlock1 = block1NumTrials;
        numTrialsInBlock2 = block2NumTrials;
        startingLevel = block1Span;
        maxTargets = block2Span;
        numOfTargets = startingLevel;
    }

    int trialIndex;
    public bool stageDone;
    public bool assessmentDone;
    public void Reset()
    {
        trialIndex = 0;
        stageDone = false;
        responsesCorrect.Clear();
    }

    public void Answer(bool correct)
    {
        // if correct add to BestScore if its higher than current BestScore.
        responsesCorrect.Add(correct);
        // BestScore never drops: a correct answer at 3 targets followed by a wrong one at 4 leaves
        // it at 3.
        if (correct && (BestScore < numOfTargets))
        {
            BestScore = numOfTargets;
        }

        trialIndex++;

        // Answer leaves trialIndex at its total, so until Reset runs, every later Answer finds the
        // stage complete again.
        if (StageIsComplete())
        {
            stageDone = true;
            // if not practice and still have more blocks to complete, don't set to DONE.
            if (!IsPractice)
            {
                if (numOfTargets < maxTargets)
                {
                    numOfTargets++;
                    CurrentBlock++;
                }
                else
                {
                    assessmentDone = true;
                }
            }
            responsesCorrect.Clear();
        }
    }

    // a stage is complete if the current trialIndex reaches the number of trials for the stage.
    bool StageIsComplete()
    {
        if (IsPractice)
        {
            if (trialIndex >= numberPracticeTrialsAtEachLevel)
            {
                return true;
            }
            return false;
        }
        else
        {
            return IsBlockComplete(CurrentBlock);
        }
    }

    bool IsBlockComplete(Block currentBlock)
    {
        if (currentBlock == Block.First)
        {
            if (trialIndex >= numTrialsInBlock1)
            {
                return true;
            }
            return false;
        }
        else if (currentBlock == Block.Second)
        {
            if (trialIndex >= numTrialsInBlock2)
            {
                return true;
            }
            return false;
        }
        // Any other block value ends the stage at once.
        Debug.Log($"Unrecognized Block {currentBlock}");
        return true;
    }

    // get the number of numbers to show in this trial.
    public int GetNumOfTargets()
    {
        return numOfTargets;
    }

}
}
