/*
 * Timing of one responder event: the start time and the time elapsed since then.
 */
using UnityEngine;

namespace GeneralTask.Response
{
    public class GeneralResponderOutput : IResponderOutput
    {
        public float startTime;
        public float elapsedTime;
    }
}
