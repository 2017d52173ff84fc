using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Mathematics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Vision
{
    [System.Serializable]
    public class LayeredLinearStaircaseInfo
    {
        public int correctToStepDown;
        public int wrongToStepUp;
        public bool largerParameterIsHarder;
        public float min;
        public float max;
        public float baseStepSize;
        public int initialStepUpCount;
        public int initialStepDownCount;
        public int finalStepUpCount;
        public int finalStepDownCount;
        public int initialReversals;
        /// <summary>
        /// int.MaxValue leaves the run with no reversal-based stop; maxTrialCount works the same
        /// way.
        /// </summary>
        public int finalReversals = int.MaxValue;
        public int maxTrialCount = int.MaxValue;
    }

    public class LayeredLinearStaircaseAlgorithm: AlgorithmBase
    {
        private enum StepDir { None, Up, Down }

        private readonly bool largerParamHarder;

        private readonly int initialStepUpCount;
        private readonly int initialStepDownCount;
        private readonly int finalStepUpCount;
        private readonly int finalStepDownCount;
        private readonly int initialReversals;
        private readonly int finalReversals;
        private readonly int maxTrialCount;

        private readonly int correctToStepDown;
        private readonly int wrongToStepUp;

        private int trialCount;

        private readonly float min;
        private readonly float max;

        private readonly float baseStepSize;

        private float current;

        private int correctSinceStep;
        private int wrongSinceStep;

        private int reversalCount;

        private readonly List<float> reversalValues = new();

        private StepDir previousStep = StepDir.None;

        /// <summary>
        /// Holds the last six values for the fallback threshold.
        /// </summary>
        private readonly RingBuffer<float> recentValues = new(6);

        // Encapsulated values allowing easy switch to flipped meaning
        private float StepDownLimit => largerParamHarder ? max : min;
        private float StepUpLimit => largerParamHarder ? min : max;
        /// <summary>
        /// Step counts are signed so that down always means harder: when larger is harder, a down
        /// step adds. Example: base 0.5 and a down count of 2 add 1.0.
        /// </summary>
        private int StepDown => largerParamHarder ? StepDownCount : -StepDownCount;
        private int StepUp => largerParamHarder ? -StepUpCount : StepUpCount;

        /// <summary>
        /// Counts switch from initial to final once initialReversals reversals have happened.
        /// </summary>
        private int StepDownCount => (reversalCount >= initialReversals) ? finalStepDownCount : initialStepDownCount;
        private int StepUpCount => (reversalCount >= initialReversals) ? finalStepUpCount : initialStepUpCount;
        /// <summary>
        /// Streaking can only read true before the initial reversals are used up.
        /// </summary>
        private bool Streaking { get => reversalCount < initialReversals && _isStreaking; set => _isStreaking = value; }

        private bool _isStreaking;
        
        public LayeredLinearStaircaseAlgorithm(LayeredLinearStaircaseInfo info)
        {
            correctToStepDown = info.correctToStepDown;
            wrongToStepUp = info.wrongToStepUp;
            
            this.min = info.min;
            this.max = info.max;
            
            this.baseStepSize = info.baseStepSize;
            
            this.largerParamHarder = info.largerParameterIsHarder;

            this.maxTrialCount = info.maxTrialCount;

            this.initialStepUpCount = info.initialStepUpCount;
            this.initialStepDownCount = info.initialStepDownCount;
            this.finalStepUpCount = info.finalStepUpCount;
            this.finalStepDownCount = info.finalStepDownCount;

            this.initialReversals = info.initialReversals;
            this.finalReversals = info.finalReversals;
        }

        public override void Initialize(IAlgorithmListener listener, IProgressListener progressListener = null)
        {
            base.Initialize(listener, progressListener);

            correctSinceStep = 0;
            wrongSinceStep = 0;
            trialCount = 0;
        }

        public override AlgorithmType AlgorithmType => AlgorithmType.LayeredLinearStaircase;
        public override string TypeName => "Layered Linear Staircase";

        public override void SetStartingParameterValue(float value)
        {
            current = value;
        }

        // This algorithm is a little different from the other staircases because it theoretically will converge to multiple test values.
        // It requires more reversals than the other staircases to get a good average for its threshold.
        // The early reversals are thrown away, so having reversals in early stages helps it get to the definitive reversals faster.

        /// <summary>
        /// The idea is that the algorithm needs x amount of reversals until the staircase starts collecting data.
        /// We shift the finalReversals by x, which accommodates the early reversals that the staircase does not take into account.
        /// </summary>
        /// <param name="correct">True for answer correct, false for answer incorrect</param>
        public override void SubmitResult(bool correct)
        {
            ++trialCount;

            float adjustment = 0;
            bool anyChange = false;
            
            if(correct)
            {
                wrongSinceStep = 0;

                // Have to evaluate this before stepping because this might step us.
                if(current == GetLimit(StepDir.Down))
                {
                    // We don't want to step more, just set us to it.
                    ExecuteCeilingStep(StepDir.Down);
                    adjustment = 0;
                    anyChange = true;
                }
                else if(++correctSinceStep >= correctToStepDown || Streaking)
                {
                    Streaking = true;
                    adjustment = ExecuteStep(StepDir.Down);
                    anyChange = true;
                }

                // Positive for correct, negative for wrong, and 0 right after a step.
                UpdateProgress?.Invoke(correctSinceStep);
            }
            else
            {
                correctSinceStep = 0;
                Streaking = false;

                // Have to evaluate this before stepping because this might step us.
                if(current == GetLimit(StepDir.Up))
                {
                    // We don't want to step more, just set us to it.
                    ExecuteCeilingStep(StepDir.Up);
                    adjustment = 0;
                    anyChange = true;
                }
                else if(++wrongSinceStep >= wrongToStepUp)
                {
                    adjustment = ExecuteStep(StepDir.Up);
                    anyChange = true;
                }

                UpdateProgress?.Invoke(-wrongSinceStep);
            }

            if(anyChange)
            {
                // Clamped into [min, max] whatever the step size.
                current = GeneralMath.Clamp(current + adjustment, min, max);

                recentValues.Push(current);

                adjustParameter(current);
            }
            else
            {
                recentValues.Push(current);

                noAdjustment();
            }
        }

        // This algorithm will stop early if the max trial count is exceeded.
        public override bool IsDone() => (reversalCount - initialReversals) >= finalReversals || trialCount >= maxTrialCount;

        /// <summary>
        /// Gets threshold numbers from reversal values or last 6 trial values. Yields -1 otherwise.
        /// </summary>
        /// <returns>Threshold or -1</returns>
        public override float GetThresholdEstimate()
        {
            // Mean of the reversals after the initial ones. With fewer than three, the mean of the
            // last six values; -1 when neither is available.
            if(reversalValues.Count >= 3)
                return reversalValues.Sum() / reversalValues.Count;
            else if(recentValues.Count == 6)
                return recentValues.Sum() / recentValues.Count;

            return -1;
        }

        private float GetLimit(StepDir dir)
        {
            switch(dir)
            {
                case StepDir.Up:
                    return StepUpLimit;
                case StepDir.Down:
                    return StepDownLimit;
                default:
                    Debug.LogError($"Unexpected StepDir: {dir}");
                    return 0;
            }
        }

        /// <summary>
        /// An answer pushing past a limit counts as a reversal, so a run held at a limit still
        /// moves toward IsDone.
        /// </summary>
        private void ExecuteCeilingStep(StepDir dir)
        {
            correctSinceStep = 0;
            wrongSinceStep = 0;

            ++reversalCount;

            if(reversalCount > initialReversals)
                reversalValues.Add(current);

            previousStep = dir;
        }

        private float ExecuteStep(StepDir dir)
        {
            correctSinceStep = 0;
            wrongSinceStep = 0;

            // The first step has no previous direction and is never a reversal.
            if(previousStep != dir && previousStep != StepDir.None)
            {
                ++reversalCount;

                if(reversalCount > initialReversals)
                    reversalValues.Add(current);
            }

            // previousStep stays None after an initial up step, so only a down step starts
            // direction tracking; up steps before it never count as reversals.
            if(previousStep != StepDir.None || dir == StepDir.Down)
                previousStep = dir;

            int step = 0;

            switch(dir)
            {
                case StepDir.Up:
                    step = StepUp;
                    break;
                case StepDir.Down:
                    step = StepDown;
                    break;
                default:
                    Debug.LogError($"Unrecognized StepDir: {dir}");
                    break;
            }

            // Example: base 0.5 with an up count of 3 and larger harder gives -1.5.
            return baseStepSize * step;
        }
    }
}
