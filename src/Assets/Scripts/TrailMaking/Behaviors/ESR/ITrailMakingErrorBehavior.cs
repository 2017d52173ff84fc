using RALNOFEN.Parameters;

namespace ACT.TrailMaking
{
    /// <summary>
    /// Various circumstances causing the trail making task to stop.
    /// </summary>
    public enum TrailMakingStopType
    {
        None,           // Task shouldn't stop.
        TooManyErrors,  // The task stopped due to too many errors.
        TimesUp,        // The task stopped because time elapsed.
        /// <summary>
        /// Continue is an alias of None (both 0), so ToString cannot tell them apart and a switch
        /// cannot list both as cases.
        /// </summary>
        Continue = None, // The task goes on.
    }

    /// <summary>
    /// Behavior for checking when errors cause a trail making task to stop.
    /// </summary>
    [PropertyGroupTitle("Error Behavior", "ErrorBehavior")]
    [PropertyGroupInfo("How the trail making task responds to errors.")]
    public interface ITrailMakingErrorBehavior : IPropertyGroup
    {
        // Given the current error count, returns a reason to stop the task if it should stop.
        TrailMakingStopType ShouldStop(double secondsElapsed, int errorCount, out bool softStop);
    }
}
