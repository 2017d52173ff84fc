/*
 * Estimates a threshold step by repeated upward scans. OnInitialize starts the first scan at step
 * 0. Each outcome counts toward the current scan. A scan ends after MissesToEndScan misses in a
 * row, after ScanLength trials, or when the linked parameters can go no higher. The scan's
 * estimate is then stored, and the next scan starts RestartOffset steps below it. IsDone turns
 * true once ScanCount estimates exist, and the base class stops forwarding outcomes from then on.
 */
using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace RALNOFEN.Parameters.Algorithms.AdaptiveScan
{
    /// <summary>
    /// A series of scans: each scan steps up (harder) every trial from its start until a run of misses
    /// (or its length, or the parameters' bound) ends it; the scan's estimate is the step of its last correct
    /// answer, and the next scan starts a set offset easier than that. The threshold is the mean of the scans' estimates.
    /// </summary>
    [PropertyChoiceTitle("Adaptive Scan", "AdaptiveScan")]
    [PropertyChoiceInfo("Repeated scans from easy to hard, each starting below where the last one ended.")]
    [IntFieldDisplay("ScanCount", "Scans", 3, 1, 100, "scans")]
    [IntFieldDisplay("ScanLength", "Maximum Trials Per Scan", 12, 1, 1000, "trials")]
    [IntFieldDisplay("MissesToEndScan", "Misses In A Row To End A Scan", 2, 1, 100, "trials")]
    [IntFieldDisplay("StepSize", "Step Size", 1, 1, 1000, "steps")]
    [IntFieldDisplay("RestartOffset", "Restart Offset", 2, 0, 1000, "steps")]
    public class AdaptiveScanAlgorithm : BinaryOutcomeAlgorithm
    {
        /// <summary>
        /// Holds one estimate per finished scan. Its count doubles as the zero-based index of the
        /// scan under way.
        /// </summary>
        private readonly List<int> scanEstimates = new List<int>();
        private int scanStartStep;
        private int scanTrials;
        private int missRun;
        /// <summary>
        /// Stays null until the current scan gets its first correct answer.
        /// </summary>
        private int? lastCorrectStep;

        [DisplayInputField("ScanCount")]
        public int ScanCount { get; set; }

        [DisplayInputField("ScanLength")]
        public int ScanLength { get; set; }

        [DisplayInputField("MissesToEndScan")]
        public int MissesToEndScan { get; set; }

        [DisplayInputField("StepSize")]
        public int StepSize { get; set; }

        [DisplayInputField("RestartOffset")]
        public int RestartOffset { get; set; }

        public override bool IsDone()
        {
            return scanEstimates.Count >= ScanCount;
        }

        protected override void OnInitialize()
        {
            scanEstimates.Clear();
            StartScan(0);
        }

        private void StartScan(int startStep)
        {
            // MoveTo may stop short of the requested step (for example a negative restart the
            // parameters refuse). The start recorded is therefore the step actually reached.
            scanStartStep = MoveTo(startStep);
            scanTrials = 0;
            missRun = 0;
            lastCorrectStep = null;
        }

        protected override void OnTrialResult(bool correct)
        {
            scanTrials++;
            if (correct)
            {
                missRun = 0;
                // This is recorded before the step-up below, so it is the step that was answered
                // correctly.
                lastCorrectStep = CurrentStep;
            }
            else
            {
                missRun++;
            }

            bool scanOver = missRun >= MissesToEndScan || scanTrials >= ScanLength;
            if (!scanOver)
            {
                int fromStep = CurrentStep;
                // MoveTo returns the unchanged step only when no step between here and the target
                // is allowed, so the scan ends at the parameters' bound. A partial move upward
                // still continues the scan.
                scanOver = MoveTo(CurrentStep + StepSize) == fromStep;
            }

            if (scanOver)
            {
                // A scan with no correct answer estimates one StepSize below its start. Start 4
                // with StepSize 2 gives 2. A last correct step of 7 with RestartOffset 2 starts
                // the next scan at 5.
                int estimate = lastCorrectStep ?? scanStartStep - StepSize;
                scanEstimates.Add(estimate);
                if (scanEstimates.Count < ScanCount)
                {
                    // After the final scan no restart happens, so the step stays where that scan
                    // ended.
                    StartScan(estimate - RestartOffset);
                }
            }
        }

        protected override double GetThresholdStep()
        {
            // The mean may be fractional: estimates 7, 5 and 6 give 6. Before any scan ends, the
            // current step stands in.
            return scanEstimates.Count > 0 ? scanEstimates.Average() : CurrentStep;
        }

        protected override void AddTrialMetaData(JsonObject metaData)
        {
            metaData.Add("Scan", scanEstimates.Count);
            metaData.Add("ScanTrial", scanTrials);
        }
    }
}
