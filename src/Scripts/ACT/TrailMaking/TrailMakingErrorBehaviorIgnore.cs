/*
 * Error policy that never ends the run: ShouldStop returns TrailMakingStopType.None with softStop
 * false, whatever time or error count it is given.
 */
using RALNOFEN.Parameters;

namespace ACT.TrailMaking
{
    [PropertyChoiceTitle("Ignore Errors", "IgnoreErrors")]
    public class TrailMakingErrorBehaviorIgnore : CommonPropertyGroup, ITrailMakingErrorBehavior
    { 
        public TrailMakingStopType ShouldStop(double secondsElapsed, int errorCount, out bool softStop)
        {
            softStop = false;
            return TrailMakingStopType.None;
        }
    }
}
