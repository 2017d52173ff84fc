using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace RALNOFEN.Parameters.Algorithms.ModifiedHughsonWestlake
{
    /// <summary>
    /// The audiometric modified Hughson-Westlake rule, in steps of the controlled level (a higher step is
    /// softer): after a response the level goes down (10 dB: 2 steps of 5 dB), after no response it goes up
    /// (5 dB: 1 step). Threshold is the softest level that got at least the required number of responses,
    /// and at least half, of its ascending presentations (those reached by going up). The run also ends when
    /// the loudest level gets no response, or after its trials.
    /// A lapse is no response at a level well louder (by the lapse margin) than a level already heard; the
    /// task then checks the listener's engagement and may void that trial (LapseAbort).
    /// </summary>
    [PropertyChoiceTitle("Modified Hughson-Westlake", "ModifiedHughsonWestlake")]
    [PropertyChoiceInfo("The audiometric 10 dB down / 5 dB up rule; threshold at 2 of 3 ascending responses.")]
    [IntFieldDisplay("StepsDownOnResponse", "Steps Down After A Response", 2, 1, 100, "steps")]
    [IntFieldDisplay("StepsUpOnNoResponse", "Steps Up After No Response", 1, 1, 100, "steps")]
    [IntFieldDisplay("ResponsesForThreshold", "Ascending Responses For Threshold", 2, 1, 100, "responses")]
    [IntFieldDisplay("TrialLimit", "Maximum Trials", 40, 1, 10000, "trials")]
    [IntFieldDisplay("LapseMargin", "Lapse Margin", 2, 1, 100, "steps")]
    public class ModifiedHughsonWestlakeAlgorithm : BinaryOutcomeAlgorithm
    {
        private TrackState state = new TrackState();
        private TrackState beforeLastTrial;
        private int stepBeforeLastTrial;
        private bool lapsePending;
        private int lapsesVoided;
        private bool lastLapseVoidedByListener;

        [DisplayInputField("StepsDownOnResponse")]
        public int StepsDownOnResponse { get; set; }

        [DisplayInputField("StepsUpOnNoResponse")]
        public int StepsUpOnNoResponse { get; set; }

        [DisplayInputField("ResponsesForThreshold")]
        public int ResponsesForThreshold { get; set; }

        [DisplayInputField("TrialLimit")]
        public int TrialLimit { get; set; }

        [DisplayInputField("LapseMargin")]
        public int LapseMargin { get; set; }

        /// <summary>Whether the last trial was a lapse (no response well above a level heard).</summary>
        public bool HadLapse()
        {
            return lapsePending;
        }

        /// <summary>
        /// Voids the lapse trial: the track goes back to where it was before it, and that level is presented again.
        /// externallyCalled: the listener asked for it (else the engagement check timed out).
        /// </summary>
        public void LapseAbort(bool externallyCalled)
        {
            if (!lapsePending)
            {
                return;
            }

            lapsePending = false;
            state = beforeLastTrial;
            UncountTrial(false);
            MoveTo(stepBeforeLastTrial);
            lapsesVoided++;
            lastLapseVoidedByListener = externallyCalled;
        }

        public override bool IsDone()
        {
            return state.thresholdStep.HasValue || state.noResponseAtLimit || TrialsCompleted >= TrialLimit;
        }

        protected override void OnInitialize()
        {
            state = new TrackState();
            beforeLastTrial = null;
            lapsePending = false;
            lapsesVoided = 0;
            MoveTo(0);
        }

        protected override void OnTrialResult(bool correct)
        {
            beforeLastTrial = state.Clone();
            stepBeforeLastTrial = CurrentStep;
            lapsePending = false;

            int step = CurrentStep;
            if (state.ascending)
            {
                state.ascendingTrials[step] = state.ascendingTrials.TryGetValue(step, out int trials) ? trials + 1 : 1;
            }

            if (correct)
            {
                if (!state.softestHeard.HasValue || step > state.softestHeard.Value)
                {
                    state.softestHeard = step;
                }

                if (state.ascending)
                {
                    int hits = state.ascendingHits.TryGetValue(step, out int formerHits) ? formerHits + 1 : 1;
                    state.ascendingHits[step] = hits;
                    if (hits >= ResponsesForThreshold && 2 * hits >= state.ascendingTrials[step])
                    {
                        state.thresholdStep = step;
                        return;
                    }
                }

                state.ascending = false;
                MoveTo(step + StepsDownOnResponse);
            }
            else
            {
                lapsePending = state.softestHeard.HasValue && step <= state.softestHeard.Value - LapseMargin;
                state.ascending = true;
                state.noResponseAtLimit = MoveTo(step - StepsUpOnNoResponse) == step;
            }
        }

        protected override double GetThresholdStep()
        {
            if (state.thresholdStep.HasValue)
            {
                return state.thresholdStep.Value;
            }

            // No threshold reached: the softest level with an ascending response, else where the track stopped.
            return state.ascendingHits.Count > 0 ? state.ascendingHits.Keys.Max() : CurrentStep;
        }

        protected override void AddTrialMetaData(JsonObject metaData)
        {
            metaData.Add("Ascending", state.ascending);
            metaData.Add("LapsesVoided", lapsesVoided);
            if (lapsesVoided > 0)
            {
                metaData.Add("LastLapseVoidedByListener", lastLapseVoidedByListener);
            }
        }

        private class TrackState
        {
            public readonly Dictionary<int, int> ascendingTrials = new Dictionary<int, int>();
            public readonly Dictionary<int, int> ascendingHits = new Dictionary<int, int>();
            public bool ascending;
            public int? softestHeard;
            public int? thresholdStep;
            public bool noResponseAtLimit;

            public TrackState Clone()
            {
                TrackState copy = new TrackState
                {
                    ascending = ascending,
                    softestHeard = softestHeard,
                    thresholdStep = thresholdStep,
                    noResponseAtLimit = noResponseAtLimit
                };
                foreach (KeyValuePair<int, int> entry in ascendingTrials)
                {
                    copy.ascendingTrials.Add(entry.Key, entry.Value);
                }

                foreach (KeyValuePair<int, int> entry in ascendingHits)
                {
                    copy.ascendingHits.Add(entry.Key, entry.Value);
                }

                return copy;
            }
        }
    }
}
