/*
 * Picks the next n-back level from the ratio of hits to hits plus misses plus false alarms. A full
 * block can raise the level by one when accuracy reaches the progression cutoff, or lower it by
 * one when accuracy falls below the regression cutoff. The level is clamped by the minimum and
 * maximum levels.
 */
using System.Collections.Generic;

public class AlgorithmAccuracy : AlgorithmBase
{
  private const float minimumRelevanceThreshold = 0.5f;
  private readonly float PROGRESS_CUTOFF = 0.85f;
  private readonly float REGRESS_CUTOFF = 0.75f;

  public AlgorithmAccuracy (int nBackLevel, int minLevel, int maxLevel, int trialBatchSize, 
    string playerDataSuffix, float regressionCutoff = 0.75f, float progressionCutoff = 0.85f) 
    : base(nBackLevel, minLevel, maxLevel, trialBatchSize, playerDataSuffix, true)
  {
    PROGRESS_CUTOFF = progressionCutoff;
    REGRESS_CUTOFF = regressionCutoff;
  }

  protected override void PrepareNewBlock(List<nBackStimulus> stimulusSet, List<StimulusData> trialList, int incompleteTrialNumber = -1)
  {
    // Accuracy must be read before ProcessNBackProgress resets the counters. If there were no
    // responses it is 0/0, which is NaN; both comparisons are then false and the level stays.
    float userAccuracy = Accuracy;
    int delta = 0;

    // This is the share of scored trials reached before an external end, since the first
    // CurrentLevel trials are filler. Example: level 2, batch 20, ended at trial 14 gives
    // (14-2)/20 = 0.6, which is at least 0.5, so the level may change.
    float endConfidence = (float)(incompleteTrialNumber - CurrentLevel) / trialBatchSize;

    if (incompleteTrialNumber == -1 || endConfidence >= minimumRelevanceThreshold)
    {
      if (CurrentLevel < MaxLevel && userAccuracy >= PROGRESS_CUTOFF)
      {
        delta = 1;
      }
      else if (CurrentLevel > MinLevel && userAccuracy < REGRESS_CUTOFF)
      {
        delta = -1;
      }
    }

    trialList.Clear();
    ProcessNBackProgress(delta, stimulusSet, trialList);
  }

  public override bool CheckProgression(int trialNumber, List<nBackStimulus> stimulusSet, List<StimulusData> trialList)
  {
    // A block holds CurrentLevel filler trials plus trialBatchSize scored trials, so it is over
    // once trialNumber reaches their sum.
    if (trialNumber >= trialBatchSize + CurrentLevel)
    {
      PrepareNewBlock(stimulusSet, trialList);
      return true;
    }
    return false;
  }
}
