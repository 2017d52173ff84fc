/*
 * Runs a multi-stage left/right response task in which each trial shows a target or non-target
 * sprite on one side. For a target the correct press is the same side, and for a non-target it is
 * the opposite side. PrepareAssessment stores the parameters, opens the trial log and resets the
 * statistics, and FocusAcquired resets state and moves to the title stage. Play then builds a
 * randomized stimulus list for the current stage and starts the ITI/Display cycle that Update
 * drives. Each press or timeout logs the trial and updates statistics, and after the last trial
 * AdvanceStage repeats a failed practice stage, moves on, or writes the summary and shows results.
 */
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.UI.Panels;
using RALNOFEN.Utility;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using System.Collections.Generic;
using LightJson;
using System.Linq;
using Cognitive;
using Stimuli;
using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Users;
using System;

namespace Cognitive.DogsAndMonkeys
{
    public class DogsAndMonkeysEngine : ModePanel
    {
        /// <summary>
        /// Stages run in declaration order: IncrementStage steps through them with += 1 and stops
        /// at Done, so inserting a value changes both the sequence and which stages can be skipped.
        /// </summary>
        public enum Stage
        {
            None,
            Title,
            TargetPractice,
            Target,
            NonTargetPractice,
            NonTarget,
            MixedPractice,
            Mixed,
            Done
        }

        enum State
        {
            Uninitialized,
            Explanation,
            Display,
            ITI,
            Stats
        }

        /// <summary>
        /// The values double as element type indices for the sequence generator, so their order
        /// must match the count array passed to its base constructor: left target, right target,
        /// left non-target, right non-target.
        /// </summary>
        enum Stim
        {
            TargetLeft,
            TargetRight,
            NonTargetLeft,
            NonTargetRight,

            MAX
        }

        //Test task stats
        bool displayedIsTarget = true;
        /// <summary>
        /// The single* stats record only the Target and NonTarget stages. The rest record only the
        /// Mixed stage, split by stimulus type and by whether the type changed from the previous
        /// trial. Practice stages update none of them.
        /// </summary>
        readonly TrialStats totalStats = new TrialStats("total");
        readonly TrialStats singleTargetStats = new TrialStats("singleCongruent");
        readonly TrialStats singleNonTargetStats = new TrialStats("singleNonCongruent");
        readonly TrialStats targetStats = new TrialStats("congruent");
        readonly TrialStats nonTargetStats = new TrialStats("incongruent");
        readonly TrialStats switchStats = new TrialStats("switch");
        readonly TrialStats nonSwitchStats = new TrialStats("nonSwitch");

        readonly Color shown = new Color(1, 1, 1, 1);
        readonly Color hidden = new Color(1, 1, 1, 0);

        const float MIN_ITI = 1f;
        /// <summary>
        /// With VARIABLE_ITI at 0 the inter-trial interval is always MIN_ITI, one second.
        /// </summary>
        const float VARIABLE_ITI = 0f;
        const float TIME_OUT = 15f;
        /// <summary>
        /// Countdown shared by Display (the response window) and ITI; Update decrements it and
        /// SetState reloads it on entering either state.
        /// </summary>
        float stateTimeRemaining;
        bool rightDisplayed;
        int trialNum;
        /// <summary>
        /// Correct presses in the current run of the stage; AdvanceStage compares it to the
        /// practice pass threshold and Play resets it.
        /// </summary>
        int currentStageNumHits;
        double assessmentStartTime;
        double stimPresentationTime;
        bool lastCorrect;
        GeneralPartLog trialLog;
        DogsAndMonkeysStageInfo stageInfo;
        GlobalRuntimeContext scriptContext;

        /// <summary>
        /// Orders a fixed count of each Stim so that runs of same-side or same-type stimuli stay
        /// short, loosening the limits on each retry.
        /// </summary>
        private class DogsAndMonkeysSequenceGenerator : ElementTypeSequenceGenerator
        {
            readonly int totalTrialCount;

            readonly bool enforceTypeCondition;
            int maxSameType = 3;

            readonly bool enforceSideCondition;
            int maxSameSide = 3;

            public DogsAndMonkeysSequenceGenerator(int countPerStim) : this(countPerStim, countPerStim, countPerStim, countPerStim)
            {
            }

            public DogsAndMonkeysSequenceGenerator(int targetCountEachSide, int nonTargetCountEachSide) : this(targetCountEachSide, targetCountEachSide, nonTargetCountEachSide, nonTargetCountEachSide)
            {
            }

