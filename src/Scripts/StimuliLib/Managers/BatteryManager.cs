/*
 * Runs a battery of stages. Before the run starts, the battery is checked for an empty stage list
 * and for sub-battery cycles, each stage is passed through a variable rectifier, and warning or
 * input stages are queued ahead of it. A BatteryStageRunner then keeps a stack of stage
 * enumerators, one per nested battery. Each call to RunNextStage either hands one stage to the
 * MenuManager and returns, or moves straight on for stages that need no screen. Later stages are
 * reached through NextBatteryPhase or AdvanceBatteryStage, and AbortBattery ends the run. The
 * static runner and prependedStages are shared state, and each RunBattery replaces the runner that
 * was there before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Reports;
using RALNOFEN.Scripting;
using RALNOFEN.Settings;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;

using ACT.TrailMaking;
using ACT.WordList;
using ACT.Question;
using ACT.Drawing;
using ACT.Utility;

using Stimuli;
using Stimuli.Pod;
using Stimuli.PL;
using Stimuli.Transforms;

using Study;

using UnityEngine;

/// <summary>
/// The entry points build a BatteryInfo and pass it to RunBattery. The other public methods act on
/// the battery that is already running through the static runner.
/// </summary>
public static class BatteryManager
{
    /// <summary>
    /// Stages run before the battery's own. PreprocessAndVerifyBattery fills it in this order:
    /// volume warning, level regulation warning, then unsatisfied-variable input. RunBattery
    /// concatenates it lazily, so the runner reads this list as it stands when its enumerator
    /// reaches it, and the list is cleared only when the next battery is preprocessed.
    /// </summary>
    private static readonly List<BatteryStageInfo> prependedStages = new List<BatteryStageInfo>();

    /// <summary>
    /// The active run. It is null before any battery and after AbortBattery, and every static stage
    /// method below goes through it.
    /// </summary>
    private static BatteryStageRunner batteryStageRunner;

    public static void RunBattery(BatteryInfo info, MenuManager menuManager)
    {
        // On failure nothing is pushed or created, because PreprocessAndVerifyBattery has already
        // shown its dialog.
        if (!PreprocessAndVerifyBattery(info))
            return;

        // Paired with PopWindowState, either in BatteryStageRunner.Abort or in the dialog callback
        // below when no stage starts.
        menuManager.PushCurrentWindowState();

        // The report is stamped with the current user, the battery name and the start time.
        var report = new ReportElement(PlayerData.UserName, info.Name, DateTime.Now);

        // This is the report that RunNextStage saves at every stage transition.
        UserAdapter.currentReport = report;

        var c = new GlobalRuntimeContext();
        // Warnings and the input stage come first, then the battery's own stages in order.
        var stages = prependedStages == null ? info.Stages : prependedStages.Concat(info.Stages);

        batteryStageRunner = new BatteryStageRunner(stages, c, menuManager);

        // Battery logs are cleared at the start of a run and again in AbortBattery.
        LogManager.ClearBatteryLogs();

        // RunNumber starts at -1 because NextBatteryPhase increments it before running a stage, so
        // the first stage runs as 0 and the second as 1. Both numbers are saved with PlayerData
        // right away.
        SettingsMenu.BatteryNumber++;
        SettingsMenu.RunNumber = -1;

        PlayerData.Save();

        // False means the stack emptied without anything being started, for example when every
        // stage's GetShouldRun is false or every stage moves straight on. The window state pushed
        // above is then popped when the dialog closes.
        if (!NextBatteryPhase())
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Strict, "Invalid Battery", "You cannot run a Battery with no rendered stages.", _ => menuManager.PopWindowState());
        }
    }

    public static void RunBreak(MessageSessionElement messageSessionElement, MenuManager menuManager)
    {
        // Wraps a message session in a one-stage battery. The time limit is cast to int, so any
        // fraction is dropped, and preventSkip is inverted into AllowSkipBreak.
        RunBattery(new BatteryInfo("Temp Break Battery", new BreakStageInfo { BreakDuration = (int)messageSessionElement.timeLimit, BreakText = messageSessionElement.message, AutomaticallyEndBreak = messageSessionElement.autoProgress, AllowSkipBreak = !messageSessionElement.preventSkip }), menuManager);
    }

    /// <summary>
    /// This method and the helpers below each wrap one stage, or a list of stages, in a named
    /// BatteryInfo. They go through RunBattery and so get the same verification, warnings and
    /// report as a full battery.
    /// </summary>
    public static void RunTestBatteryStage(IEnumerable<BatteryStageInfo> stageInfo, MenuManager menuManager)
    {
        RunBattery(new BatteryInfo("Test Battery", "", stageInfo), menuManager);
    }

    public static void RunTestAssessment(AssessmentInfo assessment, MenuManager menuManager)
    {
        RunBattery(new BatteryInfo("Assessment Test Battery", new LocalAssessmentStageInfo(assessment)), menuManager);
    }

    public static void RunTestPLAssessment(PLAssessmentInfo assessment, MenuManager menuManager)
    {
        RunBattery(new BatteryInfo("PLAssessment Test Battery", new LocalPLAssessmentStageInfo(assessment)), menuManager);
    }

    public static void RunTestControlledAssessment(ControlledStageInfo stageInfo, MenuManager menuManager)
    {
        RunBattery(new BatteryInfo("Controlled Test Battery", stageInfo), menuManager);
    }

    public static void VisualizeAssessment(AssessmentInfo assessment, MenuManager menuManager)
    {
        RunBattery(new BatteryInfo("Visualization Test Battery", new VisualizationStageInfo(assessment)), menuManager);
    }

    /// <summary>
    /// Shows a strict modal and returns false when the battery has no stages, contains a
    /// sub-battery cycle, or a stage throws one of the three parse exceptions. Otherwise it refills
    /// prependedStages and returns true. The cycle check comes first because the rectifier walk and
    /// RequiresLevelRegulation both recurse into sub-batteries with no cycle guard of their own.
    /// </summary>
    private static bool PreprocessAndVerifyBattery(BatteryInfo batteryInfo)
    {
        // Cleared first so that warnings from an earlier battery never lead a new one, even when
        // this battery fails verification below.
        prependedStages.Clear();

        if (batteryInfo.StageCount == 0)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Strict, "Invalid Battery", "This battery cannot run as it has no stages.");
            return false;
        }

        // The empty set tracks the current chain of nested batteries; VerifyBattery adds and
        // removes entries as it descends and returns.
        if (!VerifyBattery(batteryInfo, new HashSet<BatteryInfo>()))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Strict, "Battery Loop Error", "There appears to be a circular loop of subbatteries in this battery.  Execution will never end.");
            return false;
        }

        var rectifier = new InputRectificationContainer();

        // Declared outside the try because out aliases this variable. The helper writes each
        // stage's display text before processing it, so when an exception escapes, the catch
        // blocks still see the name of the stage being processed.
        var lastDisplayName = "";

        try
        {
            ProcessAndVerifyBatteryHelper(batteryInfo.Stages, rectifier, out lastDisplayName);
        }
        catch (KeyEmptyException ex)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Strict, "Parsing Error", "Parsing assessment stage \"" + lastDisplayName + "\" failed because a non-optional parameter in " + ex.keyPath + " was left blank.");
            return false;

        }
        catch (KeyMismatchException ex)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Strict, "Parsing Error", "Parsing assessment stage \"" + lastDisplayName + "\" failed on parameter \"" + ex.keyName + "\" at \"" + ex.keyPath + "\" with Error: " + ex.Message + ".");
            return false;
        }
        catch (ScriptParsingException ex)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Strict, "Parsing Error", "Parsing assessment stage \"" + lastDisplayName + "\" failed on " + string.Format("line {0} column {1} with error: ", ex.line, ex.column) + ex.Message + ".");
            return false;
        }

        // Check the volume
        
        if (NativeMethods.GetVolume() < 1f) // Warn the user if the volume is below 100%
            prependedStages.Add(new InstructionsStageInfo("Volume Warning", "The volume is not currently set to maximum.\nPART is intended to be run at maximum volume.  Please set the volume to 100% before proceeding."));


        // This only decides whether to warn. The regulator itself is added, at run time, to a
        // clone of each unregulated assessment.
        if (RequiresLevelRegulation(batteryInfo))
        {
            prependedStages.Add(new InstructionsStageInfo("Level Regulation Warning", "Some stimuli being run did not have any level regulation set.\nThis has been added at 50 dB SPL"));
        }
        
        // Any unsatisfied variables the rectifier collected become one input stage, queued after
        // the warnings and ahead of the battery itself.
        if (rectifier.unsatisfiedVariables.Count != 0)
        {
            var inputStage = new InputStageInfo("Unsatisfied Variables", "Enter the following values");
            inputStage.HandleUnsatisfiedVariables(rectifier);
            
            prependedStages.Add(inputStage);
        }

        return true;
    }

    /// <summary>
    /// Walks stages from last to first, and for each sub-battery walks its stages before handling
    /// the sub-battery stage itself. For stages [A, Sub{B, C}, D] the order is D, C, B, Sub, A. A
    /// sub-battery whose GetBattery returns null is not entered, but its own stage is still
    /// processed. Exceptions are not caught here.
    /// </summary>
    private static void ProcessAndVerifyBatteryHelper(IEnumerable<BatteryStageInfo> batteryStages, InputRectificationContainer rectifier, out string lastDisplayName)
    {
        lastDisplayName = "";
        
        // Reverse buffers the whole sequence before the loop starts.
        foreach (var poppedItem in batteryStages.Reverse())
        {
            if (poppedItem is SubBatteryStageInfo subBattery)
            {
                if (subBattery.GetBattery() != null)
                {
                    ProcessAndVerifyBatteryHelper(subBattery.GetBattery().Stages, rectifier, out lastDisplayName);
                }
            }
            else if (poppedItem is ConditionalSubBatteryStageInfo conditionalSubBattery)
            {
                if (conditionalSubBattery.GetBattery() != null)
                {
                    ProcessAndVerifyBatteryHelper(conditionalSubBattery.GetBattery().Stages, rectifier, out lastDisplayName);
                }
            }
            
            // Written before UpdateStateVarRectifier, so if that call throws, the caller's
            // variable names this stage.
            lastDisplayName = poppedItem.DisplayText;
            poppedItem.UpdateStateVarRectifier(rectifier);
        }
    }

    /// <summary>
    /// Returns the runner's result: true when a stage, error break or warning was started, and
    /// false when no stages remain.
    /// </summary>
    public static bool NextBatteryPhase()
    {
        // Incremented even when no stage remains to run.
        SettingsMenu.RunNumber ++;
        return batteryStageRunner.RunNextStage();
    }

    /// <summary>
    /// False when no battery is running. Otherwise true if any level on the stack holds a
    /// configuration of exactly type T.
    /// </summary>
    public static bool HasConfiguration<T>() where T : class, IBatteryStageConfiguration
    {
        return batteryStageRunner?.HasConfiguration<T>() ?? false;
    }
    
    /// <summary>
    /// Never returns null. With no running battery or no matching configuration, it returns a fresh
    /// T with InitializeProperties applied. That default is not stored, so each such call builds a
    /// new one, and changes made to it are not kept.
    /// </summary>
    public static T GetConfiguration<T>() where T : class, IBatteryStageConfiguration, new()
    {
        var configuration = batteryStageRunner?.GetConfiguration<T>();
        if (configuration == null)
        {
            configuration = new T();
            configuration.InitializeProperties();
        }
        
        return configuration;
    }

    /// <summary>
    /// Clones the assessment first, so only the copy that is run gets the regulator and the stored
    /// assessment is left as it was. The regulator is added to the clone's transform list, given
    /// its title, and given that collection as its property-group parent.
    /// </summary>
    private static AssessmentInfo CloneAndAddLevelRegulation(AssessmentInfo assessment)
    {
        assessment = assessment.Clone();
       
        var levelRegulator = new LevelRegulatorTransform();
        assessment.StimulusCollection.TransformCollection.Transforms.Add(levelRegulator);
        levelRegulator.ItemTitle = "Level Regulation";
        
        ((IPropertyGroup)levelRegulator).SetParent(assessment.StimulusCollection.TransformCollection);
        
        return assessment;
    }
    
    /// <summary>
    /// Depth-first cycle check. parents holds the batteries on the path from the root to the
    /// current one, and Add returning false means this battery is already one of its own ancestors.
    /// Sub-batteries whose GetBattery is null are not entered.
    /// </summary>
    private static bool VerifyBattery(BatteryInfo battery, HashSet<BatteryInfo> parents)
    {
        // Only the current path counts. A battery listing B twice passes, but a battery listing B,
        // where B in turn lists the first battery, fails when the first is added a second time.
        if (!parents.Add(battery))
            return false;
        
        foreach (var stage in battery.Stages)
        {
            if (stage is SubBatteryStageInfo subBattery)
            {
                  var subSuccess = subBattery.GetBattery();
                  if (subSuccess != null)
                  {
                      if (!VerifyBattery(subSuccess, parents))
                          return false;
                  }
            }
            else if (stage is ConditionalSubBatteryStageInfo conditionalSubBattery)
            {
                var subSuccess = conditionalSubBattery.GetBattery();
                if (subSuccess != null)
                {
                    if (!VerifyBattery(subSuccess, parents))
                        return false;
                }
            }
        }
        
        // Removed on the way back up, so a sub-battery reused by a sibling later is not mistaken
        // for a cycle.
        parents.Remove(battery);
        return true;
    }
    
    /// <summary>
    /// True if any local, shared or visualization assessment stage, in this battery or a nested
    /// one, lacks level regulation. Other stage kinds are not examined, and missing sub-batteries
    /// are passed over. There is no cycle guard here, so this relies on VerifyBattery having run
    /// first.
    /// </summary>
    private static bool RequiresLevelRegulation(BatteryInfo batteryInfo)
    {
        foreach (var info in batteryInfo.Stages)
        {
            if (info is SubBatteryStageInfo subBatteryItem)
            {
                if (subBatteryItem.GetBattery() == null) continue;
                if (RequiresLevelRegulation(subBatteryItem.GetBattery()))
                {
                    return true;
                }
                
            }
            else if (info is ConditionalSubBatteryStageInfo conditionalSubBatteryItem)
            {
                if (conditionalSubBatteryItem.GetBattery() == null) continue;
                if (RequiresLevelRegulation(conditionalSubBatteryItem.GetBattery()))
                {
                    return true;
                }
            }
            else if (info is LocalAssessmentStageInfo assessItem)
            {
                // A stage counts only when an assessment is present and has no regulation, and the
                // first such stage ends the search with true.
                if (assessItem.AssessmentInfo == null || assessItem.AssessmentInfo.HasLevelRegulation()) continue;
                return true;
            }
            else if (info is SharedAssessmentStageInfo sharedAssessItem)
            {
                if (sharedAssessItem.GetAssessment() == null) continue;
                if (sharedAssessItem.GetAssessment().HasLevelRegulation()) continue;
                return true;
            }
            else if (info is VisualizationStageInfo visualizeItem)
            {
                if (!visualizeItem.AssessmentInfo.HasLevelRegulation())
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Moves to the next stage. When the runner reports nothing left, the battery is ended as
    /// completed.
    /// </summary>
    public static void AdvanceBatteryStage()
    {
        if (!NextBatteryPhase())
        {
            AbortBattery(true);
        }
    }
    
    /// <summary>Ends the battery: run to its end when <paramref name="completed"/>, else quit.</summary>
    public static void AbortBattery(bool completed = false)
    {
        LogManager.ClearBatteryLogs();

        // The static field is nulled before Abort and BatteryEnded run, so anything they trigger
        // sees no active battery: HasConfiguration returns false and GetConfiguration falls back
        // to defaults.
        var batteryStageRunnerCopy = batteryStageRunner;
        batteryStageRunner = null;
        batteryStageRunnerCopy.Abort();
        RALNOFEN.Study.ProtocolManager.BatteryEnded(completed);
    }

    /// <summary>
    /// Pops only the top stack entry and advances, so the enclosing battery resumes at its next
    /// stage, or the battery ends as completed if the stack becomes empty. Inside a looped
    /// conditional sub-battery, the loop entry is then on top, so its condition is evaluated again.
    /// </summary>
    public static void AbortSubBattery()
    {
        batteryStageRunner.PopSubBattery();
        AdvanceBatteryStage();
    }

    /// <summary>
    /// Same stack operation as AbortSubBattery: whatever entry is on top is popped, and the run
    /// moves on.
    /// </summary>
    public static void AbortServerBattery()
    {
        batteryStageRunner.PopServerBattery();
        AdvanceBatteryStage();
    }

    /// <summary>
    /// Uses a fresh rectifier that is then discarded, so unsatisfied variables in a served battery
    /// produce no input stage. Parse exceptions propagate to the caller instead of showing the
    /// dialogs used in PreprocessAndVerifyBattery.
    /// </summary>
    public static void RunServerBattery(BatteryInfo batteryInfo, ServerBatteryStageInfo serverBatteryStageInfo)
    {
        // A served battery was not verified before the run: its stages parse their scripts here.
        ProcessAndVerifyBatteryHelper(batteryInfo.Stages, new InputRectificationContainer(), out _);
        // Pushes the served stages above the entry that yielded the ServerBatteryStageInfo and
        // starts the first of them at once.
        batteryStageRunner.AddServerBattery(batteryInfo, serverBatteryStageInfo);
    }

    /// <summary>
    /// Drives one battery run. The stack holds one entry per battery being walked, with the
    /// innermost on top. When an entry's enumerator runs out it is popped, and the entry below
    /// continues from where it stopped.
    /// </summary>
    private class BatteryStageRunner
    {
        /// <summary>
        /// One level of the stack. The enumerator marks the position within that battery, and the
        /// map holds configurations applied while this level was on top, so they are dropped when
        /// the level is popped.
        /// </summary>
        private class BatteryStackEntry
        {
            public IEnumerator<BatteryStageInfo> BatteryStageEnumerator { get; }

            /// <summary>
            /// Keyed by each configuration's runtime type, so a later configuration of the same
            /// type on the same level replaces the earlier one.
            /// </summary>
            private readonly Dictionary<Type, IBatteryStageConfiguration> batteryStageConfigurationMap = new Dictionary<Type, IBatteryStageConfiguration>();
            
            public BatteryStackEntry(IEnumerator<BatteryStageInfo> batteryStageEnumerator)
            {
                BatteryStageEnumerator = batteryStageEnumerator;
            }

            public void ApplyConfiguration(IBatteryStageConfiguration batteryStageConfiguration)
            {
                batteryStageConfigurationMap[batteryStageConfiguration.GetType()] = batteryStageConfiguration;
            }
            
            public T GetConfiguration<T>() where T: class, IBatteryStageConfiguration
            {
                // Looks up typeof(T) exactly, so a configuration whose runtime type derives from T
                // is not found through T.
                if (batteryStageConfigurationMap.TryGetValue(typeof(T), out var batteryStageConfiguration))
                    return batteryStageConfiguration as T;
                return null;
            }
        }
        
        /// <summary>
        /// The stage most recently taken from an enumerator, including stages that were passed over
        /// or needed no screen.
        /// </summary>
        private BatteryStageInfo currentStage;
        
        private readonly Stack<BatteryStackEntry> batteryStack = new Stack<BatteryStackEntry>();
        private readonly GlobalRuntimeContext scriptContext;

        private MenuManager menuManager;
        
        /// <summary>
        /// Pushes the root entry over the given stages, prepended ones first, and sets the window
        /// mode once for the whole run.
        /// </summary>
        public BatteryStageRunner(IEnumerable<BatteryStageInfo> batteryStages, GlobalRuntimeContext scriptContext, MenuManager menuManager)
        {
            this.scriptContext = scriptContext;
            this.menuManager = menuManager;
            
            batteryStack.Push(new BatteryStackEntry(batteryStages.GetEnumerator()));
            
            // Exclusive fullscreen only when a WindowManager exists and the setting is on;
            // windowed otherwise, even when there is no WindowManager.
            if (WindowManager.Instance != null && BaseSettingsMenu.GetSettingBool("EnableFullscreenInBatteries"))
            {
                WindowManager.Instance.AllowFullscreen = true;
                Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
            }
            else
            {
                if (WindowManager.Instance != null) WindowManager.Instance.AllowFullscreen = false;
                Screen.fullScreenMode = FullScreenMode.Windowed;
            }
        }

        /// <summary>
        /// Pulls stages until one needs the user. Stages that need no screen recurse straight into
        /// the next call: those skipped by GetShouldRun, sub-battery pushes, configuration,
        /// progress and script stages, an already initialised pod, and unknown kinds. Screen stages
        /// and error breaks are handed to the MenuManager, and the method returns true. It returns
        /// false only once the stack is empty.
        /// </summary>
        public bool RunNextStage()
        {
            var currentReport = UserAdapter.currentReport;
            // The report and player data are saved on every call, including the final one that
            // finds the stack empty.
            currentReport?.SaveIfNecessary();

            PlayerData.Save();
            
            if (batteryStack.Count == 0)
            {
                return false;
            }
            
            // Returns before MoveNext, so no stage is consumed while the sound level warning
            // shows, and the next call picks up the same stage.
            if (SoundLevelDialog.ShouldShow)
            {
                menuManager.InitiateSoundLevelWarning();
                return true;
            }

            var batteryStackPeek = batteryStack.Peek();
            
            var batteryStageEnumerator = batteryStackPeek.BatteryStageEnumerator;
            
            // Only the top entry's enumerator moves, so outer batteries stay paused at the
            // sub-battery stage that pushed the current level.
            var hasMoved = batteryStageEnumerator.MoveNext();
            
            if (!hasMoved)
            {
                // This level is done. Popping it lets the level below resume, and an empty stack
                // makes the next call return false.
                batteryStack.Pop();
                return RunNextStage();
            }

            currentStage = batteryStageEnumerator.Current;
            
            // Stages whose condition is false are passed over without any change to the stack.
            if (!currentStage.GetShouldRun(scriptContext))
            {
                return RunNextStage();
            }
            
            switch (currentStage)
            {
                case SubBatteryStageInfo subBatteryItem:
                {
                    var success = subBatteryItem.GetBattery();
                    if (success == null)
                    {
                        menuManager.InitiateErrorBreak("Missing SubBattery: " + subBatteryItem.DisplayText, 6, false, true, scriptContext);
                        return true;
                    }
                    
                    // The sub-battery's stages run before the rest of this level, because its
                    // entry stays on top until its enumerator runs out.
                    batteryStack.Push(new BatteryStackEntry(success.Stages.GetEnumerator()));
                    return RunNextStage();
                }
                case ConditionalSubBatteryStageInfo conditionalSubBatteryItem:
                
                    // The try also covers the recursive RunNextStage below, so an exception thrown
                    // while starting a later stage is reported under this conditional stage's
                    // name.
                    try
                    {
                        // If this item was already pushed as a loop, restore its script context
                        var scriptRuntimeContext = batteryStack.Peek() is LoopedSubBatteryStackEntry loopedSubBatteryStackEntry ? loopedSubBatteryStackEntry.scriptRuntimeContext : conditionalSubBatteryItem.PrepareScriptContext(scriptContext);

                        // A false condition pushes nothing, and the call below continues with the
                        // next stage of the current level, or ends a loop (see below).
                        if (conditionalSubBatteryItem.ShouldRunBattery(scriptRuntimeContext))
                        {
                            var success = conditionalSubBatteryItem.GetBattery();
                            if (success == null)
                            {
                                menuManager.InitiateErrorBreak("Missing SubBattery: " + conditionalSubBatteryItem.DisplayText, 6, false, true, scriptContext);
                                return true;
                            }
                            
                            // A loop uses two entries. The first time, a
                            // LoopedSubBatteryStackEntry is pushed under the sub-battery entry,
                            // with a one-item enumerator that yields this same stage. When the
                            // sub-battery runs out and is popped, that enumerator yields this
                            // stage again, and the condition is re-evaluated with the saved
                            // context. If it is true, the enumerator is Reset so it can yield once
                            // more, and the sub-battery is pushed again. If it is false, nothing
                            // is pushed, the one-item enumerator ends, and the loop entry is
                            // popped.
                            if (conditionalSubBatteryItem.LoopBattery)
                            {
                                if (batteryStack.Peek() is LoopedSubBatteryStackEntry loopedSubBatteryStackEntry2)
                                {
                                    // The top entry can only be a loop entry when it yielded this
                                    // stage itself, so reaching here means another pass.
                                    loopedSubBatteryStackEntry2.BatteryStageEnumerator.Reset();
                                }
                                else
                                {
                                    batteryStack.Push(new LoopedSubBatteryStackEntry(conditionalSubBatteryItem, scriptRuntimeContext));
                                }
                            }
                            batteryStack.Push(new BatteryStackEntry(success.Stages.GetEnumerator()));
                        }
                        
                        return RunNextStage();
                    }
                    catch (ScriptRuntimeException ex)
                    {
                        menuManager.InitiateErrorBreak("Script Runtime Error: Battery stage \"" + conditionalSubBatteryItem.DisplayName + "\" failed with error: " + ex.Message + ".", 30, false, true, scriptContext);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                        if (e.InnerException != null)
                        {
                            Debug.LogError(e.InnerException);
                        }
                        menuManager.InitiateErrorBreak("Script Runtime Error: Battery stage \"" + conditionalSubBatteryItem.DisplayName + "\" failed with exception: " + e.Message + ".", 30, false, true, scriptContext);
                    }
                    
                    return true;
                // Pushes nothing and opens no screen. The served battery's stages arrive later
                // through RunServerBattery, and AbortServerBattery removes them.
                case ServerBatteryStageInfo serverBatteryStageInfo:
                    menuManager.serverBatteryStageInfo = serverBatteryStageInfo;
                    MenuManager.sendToServer = true;
                    MenuManager.usingServerBattery = true;
                    LogManager.serverTaskEnded = false;
                    return true;
                case LocalAssessmentStageInfo localAssessmentItem:
                {
                    var success = localAssessmentItem.AssessmentInfo;
                    if (success == null)
                    {
                        menuManager.InitiateErrorBreak("Missing Assessment: " + localAssessmentItem.DisplayText, 6, false, true, scriptContext);
                        return true;
                    }
                    else if (!success.HasLevelRegulation())
                    {
                        // An assessment without level regulation runs as a clone with a regulator
                        // added, and the stored AssessmentInfo is not changed.
                        success = CloneAndAddLevelRegulation(success);
                    }
                    RunAssessment(success);
                }
                    return true;
                case SharedAssessmentStageInfo sharedAssessmentItem:
                {
                    var success = sharedAssessmentItem.GetAssessment();
                    if (success == null)
                    {
                        menuManager.InitiateErrorBreak("Missing Assessment: " + sharedAssessmentItem.DisplayText, 6, false, true, scriptContext);
                        return true;
                    }
                    else if (!success.HasLevelRegulation())
                    {
                        success = CloneAndAddLevelRegulation(success);
                    }                    
                    RunAssessment(success);
                }
                    return true;
                // PL assessments get no level regulation check and no clone, unlike the assessment
                // cases above.
                case LocalPLAssessmentStageInfo localPLAssessmentItem:
                {
                    var success = localPLAssessmentItem.PLAssessmentInfo;
                    if (success == null)
                    {
                        menuManager.InitiateErrorBreak("Missing Assessment: " + localPLAssessmentItem.DisplayText, 6, false, true, scriptContext);
                        return true;
                    }
                    RunPLAssessment(success);
                }
                    return true;
                case BreakStageInfo breakStageInfo:
                    menuManager.InitiateBreak(breakStageInfo, scriptContext);
                    break;
                case InputStageInfo inputStageInfo:
                    menuManager.InitiateInput(inputStageInfo, scriptContext);
                    break;
                case ReportStageInfo reportStageInfo:
                    menuManager.InitiateReport(reportStageInfo, scriptContext);
                    break;
                // Configuration stages show nothing. Parameters are initialised from the script
                // context, the configuration is attached to the top level, and its outputs are
                // written back into the context before the run moves on.
                case ConfigurationStageInfo configurationStageInfo:
                    if (configurationStageInfo.BatteryStageConfiguration != null)
                    {
                        configurationStageInfo.BatteryStageConfiguration.InitializeParameters(scriptContext);
                        if (batteryStack.Count > 0)
                            batteryStack.Peek().ApplyConfiguration(configurationStageInfo.BatteryStageConfiguration);
                        configurationStageInfo.BatteryStageConfiguration.PopulateScriptContextOutputs(scriptContext);
                    }
                    return RunNextStage();
                // Uses the outer BatteryManager lookups, which go through the static runner and so
                // find the innermost configuration of that type. A blank or unknown key, or no
                // configuration at all, is only logged.
                case IncrementProgressStageInfo incrementProgressStageInfo:
                    if (HasConfiguration<ProgressConfigurationOptions>())
                    {
                        var key = GetConfiguration<ProgressConfigurationOptions>().CurProgressKey;
                        if (!string.IsNullOrWhiteSpace(key) && scriptContext.VariableExists(key))
                        {
                            var currentProgress = scriptContext.GetExistingValue<double>(key);
                            // The global named by CurProgressKey is read as a double and
                            // increased, so a value of 2 with IncrementBy 1 becomes 3.
                            var newProgress = currentProgress + incrementProgressStageInfo.IncrementBy;
                            scriptContext.SetExistingValue(key, newProgress);
                        }
                        else
                        {
                            Debug.LogError(incrementProgressStageInfo.DisplayName + ": Global variable \"" + key + "\" does not exist");
                        }
                    }
                    else
                    {
                        Debug.LogError(incrementProgressStageInfo.DisplayName + ": Attempting to increment progress when no progress configuration is present.");
                    }
                    return RunNextStage();
                case ScriptStageInfo scriptStageInfo:
                    try
                    {
                        // Runs the script against the shared context, then logs the stage with the
                        // time and the serialized context.
                        scriptStageInfo.Execute(scriptContext);
                        LogManager.LogControlled(scriptStageInfo, Time.time, scriptContext.Serialize());
                        // As in the conditional case, this recursive call sits inside the try, so
                        // a failure while starting a later stage shows an error break naming this
                        // script stage.
                        return RunNextStage();
                    }
                    catch (ScriptRuntimeException ex)
                    {
                        menuManager.InitiateErrorBreak("Script Runtime Error: Battery stage \"" + scriptStageInfo.DisplayName + "\" failed with error: " + ex.Message + ".", 30, false, true, scriptContext);
                    }
                    catch (Exception e)
                    {
                        menuManager.InitiateErrorBreak("Script Runtime Exception: Battery stage \"" + scriptStageInfo.DisplayName + "\" failed with error: " + e.Message + ".", 30, false, true, scriptContext);
                    }
                    break;
                case InstructionsStageInfo instructionsStageInfo:
                    menuManager.InitiateInstructions(instructionsStageInfo, scriptContext);
                    break;
                case SurveyStageInfo surveyStageInfo:
                    menuManager.InitiateSurvey(surveyStageInfo, scriptContext);
                    break;
                // As with assessments, an unregulated assessment is cloned with a regulator before
                // it is shown.
                case VisualizationStageInfo visualizationStageInfo:
                {
                    var success = visualizationStageInfo.AssessmentInfo;
                    if (success != null)
                    {
                        if (!success.HasLevelRegulation())
                        {
                            success = CloneAndAddLevelRegulation(success);
                        }
                        menuManager.InitiateVisualization(success, scriptContext);
                    }
                }
                return true;
                case MatrixReasoningStageInfo matrixReasoningStageInfo:
                    menuManager.InitiateMatrixReasoning(matrixReasoningStageInfo, scriptContext);
                    break;
                case DogsAndMonkeysStageInfo dogsAndMonkeysInfo:
                    menuManager.InitiateDogsAndMonkeys(dogsAndMonkeysInfo, scriptContext);
                    break;
                case CorsiBlocksStageInfo corsiBlocksInfo:
                    menuManager.InitiateCorsiBlocks(corsiBlocksInfo, scriptContext);
                    break;
                case TrailMakingBaseStageInfo trailMakingBaseStageInfo:
                    menuManager.InitiateTrailMakingTask(trailMakingBaseStageInfo, scriptContext);
                    break;
                case WordListBaseStageInfo wordListTaskBaseStageInfo:
                    menuManager.InitiateWordListTask(wordListTaskBaseStageInfo, scriptContext);
                    break;
                case QuestionBaseStageInfo questionTaskBaseStageInfo:
                    menuManager.InitiateQuestionTask(questionTaskBaseStageInfo, scriptContext);
                    break;
                case DrawingBaseStageInfo drawingTaskBaseStageInfo:
                    menuManager.InitiateDrawingTask(drawingTaskBaseStageInfo, scriptContext);
                    break;
                case AvdatStageInfo avdatStageInfo:
                    menuManager.InitiateAvdatTask(avdatStageInfo, scriptContext);
                    break;
                case ReadingSpeedStageInfo readingSpeedInfo:
                    menuManager.InitiateReadingSpeedTask(readingSpeedInfo, scriptContext);
                    break;
                case SpaceRaceTutorialStageInfo spaceRaceTutorialStageInfo:
                    menuManager.InitiateSpaceRaceTutorial(spaceRaceTutorialStageInfo, scriptContext);
                    break;
                case CancellationTaskStageInfo cancellationTaskStageInfo:
                    menuManager.InitiateCancellationTask(cancellationTaskStageInfo, scriptContext);
                    break;
                case LetterNumberStageInfo letterNumberItem:
                    menuManager.InitiateLetterNumberTask(letterNumberItem, scriptContext);
                    break;
                case FlankerStageInfo flankerStageInfo:
                    menuManager.InitiateFlankerTask(flankerStageInfo, scriptContext);
                    break;
                case NBackStageInfo nBackStageInfo:
                    menuManager.InitiateNBackTask(nBackStageInfo, scriptContext);
                    break;
                case RuleSwitchStageInfo ruleSwitchStageInfo:
                    menuManager.InitiateRuleSwitchTask(ruleSwitchStageInfo, scriptContext);
                    break;
                case PodInitializationStageInfo podInitializationStageInfo:
                {
                    // The initialisation screen is shown only while PodManager reports it is not
                    // initialised; otherwise the stage is passed over.
                    if (PodManager.Initialized)
                    {
                        return RunNextStage();
                    }
                    
                    menuManager.InitiatePodInitialization(podInitializationStageInfo, scriptContext);
                    break;
                }
                case PasatPlusStageInfo pasatPlusStageInfo:
                    menuManager.InitiatePasatPlusTask(pasatPlusStageInfo, scriptContext);
                    break;
                case PasatPlusTrainingStageInfo pasatPlusTrainingStageInfo:
                    menuManager.InitiatePasatPlusTraining(pasatPlusTrainingStageInfo, scriptContext);
                    break;
                case MagnitudeComparisonTaskStageInfo magnitudeComparisonTaskStageInfo:
                    menuManager.InitiateMagnitudeComparisonTask(magnitudeComparisonTaskStageInfo, scriptContext);
                    break;
                case NumberLineTaskStageInfo numberLineTaskStageInfo:
                    menuManager.InitiateNumberLineTask(numberLineTaskStageInfo, scriptContext);
                    break;
                case RunningSpanTaskStageInfo runningSpanTaskStageInfo:
                    menuManager.InitiateRunningSpanTask(runningSpanTaskStageInfo, scriptContext);
                    break;
                case NumericalStroopTaskStageInfo numericalStroopTaskStageInfo:
                    menuManager.InitiateNumericalStroopTask(numericalStroopTaskStageInfo, scriptContext);
                    break;
                case GaborContourTaskStageInfo gaborContourTaskStageInfo:
                    menuManager.InitiateGaborContourTask(gaborContourTaskStageInfo, scriptContext);
                    break;
                case GaborContourTutorialStageInfo gaborContourTutorialStageInfo:
                    menuManager.InitiateGaborContourTutorial(gaborContourTutorialStageInfo, scriptContext);
                    break;
                case ER40StageInfo er40StageInfo:
                    menuManager.InitiateER40Task(er40StageInfo, scriptContext);
                    break;
                case PodYesNoStageInfo podYesNoStageInfo:
                    menuManager.InitiatePodYesNoTask(podYesNoStageInfo, scriptContext);
                    break;
                case PodOpenIntervalStageInfo podOpenIntervalStageInfo:
                    menuManager.InitiatePodOpenIntervalTask(podOpenIntervalStageInfo, scriptContext);
                    break;
                case PodCustomSelectionStageInfo podCustomSelectionStageInfo:
                    menuManager.InitiatePodCustomSelectionTask(podCustomSelectionStageInfo, scriptContext);
                    break;
                case AmbientNoiseStageInfo ambientNoiseStageInfo:
                    menuManager.InitiateAmbientMonitoring(ambientNoiseStageInfo, scriptContext);
                    break;
                case KBStageInfo kbStageInfo:
                    menuManager.InitiateKnowledgeBuildersTask(kbStageInfo, scriptContext);
                    break;
                // Unknown stage kinds are logged and skipped, so a new stage type does nothing
                // until it has a case here.
                default:
                    Debug.LogError(string.Format("Unimplemented BatteryStageInfo Support: {0}",currentStage));
                    return RunNextStage();
            }
            
            // Reached by the screen stages that break out of the switch; the run then waits for
            // the next call to move on.
            return true;
        }
        
        /// <summary>
        /// Stack entry for an active loop. Its enumerator yields the conditional stage once per
        /// Reset, and the saved context lets every pass evaluate the loop condition against the
        /// same ScriptRuntimeContext rather than a new PrepareScriptContext.
        /// </summary>
        private class LoopedSubBatteryStackEntry : BatteryStackEntry
        {
            public ScriptRuntimeContext scriptRuntimeContext;
            
            public LoopedSubBatteryStackEntry(ConditionalSubBatteryStageInfo batteryStageInfo, ScriptRuntimeContext scriptRuntimeContext) 
                : base(new List<BatteryStageInfo> { batteryStageInfo }.GetEnumerator())
            {
                this.scriptRuntimeContext = scriptRuntimeContext;
            }
        }
        
        /// <summary>
        /// Clears fullscreen permission and pops the window state pushed by RunBattery. menuManager
        /// is then nulled, so a second Abort does not pop again. The stack is left as it is.
        /// </summary>
        public void Abort()
        {
            if (WindowManager.Instance != null) WindowManager.Instance.AllowFullscreen = false;
            if (menuManager != null) menuManager.PopWindowState();
            menuManager = null;
        }

        /// <summary>
        /// Pops one entry when there is one; an empty stack is left alone.
        /// </summary>
        public void PopSubBattery()
        {
            if (batteryStack.Count > 0)
                batteryStack.Pop();
        }

        public void AddServerBattery(BatteryInfo batteryInfo, ServerBatteryStageInfo serverBatteryStageInfo)
        {
            batteryStack.Push(new BatteryStackEntry(batteryInfo.Stages.GetEnumerator()));
            RunNextStage();
        }

        public void PopServerBattery()
        {
            if (batteryStack.Count > 0)
                batteryStack.Pop();
        }

        /// <summary>
        /// An assessment missing a required module gets an error break instead of starting.
        /// Otherwise the task starts, with the incoming transition hidden when the assessment's
        /// testing features ask for that.
        /// </summary>
        private void RunAssessment(AssessmentInfo assessment)
        {
            if (!assessment.GetHasRequiredModules())
            {
                menuManager.InitiateErrorBreak("Missing Module for assessment: " + assessment.Name, 30, false, true, scriptContext);
                return;
            }

            menuManager.InitiateTask(assessment, scriptContext, assessment.TestingFeatures.GetHideIncomingTransition());
        }
        
        private void RunPLAssessment(PLAssessmentInfo assessment)
        {
            menuManager.InitiatePLTask(assessment, scriptContext, assessment.PLTestingFeatures.GetHideIncomingTransition());
        }
        
        /// <summary>
        /// Stack enumeration runs from the top, so the search goes from the innermost battery
        /// outward.
        /// </summary>
        public bool HasConfiguration<T>() where T : class, IBatteryStageConfiguration
        {
            foreach (var batteryStackEntry in batteryStack)
            {
                if (batteryStackEntry.GetConfiguration<T>() != null)
                    return true;
            }
            return false;
        }

        public T GetConfiguration<T>() where T : class, IBatteryStageConfiguration
        {
            // The first match, found at the innermost level, wins. A sub-battery's configuration
            // therefore shadows an outer one of the same type until the sub-battery's entry is
            // popped.
            foreach (var batteryStackEntry in batteryStack)
            {
                var configuration = batteryStackEntry.GetConfiguration<T>();
                if (configuration != null)
                    return configuration;
            }
            return null;
        }
    }
}
