using System.Collections;
using UnityEngine;

namespace Vision
{
    /// <summary>
    /// The fixation interval before a stimulus: a blank wait of a set duration.
    /// </summary>
    public class FixationTask
    {
        public static FixationTask Control { get; } = new FixationTask();

        private float duration;

        public void SetDuration(float seconds)
        {
            duration = seconds;
        }

        public IEnumerator StartTask()
        {
            yield return new WaitForSeconds(duration);
        }
    }
}
