using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using UnityEngine;

/// <summary>
/// Shared n-back logic: level limits, response counters, block bookkeeping and trial list
/// generation. Subclasses decide when a block ends and how the level moves.
/// </summary>
public abstract class AlgorithmBase
{
  public delegate void LoggingTriggerNBack (Stimuli.NBackStageInfo baseStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext);

  // ********* begin public data

  public LoggingTriggerNBack blockLoggingCallbackNBack;
  public Stimuli.NBackStageInfo baseStageInfo;
  public RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;

  /// <summary>
  /// Shortcut to inform the algorithm that the block must end when the NLevel is changed.
  /// The InputBlocks for the stage can optionally call ForceBlockEnd to make sure that activity is wrapped up 
  /// prior to block update. If the flag is not set, a warning will be logged to the console if the level is changed,
  /// and the algorithm will not be updated until the block ends naturally. 
  /// </summary>
  public readonly bool forceLevelEndOnBlockUpdate;

  // ********* begin protected data

  protected int trialBatchSize;

  // ********* begin private data

  private const int REVISIT_LIMIT = 20;
  private readonly string playerDataSuffix;

  // ********* begin public properties

  /// <summary>
  /// The N-Back level used by the current algorithm. 
  /// </summary>
  public int CurrentLevel
  {
    get { return currentNLevel; }
    set
    {
      int beginLevel = currentNLevel;
      // Clamp to the limits; if MinLevel exceeds MaxLevel, MinLevel wins. Listeners and stored
      // data change only when the value actually changes.
      currentNLevel = Math.Max(MinLevel, Math.Min(MaxLevel, value));
      if (beginLevel != currentNLevel)
      {
        BroadcastUpdates(currentNLevel);
        if (currentNLevel > HighestNBackLevel)
        {
          HighestNBackLevel = currentNLevel;
          // The highest level is stored as soon as it rises, under a key carrying this algorithm's
          // suffix.
          RALNOFEN.Users.PlayerData.SetInt("highestNBackLevel" + playerDataSuffix, HighestNBackLevel);
        }
      }
    }
  }

  /// <summary>
  /// Returns the n-level that the current algorithm expects as the default, correct behavior. 
  /// This will return the effective current n-level during trial generation, and the next effective 
  /// n-level when calculating feedback. 
  /// </summary>
  public int NLevelTagged { get { return HitCounter <= 0 ? (currentNLevel - 1) : currentNLevel; } }

  /// <summary>
  /// Lowest value that currentNLevel will be allowed to be set to. Must be at least one.
  /// Also restricts the current level if necessary. 
  /// </summary>
  public int MinLevel
  {
    get { return _minLevel; }
    set
    {
      _minLevel = Math.Max(1, value);
      // Raising the minimum pulls the current level up through its setter, which may broadcast.
      CurrentLevel = Math.Max(CurrentLevel, _minLevel);
    }
  }

  /// <summary>
  /// Highest value that currentNLevel will be allowed to be set to. Cannot exceed the revisit limit. 
  /// Also restricts the current level if necessary. 
  /// </summary>
  public int MaxLevel
  {
    get { return _maxLevel; }
    set
    {
      // Capped at REVISIT_LIMIT, so the level never exceeds 20.
      _maxLevel = Math.Min(value, REVISIT_LIMIT);
      CurrentLevel = Math.Min(CurrentLevel, _maxLevel);
    }
  }

  /// <summary>
  /// Returns the algorithms hitcount divided by the total trial count. 
  /// </summary>
  public float Accuracy
  {
    get
    {
      // Correct rejections are not counted. With no responses this is 0/0, which yields NaN rather
      // than throwing.
      return (float)HitCounter / (float)(HitCounter + MissCounter + FalseAlarmCounter);
    }
  }
  
  public int HighestNBackLevel { get; set; } = 1;

  /// <summary>
  /// Chance of generating a lure on a trial with no prior trials of a letter.
  /// </summary>
  public float lureChance = .3f;

  /// <summary>
  /// Base chance of making a trial a target when no prior trials were of the same letter.
  /// </summary>
  public float targetChance = .3f;

  // ********* begin protected properties

  /// <summary>
  /// Total number of hits made on the current block of trials
  /// </summary>
  protected int HitCounter { get; private set; }

