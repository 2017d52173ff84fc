/*
 * Fixed durations for the stimulus phases as shared constants, plus a per-instance end time.
 */
using UnityEngine;

namespace GeneralTask.Timing
{
        public class GeneralStimulusTiming
        {
                public const float STIM_PREP_DURATION = 1.0f;
                public const float CUE_DURATION = 3.0f;
                public const float HIGHLIGHT_DURATION = 1.0f;
                public const float RESPONSE_DURATION = 30.0f;
                public float endTime;
        }
}