            public DogsAndMonkeysSequenceGenerator(int targetLeftCount, int targetRightCount, int nonTargetLeftCount, int nonTargetRightCount)
                : base(new[] { targetLeftCount, targetRightCount, nonTargetLeftCount, nonTargetRightCount })
            {
                // A limit applies only when both of its categories occur. For example, counts
                // (3,3,0,0) give only targets, so the type limit is off while the side limit stays
                // on.
                enforceTypeCondition = targetLeftCount + targetRightCount > 0 && nonTargetLeftCount + nonTargetRightCount > 0;
                enforceSideCondition = targetLeftCount + nonTargetLeftCount > 0 && targetRightCount + nonTargetRightCount > 0;
                totalTrialCount = targetLeftCount + targetRightCount + nonTargetLeftCount + nonTargetRightCount;
            }

            /// <summary>
            /// Attempts 0 to 3 loosen the run limits to 3, 4, 6 and then the total trial count,
            /// which no run can exceed. From attempt 4 on it returns false without base setup.
            /// </summary>
            protected override bool InitializeAttempt(int attemptNumber)
            {
                switch (attemptNumber)
                {
                    case 0: maxSameSide = 3; maxSameType = 3; break;
                    case 1: maxSameSide = 4; maxSameType = 4; break;
                    case 2: maxSameSide = 6; maxSameType = 6; break;
                    case 3: maxSameSide = totalTrialCount; maxSameType = totalTrialCount; break;
                    default: return false;
                }

                base.InitializeAttempt(attemptNumber);
                return true;
            }

            /// <summary>
            /// Rejects a candidate (returns false) when the last max entries all share its side or
            /// all share its type, since accepting it would make a run of max+1. Example: with
            /// maxSameSide 3 and the sequence ending TargetLeft, NonTargetLeft, TargetLeft, a
            /// NonTargetLeft candidate is rejected, while NonTargetRight passes both tests.
            /// </summary>
            protected override bool TestElement(int elementType)
            {
                Stim a = (Stim)elementType;
                bool test = false;

                int lastIndex = CurrentSequence.Count;

                //Test for consecutive trials with the same side condition
                if (enforceSideCondition && lastIndex >= maxSameSide)
                {
                    test = true;
                    for (int i = 1; i <= maxSameSide; ++i)
                    {
                        Stim b = (Stim)CurrentSequence[lastIndex - i];
                        if (!StimMatchesSide(a, b))
                        {
                            test = false;
                            break;
                        }
                    }
                }

                //Test for consecutive trials of the same type
                if (!test && enforceTypeCondition && lastIndex >= maxSameType)
                {
                    // Checked only when the side test has not already rejected, since one matching
                    // run is enough to reject.
                    test = true;
                    for (int i = 1; i <= maxSameType; ++i)
                    {
                        Stim b = (Stim)CurrentSequence[lastIndex - i];
                        if (!StimMatchesType(a, b))
                        {
                            test = false;
                            break;
                        }
                    }
                }

                return !test;
            }

            /// <summary>
            /// A null result from GenerateFullList yields an empty list rather than null.
            /// </summary>
            public List<Stim> GenerateStimList()
            {
                return GenerateFullList()?.Cast<Stim>().ToList() ?? new List<Stim>();
            }
        }

        [Header("Engine References")]
        [SerializeField]
        DogsAndMonkeysStats statsPanel;

        [Header("UI Elements")]
        [SerializeField]
        GameObject trialRoot;
        [SerializeField]
        Button leftButton;
        [SerializeField]
        Button rightButton;
        [SerializeField]
        Image leftImage;
        [SerializeField]
        Image rightImage;
        [SerializeField]
        Image positiveFeedback;
        [SerializeField]
        Image negativeFeedback;

        [SerializeField]
        Sprite nonTargetSprite;
        [SerializeField]
        Sprite targetSprite;

        /// <summary>
        /// Stimulus order for the current stage, indexed by trialNum; Play replaces it at each
        /// stage start.
        /// </summary>
        List<Stim> stim = new List<Stim>();

        State currentState = State.Uninitialized;
        Stage currentStage = Stage.None;

        /// <summary>
        /// Both buttons route to Input, which ignores presses outside the Display state.
        /// </summary>
        void Awake()
        {
            leftButton.onClick.AddListener(() => Input(false));
            rightButton.onClick.AddListener(() => Input(true));
        }