  /// <summary>
  /// Total number of false alarms made on the current block of trials
  /// </summary>
  protected int FalseAlarmCounter { get; private set; }

  /// <summary>
  /// Total number of misses made on the current block of trials
  /// </summary>
  protected int MissCounter { get; private set; }

  /// <summary>
  /// Used for logging.
  /// The current block of trials number.
  /// </summary>
  public int BlockCounter { get; private set; }

  // ********* begin private data

  private int currentNLevel = 1;
  private int _minLevel = 1;
  public int _maxLevel = 20;

  /// <summary>
  /// Tracks listeners - use weak ref as a precaution to prevent memory leaks. 
  /// </summary>
  private List<WeakReference> updateListeners = new List<WeakReference>();


  // ********* begin method definitions - public constructors

  public AlgorithmBase (int currentLevel, int minLevel, int maxLevel, int trialBatchSize, string playerDataSuffix,
    bool forceLevelEndOnBlockUpdate, Stimuli.NBackStageInfo baseStageInfo = null, 
    RALNOFEN.Scripting.GlobalRuntimeContext scriptContext = null)
  {
    this.playerDataSuffix = playerDataSuffix; 

    // Seeding the highest level with the start level keeps the setter from storing it unless
    // clamping raises the level above it.
    HighestNBackLevel = currentLevel; // we don't know until set below
    // Limits are set before the level so it gets clamped against them; MaxLevel still holds its
    // default of 20 while MinLevel applies.
    MinLevel = minLevel;
    MaxLevel = maxLevel;
    CurrentLevel = currentLevel;

    this.baseStageInfo = baseStageInfo;
    this.scriptContext = scriptContext;

    this.trialBatchSize = trialBatchSize;
    this.forceLevelEndOnBlockUpdate = forceLevelEndOnBlockUpdate;

  }

  // ********* begin method definitions - public methods

  public void ExtendTrialList (List<nBackStimulus> stimulusSet, List<StimulusData> trialList)
  {
    int oldTrialListTabP = trialList.Count;
    // A fresh list gets n filler trials first so every later trial has an n-back entry; a list
    // already that long gets none.
    for (int i = oldTrialListTabP; i < CurrentLevel; i++) // Creates the filler trials if less than n
    {
      StimulusData stim = new StimulusData();
      stim.type = StimulusType.LessThanN;
      trialList.Add(stim);
    }

    // Placeholders for the new batch; their types come from the template below.
    for (int i = 0; i < trialBatchSize; i++)
    {
      trialList.Add(new StimulusData() { type = StimulusType.MAX});
    }

    // One revisit count per index, shared by the whole recursion; generation aborts when any index
    // passes REVISIT_LIMIT.
    int[] reentryCounterList = new int[trialList.Count]; // index into list holding how often we had to re-enter at a given index (skip bad stim choice)

    bool finished = false;
    int failureTally = 0;
    while (true)
    {
      GenerationStage stage;
      // The first four attempts use only the normal rules; later ones may turn unsatisfiable lures
      // into nontargets.
      if (failureTally++ < 4)
      {
        stage = GenerationStage.AllEnabled;            // try the normal thing first, repeated a few times
      }
      else
      {
        stage = GenerationStage.TransformBadLures; // fall back to transforming offending lures into nontargets for the rest of the list  
      }

      int[] p = new int[4];
      // Type counts per batch, e.g. batch 20 with both chances at .3 gives 6 lures, 6 targets and
      // 8 nontargets. The array is indexed by StimulusType cast to int, so its four slots must
      // line up with those enum values.
      p[(int)StimulusType.Lure] = (int)Math.Round(trialBatchSize * lureChance);
      p[(int)StimulusType.Target] = (int)Math.Round(trialBatchSize * targetChance);
      p[(int)StimulusType.NonTarget] = trialBatchSize - (p[(int)StimulusType.Target] + p[(int)StimulusType.Lure]);
      p[(int)StimulusType.MAX] = 0;

      List<StimulusType> templateList = new List<StimulusType>();
      if (!_GenerateStimTypeList(templateList, p))
      {
        Debug.LogError("Failed to generate a trial list");
        throw new InvalidProgramException("Failed to generate a trial list?!?");
      }
      int trialListIndex = trialList.Count - 1;
      int templateListIndex = templateList.Count - 1;
      for (int i = 0; i < templateList.Count; ++i)
      {
        // only the end of the list is set from the template
        trialList[trialListIndex - i].type = templateList[templateListIndex - i];
      }

      // Counters start over for each attempt because the template changed.
      for (int i = 0; i < reentryCounterList.Length; ++i)
      {
        reentryCounterList[i] = 0;
      }
      // Only entries from the old list length on receive stimuli; earlier trials keep theirs.
      RecurseStatus stat = _GenerateStimList(trialList, oldTrialListTabP, stimulusSet, stage, reentryCounterList);

      // Rollback and Abort both lead to another attempt with a fresh type template; only
      // Successful stops.
      switch (stat)
      {                         
        case RecurseStatus.Successful:
          finished = true;
          break;
        case RecurseStatus.Rollback: // we run _GenerateStimTypeList to make another templateList
          break;
        case RecurseStatus.Abort:
          break;
        default:
          Debug.LogError(String.Format("Unexpected RecurseStatus: {0}",stat));
          break;
      }

      if (!finished)
      {
        // Gives up after more than 100 attempts.
        if (failureTally > 100)
        {
          throw new InvalidProgramException("Failed to generate a trial list in 100 attempts.");
        }
        continue;
      }

      break;
    }

    if (!finished)
    {
      Debug.LogError("Failed to generate a trial list");
      throw new InvalidProgramException("Failed to generate a trial list?!?");
    }

  }

