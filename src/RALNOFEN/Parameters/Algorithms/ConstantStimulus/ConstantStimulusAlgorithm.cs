/*
 * Runs the method of constant stimuli. OnInitialize builds a shuffled list with Repetitions
 * entries per level and moves to the first entry's step. Each outcome is tallied under the level
 * of the trial just run, and then the step moves to the next entry. IsDone turns true once every
 * entry has had a trial. At the end, the per-level accuracies feed the Spearman-Kärber estimate
 * from the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LightJson;
using RALNOFEN.Extensions;
using RALNOFEN.Mathematics;

namespace RALNOFEN.Parameters.Algorithms.ConstantStimulus
{
    /// <summary>
    /// The method of constant stimuli: each level (steps 0, StepSize, 2 * StepSize, ...) is presented a set
    /// number of times, in random order. The threshold is the Spearman-Kärber estimate from the
    /// chance-corrected accuracy at each level.
    /// </summary>
    [PropertyChoiceTitle("Constant Stimulus", "ConstantStimulus")]
    [PropertyChoiceInfo("Presents each level a set number of times in random order.")]
    [IntFieldDisplay("LevelCount", "Number Of Levels", 5, 1, 1000, "levels")]
    [IntFieldDisplay("StepSize", "Steps Between Levels", 1, 1, 1000, "steps")]
    [IntFieldDisplay("Repetitions", "Presentations Per Level", 10, 1, 1000, "trials")]
    public class ConstantStimulusAlgorithm : BinaryOutcomeAlgorithm
    {
        /// <summary>
        /// With LevelCount 3 and Repetitions 2, this holds six entries: two each of levels 0, 1 and
        /// 2, in shuffled order.
        /// </summary>
        private readonly List<int> levelOrder = new List<int>();
        private int[] correctAtLevel = new int[0];
        private int[] trialsAtLevel = new int[0];

        [DisplayInputField("LevelCount")]
        public int LevelCount { get; set; }

        [DisplayInputField("StepSize")]
        public int StepSize { get; set; }

        [DisplayInputField("Repetitions")]
        public int Repetitions { get; set; }

        public override bool IsDone()
        {
            return TrialsCompleted >= levelOrder.Count;
        }

        protected override void OnInitialize()
        {
            levelOrder.Clear();
            for (int level = 0; level < LevelCount; level++)
            {
                levelOrder.AddRange(Enumerable.Repeat(level, Repetitions));
            }

            // The shuffle is seeded from CustomRandom.Next, so the order follows that generator.
            levelOrder.Shuffle(new Random(CustomRandom.Next()));
            correctAtLevel = new int[LevelCount];
            trialsAtLevel = new int[LevelCount];
            // An empty list (LevelCount or Repetitions 0) leaves the step at 0, and IsDone is true
            // at once.
            MoveTo(levelOrder.Count > 0 ? levelOrder[0] * StepSize : 0);
        }

        protected override void OnTrialResult(bool correct)
        {
            // The base class has already counted this trial, so TrialsCompleted - 1 is its index
            // in the list.
            int level = levelOrder[TrialsCompleted - 1];
            trialsAtLevel[level]++;
            if (correct)
            {
                correctAtLevel[level]++;
            }

            if (TrialsCompleted < levelOrder.Count)
            {
                // This sets up the next trial's level. After the last trial the step stays where
                // it is.
                MoveTo(levelOrder[TrialsCompleted] * StepSize);
            }
        }

        protected override double GetThresholdStep()
        {
            // A level never presented counts as GuessRate, which corrects to 0. For example,
            // StepSize 2, guess rate 0.5 and proportions 1, 0.9, 0.5 correct to 1, 0.8, 0. Their
            // sum is 1.8, giving 2 * (1.8 - 0.5) = 2.6.
            return SpearmanKarberStep(
                Enumerable.Range(0, LevelCount).Select(i => trialsAtLevel[i] > 0 ? (double)correctAtLevel[i] / trialsAtLevel[i] : GuessRate),
                GuessRate,
                StepSize);
        }

        protected override void AddTrialMetaData(JsonObject metaData)
        {
            // This is the level of the upcoming trial, and it is omitted once every trial is done.
            if (TrialsCompleted < levelOrder.Count)
            {
                metaData.Add("Level", levelOrder[TrialsCompleted]);
            }
        }
    }
}
