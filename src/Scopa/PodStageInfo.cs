/*
 * Maps each PodStage value to the label shown in editors.
 */
namespace Stimuli.Pod
{
    using UnityEngine;

    public static class PodStageExtensions
    {
        public static string ToDisplayName(this PodStage podStage)
        {
            switch (podStage)
            {
                case PodStage.Initialize:
                    return "Initialize Pod";

                case PodStage.YesNo:
                    return "Pod Yes/No Task";

                case PodStage.OpenInterval:
                    return "Pod Open Interval Task";

                case PodStage.CustomSelection:
                    return "Pod Custom Selection Task";

                // Any value not listed is logged through Debug.LogError and falls back to the
                // enum's own name, so the call still returns a string.
                default:
                    Debug.LogError(string.Format("Unexpected PodStage: {0}", podStage));
                    return $"{podStage}";
            }
        }
    }
}