  /// <summary>
  /// Rejects the stimulus at currentIndex if it makes four identical stimuli in a row (checked from
  /// index 4 on), or, at level 3 and above, two back-to-back targets with the same stimulus.
  /// Indices below 2 always pass.
  /// </summary>
  private bool _CheckStimList(List<StimulusData> currentList, int currentIndex, GenerationStage stage)
  {
    if (stage <= GenerationStage.MAX)
    {
      if (currentIndex > 3 && (currentList[currentIndex].stimulus == currentList[currentIndex - 1].stimulus &&
                               currentList[currentIndex].stimulus == currentList[currentIndex - 2].stimulus &&
                               currentList[currentIndex].stimulus == currentList[currentIndex - 3].stimulus))
      {
        return false;
      }
      if (currentIndex >= 2 && CurrentLevel >= 3 &&
          currentList[currentIndex].type == StimulusType.Target &&
          currentList[currentIndex - 1].type == StimulusType.Target &&
          currentList[currentIndex].stimulus == currentList[currentIndex - 1].stimulus)
      {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Rejects type sequences that end in an unwanted pattern of targets and lures.
  /// </summary>
  /// <param name="currentList"></param>
  /// <returns></returns>
  private bool CheckStimTypeList(List<StimulusType> currentList)
  {
    int currentIndex = currentList.Count - 1;
    // no three consecutive targets
    if (currentList.Count > 2 && currentList[currentIndex] == StimulusType.Target &&
        currentList[currentIndex - 1] == StimulusType.Target && currentList[currentIndex - 2] == StimulusType.Target)
    {
      return false;
    }
    // at level 1, a lure may not directly follow a target
    if (CurrentLevel == 1 && currentList.Count > 1 && currentList[currentIndex] == StimulusType.Lure &&
        currentList[currentIndex - 1] == StimulusType.Target)
    {
      return false;
    }
    // at level 2, no repeated target-lure pair
    if (CurrentLevel == 2 && currentList.Count > 3 && currentList[currentIndex] == StimulusType.Lure &&
        currentList[currentIndex - 1] == StimulusType.Target && currentList[currentIndex - 2] == StimulusType.Lure &&
        currentList[currentIndex - 3] == StimulusType.Target)
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Recursively assigns stimuli to the trials from currentIndex on, so that each trial matches its type.
  /// In the TransformBadLures stage, a lure that cannot be satisfied is turned into a nontarget.
  /// Gives up once an index has been revisited more than the revisit limit.
  /// </summary>
  /// <param name="trialList"></param>
  /// <param name="currentIndex"></param>
  /// <param name="stimulusSet"></param>
  /// <param name="stage"></param>
  /// <param name="reentryCounterList"></param>
  /// <returns></returns>
  private RecurseStatus _GenerateStimList(List<StimulusData> trialList, int currentIndex, List<nBackStimulus> stimulusSet, GenerationStage stage, int[] reentryCounterList)
  {
    // The caller's choice sits at currentIndex - 1 and is checked before going deeper. At index 0
    // the check reads nothing and passes, so the counter list is never indexed at -1.
    if (!_CheckStimList(trialList, currentIndex - 1, stage))
    {
      if (++reentryCounterList[currentIndex - 1] > REVISIT_LIMIT)
      {
        return RecurseStatus.Abort;
      }
      else
      {
        return RecurseStatus.Rollback;
      }
    }

    // Every entry has a stimulus and the last one passed the check.
    if (currentIndex == trialList.Count)
    {
      return RecurseStatus.Successful;
    }

    int choices = 0;
    bool[] choicesList = new bool[stimulusSet.Count];
    for (int i = 0; i < stimulusSet.Count; i++)
    {
      // A larger set also checks stimuli two places from the n-back position.
      if (_IsSelectionValid(trialList, stimulusSet[i], currentIndex, stimulusSet.Count > 6 /*transitional stages have 8*/))
      {
        ++choices;
        choicesList[i] = true;
      }
    }

    if (choices == 0)
    {
      // Retry this index as a nontarget; if that also rolls back, the lure type is restored before
      // failure is reported upward.
      if (trialList[currentIndex].type == StimulusType.Lure && stage >= GenerationStage.TransformBadLures)
      {
        trialList[currentIndex].type = StimulusType.NonTarget;
        RecurseStatus stat = _GenerateStimList(trialList, currentIndex, stimulusSet, stage, reentryCounterList);
        switch (stat)
        {
          case RecurseStatus.Successful:
          case RecurseStatus.Abort:
            return stat;
          case RecurseStatus.Rollback:
            break;
          default:
            Debug.LogError(String.Format("Unexpected RecurseStatus: {0}", stat));
            break;
        }
        trialList[currentIndex].type = StimulusType.Lure;
      }
      if (++reentryCounterList[currentIndex] > REVISIT_LIMIT)
      {
        return RecurseStatus.Abort;
      }
      else
      {
        return RecurseStatus.Rollback;
      }
    }

    //choice must be selected to avoid duplicates
    int[] choiceList = new int[choices];
    // Random order over the valid stimuli without repeats: a rank among the remaining valid
    // entries is drawn and mapped to its position by skipping used or invalid ones. E.g. flags
    // F,T,T,F,T and rank 1 give index 2.
    for (int i = 0; i < choiceList.Length; i++)
    {
      int index = UnityEngine.Random.Range(0, choices - i);

      for (int j = 0; j <= index; j++)
      {
        if (!choicesList[j])
        {
          index++;
        }
      }

      choicesList[index] = false;

      choiceList[i] = index;
    }

    // Each candidate is tried in turn; a rollback from deeper levels moves on to the next.
    for (int i = 0; i < choiceList.Length; i++)
    {
      trialList[currentIndex].stimulus = stimulusSet[choiceList[i]];
      RecurseStatus stat = _GenerateStimList(trialList, currentIndex + 1, stimulusSet, stage, reentryCounterList);
      switch (stat)
      {
        case RecurseStatus.Rollback:
          continue;
        case RecurseStatus.Successful:
        case RecurseStatus.Abort:
          return stat;
      }
      Debug.LogError(String.Format("Unexpected RecurseStatus: {0}", stat));
    }
    
    // Every candidate failed, so the caller has to change its own choice.
    return RecurseStatus.Rollback;
  }

  /// <summary>
  /// Targets repeat the stimulus n back. Lures differ from it but repeat a neighbour of that
  /// position (n+1 or n-1 back, also n+2 or n-2 back when expandedStimSet); nontargets differ from
  /// all of these. Fillers accept anything.
  /// </summary>
  private bool _IsSelectionValid(List<StimulusData> trialList, nBackStimulus testStim, int currentIndex, bool expandedStimSet)
  {
    StimulusType type = trialList[currentIndex].type;
    if (type == StimulusType.LessThanN)
    {
      return true;
    }
    if (type == StimulusType.Lure)
    {
      if (trialList[currentIndex - CurrentLevel].stimulus == testStim)
      {
        return false;
      }
      for (int i = 0; i < (expandedStimSet ? 2 : 1); i++)
      {
        // Each lookup is guarded so it stays inside the list and before currentIndex.
        if (currentIndex >= CurrentLevel + 1 + i && testStim == trialList[currentIndex - CurrentLevel - 1 - i].stimulus)
        {
          return true;
        }
        if (CurrentLevel > 1 + i && testStim == trialList[currentIndex - CurrentLevel + 1 + i].stimulus)
        {
          return true;
        }
      }
      return false;
    }
    if (type == StimulusType.Target)
    {
      return testStim == trialList[currentIndex - CurrentLevel].stimulus;
    }
    if (type == StimulusType.NonTarget)
    {
      if (trialList[currentIndex - CurrentLevel].stimulus == testStim)
      {
        return false;
      }
      for (int i = 0; i < (expandedStimSet ? 2 : 1); i++)
      {
        if (currentIndex >= CurrentLevel + 1 + i && testStim == trialList[currentIndex - CurrentLevel - 1 - i].stimulus)
        {
          return false;
        }
        if (CurrentLevel > 1 + i && testStim == trialList[currentIndex - CurrentLevel + 1 + i].stimulus)
        {
          return false;
        }
      }
      return true;
    }
    Debug.LogError(String.Format("Unsupported StimulusType: {0}", trialList[currentIndex].type));
    return false;
  }

  /// <summary>
  /// Builds a type sequence using up exactly the counts in remainingChoices, backtracking whenever
  /// CheckStimTypeList rejects the tail. Counts of zero or less count as used up. On failure the
  /// list and counts are restored.
  /// </summary>
  private bool _GenerateStimTypeList(List<StimulusType> currentList, int[] remainingChoices)
  {
    if (!CheckStimTypeList(currentList))
    {
      return false;
    }

    int choices = 0, total = 0;
    bool[] chosenList = new bool[4];

    for (int i = 0; i < 4; i++)
    {
      if (remainingChoices[i] > 0)
      {
        choices++;
        total += remainingChoices[i];
      }
      else
      {
        chosenList[i] = true;
      }
    }

    if (total == 0)
    {
      return true;
    }

    int[] choiceList = new int[choices];
    for (int i = 0; i < choices; i++)
    {
      // Weighted draw without replacement, so types with more left tend to be tried first, e.g.
      // remaining counts 6, 6 and 8 put the third type first with chance 8/20.
      int raceBreaker = UnityEngine.Random.Range(0, total);
      for (int j = 0; j < remainingChoices.Length; j++)
        if (!chosenList[j])
        {
          if (raceBreaker < remainingChoices[j])
          {
            choiceList[i] = j;
            chosenList[j] = true;
            total -= remainingChoices[j];
            break;
          }
          raceBreaker -= remainingChoices[j];
        }
    }

    foreach (int choice in choiceList)
    {
      currentList.Add((StimulusType)choice);
      remainingChoices[choice]--;
      if (_GenerateStimTypeList(currentList, remainingChoices))
      {
        return true;
      }
      else
      {
        currentList.RemoveAt(currentList.Count - 1);
        remainingChoices[choice] += 1;
      }
    }

    return false;
  }

  /// <summary>
  /// Checks whether the block is complete and, if so, prepares the next one. 
  /// </summary>
  /// <returns></returns>
  public bool BlockUpdate (int trialNumber, List<nBackStimulus> stimulusSet, List<StimulusData> trialList)
  {
    return CheckProgression(trialNumber, stimulusSet, trialList);
  }

  /// <summary>
  /// Returns true unless overridden. 
  /// </summary>
  /// <returns><c>true</c>, if span progression was checked, <c>false</c> otherwise.</returns>
  public virtual bool CheckSpanProgression ()
  {
    return true;
	}
  
  public virtual void ExternalEndBlock (int trialNumber, List<nBackStimulus> stimulusSet, List<StimulusData> trialList)
  {
    PrepareNewBlock(stimulusSet, trialList, trialNumber);
  }

	public virtual void SpanExternalEndBlock ()
  {
	}

  /// <summary>
  /// Ends the current block if the trial list is empty, applies the level change, stores the current level
  /// and extends the trial list.
  /// </summary>
  /// <param name="deltaNBackLevel">Delta n back level.</param>
  /// <param name="stimulusSet">Stimuli to choose from.</param>
  /// <param name="trialList">Trial list to extend.</param>
  public void ProcessNBackProgress(int deltaNBackLevel, List<nBackStimulus> stimulusSet, List<StimulusData> trialList)
  {
    // An empty list starts a new block: the finished block is logged only if it had responses, and
    // counters reset only after the callback has read them.
    if (trialList.Count == 0)
    {
      if (HitCounter + MissCounter + FalseAlarmCounter != 0)
      {
        blockLoggingCallbackNBack?.Invoke(baseStageInfo, scriptContext);
        BlockCounter++;
      }
      OnAlgorithmReset();
    }

    // The level moves after the reset, and the stored value is the clamped one.
    CurrentLevel += deltaNBackLevel;
    RALNOFEN.Users.PlayerData.SetInt("currentNBackLevel" + playerDataSuffix, CurrentLevel);

    ExtendTrialList(stimulusSet, trialList);
  }

  public void ProcessSpanProgress(int deltaNLevel)
  {
    if (HitCounter + MissCounter + FalseAlarmCounter != 0)
    {
      BlockCounter++;
    }
    OnAlgorithmReset();

    CurrentLevel += deltaNLevel;
    RALNOFEN.Users.PlayerData.SetInt("CurrentLevel_Span_" + playerDataSuffix, CurrentLevel);
  }

  

  protected virtual void OnAlgorithmReset()
  {
    HitCounter = 0;
    MissCounter = 0;
    FalseAlarmCounter = 0;
  }

  /// <summary>
  /// Call when met with a false negative. 
  /// </summary>
  public virtual void OnFalseNegative()
  {
    ++MissCounter;
  }

  /// <summary>
  /// Call when met with a correct response.
  /// </summary>
  public virtual void OnCorrectResponse()
  {
    ++HitCounter;
  }

  /// <summary>
  /// Call when met with an incorrect response. 
  /// </summary>
  public virtual void OnFalseAlarm()
  {
    ++FalseAlarmCounter;
  }

  public virtual void OnCorrectRejection()
  {

  }

  /// <summary>
  /// Deletes the stored highest nback value. 
  /// </summary>
  public virtual void ResetValuesAndDeleteData()
  {
    RALNOFEN.Users.PlayerData.RemoveKey("highestNBackLevel" + playerDataSuffix);
  }

  /// <summary>
  /// Allows classes to subscribe for nback updates.
  /// Adds them to the update broadcast provided they implement the interface. 
  /// </summary>
  public void AddNLevelListener (INLevelUpdateListener listener)
  {
    // New listeners get the current level at once; only a weak reference is kept, so this list
    // does not keep them alive.
    listener.UpdateNLevel(CurrentLevel);
    updateListeners.Add(new WeakReference(listener));
  }

  /// <summary>
  /// Removes the given object from the listener - also removes null entries. 
  /// </summary>
  /// <param name="listener">Listener.</param>
  public void RemoveNBackListener (INLevelUpdateListener listener)
  {
    // Iterates a copy because entries are removed inside the loop.
    foreach (WeakReference reference in updateListeners.ToList())
    {
      if (!reference.IsAlive)
      {
        updateListeners.Remove(reference);
      }
      else if (reference.Target == listener)
      {
        updateListeners.Remove(reference);
      }
    }
  }

  /// <summary>
  /// Dead references are dropped as they are found.
  /// </summary>
  private void BroadcastUpdates (int nLevel)
  {
    foreach (WeakReference reference in updateListeners.ToList())
    {
      if (!reference.IsAlive)
      {
        updateListeners.Remove(reference);
      }
      else if (reference.Target is INLevelUpdateListener)
      {
        (reference.Target as INLevelUpdateListener).UpdateNLevel(nLevel);
      }
    }
  }

  public abstract bool CheckProgression(int trialNumber, List<nBackStimulus> stimulusSet, List<StimulusData> trialList);

  protected abstract void PrepareNewBlock(List<nBackStimulus> stimulusSet, List<StimulusData> trialList, int incompleteTrialNumber = -1);

  private enum GenerationStage { AllEnabled, TransformBadLures, MAX };

  private enum RecurseStatus { Successful, Rollback, Abort };
}