        /// <summary>
        /// A Display that runs out without a press becomes a timeout, and an ITI that runs out
        /// shows the next stimulus.
        /// </summary>
        void Update()
        {
            switch (currentState)
            {
                case State.Display:
                    stateTimeRemaining -= Time.deltaTime;
                    if (stateTimeRemaining <= 0)
                    {
                        TimeOut();
                    }
                    break;
                case State.ITI:
                    stateTimeRemaining -= Time.deltaTime;
                    if (stateTimeRemaining <= 0)
                    {
                        SetState(State.Display);
                    }
                    break;
                case State.Uninitialized:
                case State.Explanation:
                case State.Stats:
                    break;
                default:
                    Debug.LogError($"Unsupported state: {currentState}");
                    break;
            }
        }

        /// <summary>
        /// Starts from Stage.None, and AdvanceStage moves straight to Title and shows its
        /// instructions without reading stageInfo. Later stages need PrepareAssessment to have run.
        /// Statistics are reset only in PrepareAssessment, not here.
        /// </summary>
        public override void FocusAcquired()
        {
            assessmentStartTime = Epoch.Time;

            // Default sprites per side; entering Display replaces the sprite of whichever image is
            // shown.
            leftImage.sprite = nonTargetSprite;
            rightImage.sprite = targetSprite;

            stim.Clear();
            currentState = State.Uninitialized;
            currentStage = Stage.None;

            AdvanceStage();
        }

        /// <summary>
        /// Clears the log and script context, so PrepareAssessment must run again before trials can
        /// be logged.
        /// </summary>
        public override void FocusLost()
        {
            stim.Clear();
            currentState = State.Uninitialized;
            currentStage = Stage.None;

            scriptContext = null;
            trialLog = null;
        }

        public void PrepareAssessment(DogsAndMonkeysStageInfo dogsAndMonkeysStageInfo, GlobalRuntimeContext runtimeContext)
        {
            dogsAndMonkeysStageInfo.InitializeParameters(runtimeContext);
            scriptContext = runtimeContext;

            stageInfo = dogsAndMonkeysStageInfo;
            // Caps the pass threshold at the practice trial count so a practice stage can be
            // passed. For example, a threshold of 10 with 3 rounds per side becomes 6.
            stageInfo.NumPracticeMinCorrect = Math.Min(stageInfo.NumPracticeMinCorrect, stageInfo.NumPracticeRoundsEachSide * 2);

            int mixedPracticeTrialSum = stageInfo.NumMixedPracticeLeftTargetRounds + stageInfo.NumMixedPracticeRightTargetRounds + stageInfo.NumMixedPracticeLeftNonTargetRounds + stageInfo.NumMixedPracticeRightNonTargetRounds;
            // Same cap for mixed practice, measured against the sum of its four counts.
            stageInfo.NumMixedPracticeMinCorrect = Math.Min(stageInfo.NumMixedPracticeMinCorrect, mixedPracticeTrialSum);

            // The AlternateTaskName field is also written into the final summary in SetState.
            trialLog = LogManager.CreateGeneralLog("DogsAndMonkeys", stageInfo.Serialize(), runtimeContext.Serialize(), new JsonObject
            {
                { "AlternateTaskName", "Countermanding" }
            });

            totalStats.Reset();
            singleTargetStats.Reset();
            singleNonTargetStats.Reset();
            targetStats.Reset();
            nonTargetStats.Reset();
            switchStats.Reset();
            nonSwitchStats.Reset();
        }

        /// <summary>
        /// Called when a stage's trial list is exhausted, and from FocusAcquired and Play for the
        /// title. A practice stage advances only if enough presses were correct. Otherwise the
        /// stage is unchanged, its instructions show again and the next Play rebuilds a fresh list.
        /// Other stages always advance.
        /// </summary>
        void AdvanceStage()
        {
            bool advance = true;
            switch (currentStage)
            {
                case Stage.TargetPractice:
                    advance = currentStageNumHits >= stageInfo.NumPracticeMinCorrect;
                    break;
                case Stage.NonTargetPractice:
                    advance = currentStageNumHits >= stageInfo.NumPracticeMinCorrect;
                    break;
                case Stage.MixedPractice:
                    advance = currentStageNumHits >= stageInfo.NumMixedPracticeMinCorrect;
                    break;
            }

            if (advance)
            {
                IncrementStage();
            }

            // Done goes to the stats summary instead of instructions.
            if (currentStage != Stage.Done)
            {
                SetState(State.Explanation);
            }
            else
            {
                SetState(State.Stats);
            }
        }

