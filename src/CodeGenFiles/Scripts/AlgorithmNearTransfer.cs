/*
 * Runs a near-transfer n-back session. Below blockProgressionCutoff, each level gets a short
 * practice block first and then a full scored block; only scored blocks can raise the level. Once
 * a level reaches blockProgressionCutoff, every block is scored. The run is marked done when a
 * scored block may not advance. Each block end snapshots the finished block's level and size for
 * logging, picks a delta, sets the next batch size, and hands off to ProcessNBackProgress, which
 * logs, resets counters and builds new trials.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;

public class AlgorithmNearTransfer : AlgorithmBase
{
  private readonly int PROGRESS_CUTOFF = 3;
  private readonly int practiceBatchSize = 10;
  private readonly int thresholdToAdvance = 3;
  private readonly int trialBatchAmount = 30;
  private readonly int blockProgressionCutoff = 3;

  private int log_lastNLevel;
  private int log_lastHighestNLevel;
  private int log_lastTrialCount;

  private double startTime;

  public bool TutorialMode { get; private set; }
  public bool NearTransferDone { get; private set; }

  /// <summary>
  /// Should be read only once at the time we make the decision for transference.
  /// </summary>
  /// <returns>The set.</returns>
  public NearTransferSet StimulusSet { get; private set; }

  /// <summary>
  /// The starting level is minNLevel, and the first block uses the practice batch size because
  /// TutorialMode starts true.
  /// </summary>
  public AlgorithmNearTransfer (NearTransferSet stimulusSet, int threshold, int progressCutoff, int blockProgressCutoff,
    int minNLevel, int maxNLevel, int trialAmount, int practiceTrialBatchSize, Stimuli.NBackStageInfo baseStageInfo, GlobalRuntimeContext scriptContext) :
  base(minNLevel, minNLevel, maxNLevel, practiceTrialBatchSize, "NearTransfer", true, baseStageInfo, scriptContext)
  {
    thresholdToAdvance = threshold;
    PROGRESS_CUTOFF = progressCutoff;
    trialBatchAmount = trialAmount;
    blockProgressionCutoff = blockProgressCutoff;
    practiceBatchSize = practiceTrialBatchSize;

    TutorialMode = true;
    NearTransferDone = false;
    lureChance = 0.3f;

    StimulusSet = stimulusSet;

    log_lastNLevel = CurrentLevel;
    log_lastHighestNLevel = HighestNBackLevel;
    log_lastTrialCount = trialBatchSize;
    startTime = Epoch.Time;

    
    

  }

  public override bool CheckProgression(int trialNumber, List<nBackStimulus> stimulusSet, List<StimulusData> trialList)
  {
    if (trialNumber >= trialBatchSize + CurrentLevel)
    {
      PrepareNewBlock(stimulusSet, trialList);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Matches the LoggingTriggerNBack delegate signature. It reads the live counters together with
  /// the snapshotted level and trial count, so it reports the block just finished while those
  /// counters are still unreset.
  /// </summary>
  public void LogBlockSummaryNBack(Stimuli.NBackStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
  {
    baseStageInfo.NotifyStats(BlockCounter, log_lastNLevel, log_lastHighestNLevel,
                              log_lastTrialCount, HitCounter, MissCounter, FalseAlarmCounter);
    
    baseStageInfo.PopulateScriptContextOutputs(scriptContext);
    BatteryLog log = LogManager.GetBatteryLog();
    log.LogJsonObject("NBack", startTime, new JsonObject
    {
      { "Block", BlockCounter},
      { "Trials", log_lastTrialCount},
      { "Hits", HitCounter},
      { "Misses", MissCounter},
      { "FalseAlarms", FalseAlarmCounter},
      { "CurrentNLevel", log_lastNLevel},
      { "HighestNLevel", log_lastHighestNLevel},
      { "NearTransferStimulusSet",StimulusSet.ToString()}
    });
  }

  protected override void PrepareNewBlock(List<nBackStimulus> stimulusSet, List<StimulusData> trialList, int incompleteTrialNumber = -1)
  {
    // These are captured before the level change, so the log shows the level that was actually
    // played.
    log_lastNLevel = CurrentLevel;
    log_lastHighestNLevel = HighestNBackLevel;
    log_lastTrialCount = trialBatchSize;

    // Correct rejections are not counted as errors; only misses and false alarms are.
    int totalErrors = MissCounter + FalseAlarmCounter;

    int delta = 0;
    trialList.Clear();

    if (!TutorialMode)
    {
      // Below thresholdToAdvance the level rises whatever the errors. At or above it, the player
      // needs fewer than PROGRESS_CUTOFF errors. Reaching MaxLevel also ends the run.
      if (CurrentLevel < MaxLevel && (CurrentLevel < thresholdToAdvance || totalErrors < PROGRESS_CUTOFF))
      {
        delta = 1;          
      }
      else
      {
        NearTransferDone = true;
      }
    }

    // The toggle uses the level from before the delta is applied. Example with cutoff 3 at level
    // 1: a practice block ends with delta 0 and switches to scored. The scored block ends with
    // delta 1 and switches back to practice, now at level 2.
    if (CurrentLevel < blockProgressionCutoff)
    {
      TutorialMode = !TutorialMode;
    }
    else
    {
      TutorialMode = false;
    }

    trialBatchSize = TutorialMode ? practiceBatchSize : trialBatchAmount;

    ProcessNBackProgress(delta, stimulusSet, trialList);
  }

  
}
