using System.Collections;
using UnityEngine;

namespace Vision
{
    /// <summary>
    /// Times a stimulus onset: a transition is requested at a time resolution, and waiting on it ends at that moment.
    /// </summary>
    public class TimingManager
    {
        public enum TimeResolution
        {
            NextFrame
        }

        public static TimingManager Control { get; } = new TimingManager();

        private TimeResolution? requested;

        public void RequestTransitionIn(TimeResolution resolution)
        {
            requested = resolution;
        }

        public IEnumerator Transition()
        {
            TimeResolution? resolution = requested;
            requested = null;
            switch (resolution)
            {
                case TimeResolution.NextFrame:
                    yield return null;
                    break;
                case null:
                    break;
                default:
                    Debug.LogError($"Unexpected TimeResolution: {resolution}");
                    break;
            }
        }
    }
}