        //Set the current stage to the next non-skipped stage
        void IncrementStage()
        {
            // Skips any trial stage whose configured counts are zero; Title and Done have no
            // counts and end the loop through the default case. Example: with
            // NumPracticeRoundsEachSide 0, Title jumps to Target and Target jumps to NonTarget.
            while (currentStage < Stage.Done)
            {
                currentStage += 1;

                switch (currentStage)
                {
                    case Stage.TargetPractice:
                    case Stage.NonTargetPractice:
                        if (stageInfo.NumPracticeRoundsEachSide > 0)
                            return;
                        break;
                    case Stage.Target:
                    case Stage.NonTarget:
                        if (stageInfo.NumTrainingRoundsEachSide > 0)
                            return;
                        break;
                    case Stage.MixedPractice:
                        if (stageInfo.NumMixedPracticeLeftTargetRounds + stageInfo.NumMixedPracticeRightTargetRounds + stageInfo.NumMixedPracticeLeftNonTargetRounds + stageInfo.NumMixedPracticeRightNonTargetRounds > 0)
                            return;
                        break;
                    case Stage.Mixed:
                        if (stageInfo.NumMixedLeftTargetRounds + stageInfo.NumMixedRightTargetRounds + stageInfo.NumMixedLeftNonTargetRounds + stageInfo.NumMixedRightNonTargetRounds > 0)
                            return;
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// choicePosition is 0 for right, 1 for left and -1 for a timeout, matching the calls in
        /// Input and TimeOut. It must run before trialNum is incremented, since the trial number
        /// and switch flag refer to the current trial. Target trials are labelled Congruent.
        /// </summary>
        void LogTrial(int choicePosition, bool correct)
        {
            double now = Epoch.Time;

            string response = choicePosition == 0 ? "Right" : choicePosition == 1 ? "Left" : "None";

            trialLog.LogJsonObject(new JsonObject
            {
                {"stage", currentStage.ToString() },
                {"trial", trialNum },
                {"problem_type", displayedIsTarget ? "Congruent" : "Incongruent" },
                {"stim_pos", rightDisplayed ? "Right" : "Left" },
                {"response_pos", response },
                {"is_correct", correct },
                {"timed_out", choicePosition == -1 },
                {"is_switch_trial", IsCurrentTrialSwitch() },
                {"presentation_time", stimPresentationTime },
                {"response_time", now },
                {"reaction_time", now - stimPresentationTime }
            });
        }

        /// <summary>
        /// A timeout counts as an incorrect trial. It is logged with no response and recorded as
        /// no-response in the scored stages. It sets lastCorrect false, so practice shows negative
        /// feedback, and it does not add to currentStageNumHits.
        /// </summary>
        void TimeOut()
        {
            LogTrial(-1, false);

            if (currentStage == Stage.Target)
            {
                singleTargetStats.NoResponse();
            }
            else if (currentStage == Stage.NonTarget)
            {
                singleNonTargetStats.NoResponse();
            }
            else if (currentStage == Stage.Mixed)
            {
                totalStats.NoResponse();

                if (displayedIsTarget)
                {
                    targetStats.NoResponse();
                }
                else
                {
                    nonTargetStats.NoResponse();
                }

                if (IsCurrentTrialSwitch())
                {
                    switchStats.NoResponse();
                }
                else
                {
                    nonSwitchStats.NoResponse();
                }
            }

            // Incremented only after logging and stats, which read stim[trialNum] through
            // IsCurrentTrialSwitch.
            trialNum += 1;
            lastCorrect = false;

            if (trialNum >= stim.Count)
            {
                AdvanceStage();
            }
            else
            {
                SetState(State.ITI);
            }
        }

        /// <summary>
        /// On entering any state but Display, both images are hidden; the trial UI is active only
        /// during Display.
        /// </summary>
        void SetState(State newState)
        {
            if (newState != State.Display)
            {
                leftImage.color = hidden;
                rightImage.color = hidden;
            }

            trialRoot.SetActive(newState == State.Display);

            // Feedback shows only in practice stages, on entering ITI after at least one trial.
            // The ITI that Play starts has trialNum 0 and shows none, and the last trial of a
            // stage leads to Explanation or Stats, so its feedback is not shown.
            positiveFeedback.gameObject.SetActive((currentStage == Stage.MixedPractice || currentStage == Stage.NonTargetPractice || currentStage == Stage.TargetPractice) && (lastCorrect && trialNum > 0 && newState == State.ITI));
            negativeFeedback.gameObject.SetActive((currentStage == Stage.MixedPractice || currentStage == Stage.NonTargetPractice || currentStage == Stage.TargetPractice) && (!lastCorrect && trialNum > 0 && newState == State.ITI));

            currentState = newState;
            switch (currentState)
            {
                case State.Explanation:
                    statsPanel.DisplayInstructions(currentStage);
                    break;
                case State.Stats:

                    // The summary gathers every stats object plus the parameters and is written to
                    // the battery log, stamped with the start time from FocusAcquired.
                    JsonObject statsSummary = new JsonObject { { "AlternateTaskName", "Countermanding" } };

                    singleTargetStats.AddSummary(statsSummary);
                    singleNonTargetStats.AddSummary(statsSummary);
                    totalStats.AddSummary(statsSummary);
                    targetStats.AddSummary(statsSummary);
                    nonTargetStats.AddSummary(statsSummary);
                    switchStats.AddSummary(statsSummary);
                    nonSwitchStats.AddSummary(statsSummary);
                    statsSummary.Add("Parameters", stageInfo.Serialize());

                    LogManager.GetBatteryLog().LogJsonObject("DogsAndMonkeys", assessmentStartTime, statsSummary);

                    if (stageInfo.ShowEndingScore)
                    {
                        // The shown score uses only the Mixed-stage target and non-target figures.
                        statsPanel.DisplayStats(targetStats.HitAccuracy, nonTargetStats.HitAccuracy, targetStats.HitAverageReactionTime, nonTargetStats.HitAverageReactionTime);
                    }
                    else
                    {
                        statsPanel.DisplayEnd();
                    }

                    break;
                case State.Display:
                    // Side and type come from the list entry for trialNum; Input and TimeOut judge
                    // the response from these two fields.
                    rightDisplayed = StimIsRight(stim[trialNum]);
                    displayedIsTarget = StimIsTarget(stim[trialNum]);

                    Image displayedImage = rightDisplayed ? rightImage : leftImage;
                    Image hiddenImage = rightDisplayed ? leftImage : rightImage;

                    displayedImage.sprite = displayedIsTarget ? targetSprite : nonTargetSprite;
                    displayedImage.color = shown;
                    hiddenImage.color = hidden;

                    // Starts the 15 second response window.
                    stateTimeRemaining = TIME_OUT;

                    stimPresentationTime = Epoch.Time;

                    break;
                case State.ITI:
                    stateTimeRemaining = MIN_ITI + (UnityEngine.Random.value * VARIABLE_ITI);
                    rightImage.color = hidden;
                    leftImage.color = hidden;
                    break;
                default:
                    Debug.LogError($"Unsupported state: {currentState}");
                    break;
            }
        }

        /// <summary>
        /// None and Title only advance to the next stage's instructions. Trial stages build a new
        /// randomized list and open with an ITI, and Done saves player data and advances the
        /// battery. Resetting trialNum and currentStageNumHits here lets a failed practice stage
        /// replay from scratch.
        /// </summary>
        public void Play()
        {
            trialNum = 0;
            currentStageNumHits = 0;

            switch (currentStage)
            {
                case Stage.None:
                case Stage.Title:
                    AdvanceStage();
                    return;
                case Stage.TargetPractice:
                    // Target-only stages pass (n, 0), giving n targets on each side; the
                    // non-target stages below pass (0, n).
                    stim = new DogsAndMonkeysSequenceGenerator(stageInfo.NumPracticeRoundsEachSide, 0).GenerateStimList();
                    break;
                case Stage.Target:
                    stim = new DogsAndMonkeysSequenceGenerator(stageInfo.NumTrainingRoundsEachSide, 0).GenerateStimList();
                    break;
                case Stage.NonTargetPractice:
                    stim = new DogsAndMonkeysSequenceGenerator(0, stageInfo.NumPracticeRoundsEachSide).GenerateStimList();
                    break;
                case Stage.NonTarget:
                    stim = new DogsAndMonkeysSequenceGenerator(0, stageInfo.NumTrainingRoundsEachSide).GenerateStimList();
                    break;
                case Stage.MixedPractice:
                    stim = new DogsAndMonkeysSequenceGenerator(stageInfo.NumMixedPracticeLeftTargetRounds, stageInfo.NumMixedPracticeRightTargetRounds, stageInfo.NumMixedPracticeLeftNonTargetRounds, stageInfo.NumMixedPracticeRightNonTargetRounds).GenerateStimList();
                    break;
                case Stage.Mixed:
                    stim = new DogsAndMonkeysSequenceGenerator(stageInfo.NumMixedLeftTargetRounds, stageInfo.NumMixedRightTargetRounds, stageInfo.NumMixedLeftNonTargetRounds, stageInfo.NumMixedRightNonTargetRounds).GenerateStimList();
                    break;
                case Stage.Done:
                    PlayerData.Save();
                    BatteryManager.AdvanceBatteryStage();
                    return;
                default:
                    Debug.LogError($"Unsupported Stage: {currentStage}");
                    break;
            }

            SetState(State.ITI);
        }

        /// <summary>
        /// Presses outside Display are dropped, and the state leaves Display right after a press,
        /// so each stimulus accepts one press.
        /// </summary>
        void Input(bool rightPressed)
        {
            if (currentState != State.Display)
            {
                return;
            }

            double reactionTime = Epoch.Time - stimPresentationTime;

            // Example: a non-target on the left (rightDisplayed false) with right pressed gives
            // rightPressed == rightDisplayed as false, which equals displayedIsTarget false, so
            // the press is correct.
            bool correct = displayedIsTarget == (rightPressed == rightDisplayed);
            if (correct)
            {
                // Hits count in every stage, including practice, where they decide whether the
                // stage is passed.
                ++currentStageNumHits;
            }

            LogTrial(rightPressed ? 0 : 1, correct);

            if (currentStage == Stage.Target)
            {
                if (correct)
                {
                    singleTargetStats.Hit(reactionTime);
                }
                else
                {
                    singleTargetStats.Miss(reactionTime);
                }
            }
            else if (currentStage == Stage.NonTarget)
            {
                if (correct)
                {
                    singleNonTargetStats.Hit(reactionTime);
                }
                else
                {
                    singleNonTargetStats.Miss(reactionTime);
                }
            }
            else if (currentStage == Stage.Mixed)
            {
                if (correct)
                {
                    totalStats.Hit(reactionTime);
                    if (displayedIsTarget)
                    {
                        targetStats.Hit(reactionTime);
                    }
                    else
                    {
                        nonTargetStats.Hit(reactionTime);
                    }

                    if (IsCurrentTrialSwitch())
                    {
                        switchStats.Hit(reactionTime);
                    }
                    else
                    {
                        nonSwitchStats.Hit(reactionTime);
                    }
                }
                else
                {
                    totalStats.Miss(reactionTime);

                    if (displayedIsTarget)
                    {
                        targetStats.Miss(reactionTime);
                    }
                    else
                    {
                        nonTargetStats.Miss(reactionTime);
                    }

                    if (IsCurrentTrialSwitch())
                    {
                        switchStats.Miss(reactionTime);
                    }
                    else
                    {
                        nonSwitchStats.Miss(reactionTime);
                    }
                }
            }

            // Same order as in TimeOut: the logging and stats above read the current trial before
            // trialNum moves on.
            trialNum += 1;
            lastCorrect = correct;

            if (trialNum >= stim.Count)
            {
                AdvanceStage();
            }
            else
            {
                SetState(State.ITI);
            }
        }

        static bool StimMatchesSide(Stim a, Stim b)
        {
            return StimIsRight(a) == StimIsRight(b);
        }

        static bool StimMatchesType(Stim a, Stim b)
        {
            return StimIsTarget(a) == StimIsTarget(b);
        }

        /// <summary>
        /// Each Stim value combines a type and a side; these helpers read them for the generator
        /// and the display.
        /// </summary>
        static bool StimIsTarget(Stim a)
        {
            return a == Stim.TargetLeft || a == Stim.TargetRight;
        }

        static bool StimIsRight(Stim a)
        {
            return a == Stim.TargetRight || a == Stim.NonTargetRight;
        }

        /// <summary>
        /// Only mixed stages have switch trials. The first trial counts as a switch, and later ones
        /// are switches when their type differs from the previous trial's, e.g. TargetRight after
        /// NonTargetLeft.
        /// </summary>
        bool IsCurrentTrialSwitch()
        {
            return (currentStage == Stage.MixedPractice || currentStage == Stage.Mixed) && (trialNum <= 0 || !StimMatchesType(stim[trialNum], stim[trialNum - 1]));
        }
    }
}
