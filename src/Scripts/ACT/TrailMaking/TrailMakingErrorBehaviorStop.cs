/*
 * Error policy that ends the run once errors or elapsed time reach their configured limits, and
 * flags that outcome in the ErrorVariable output. It also holds SafeArea and SafeTimer toggles,
 * which ShouldStop does not read.
 */
using RALNOFEN.Parameters;

namespace ACT.TrailMaking
{
    [PropertyChoiceTitle("Stop on Error", "StopOnError")]
    [IntFieldDisplay("MaximumErrors", "Maximum Errors", 5, 0, int.MaxValue, "errors")]
    [IntFieldDisplay("MaximumSeconds", "Maximum Seconds", 180, 0, int.MaxValue, "seconds")]
    [BoolDisplay("SafeArea", "Safe Area")]
    [BoolDisplay("SafeTimer", "Safe Timer")]
    [BoolDisplay("SoftStop", "Soft Stop")]
    [StringFieldDisplay("ErrorVariable","Error Variable", "")]
    public class TrailMakingErrorBehaviorStop : CommonPropertyGroup, ITrailMakingErrorBehavior
    {
        [DisplayInputField("MaximumErrors")]
        public int MaximumErrors { get; set; }
        
        [DisplayInputField("MaximumSeconds")]
        public int MaximumSeconds { get; set; }
        
        [DisplayInputField("SafeArea")]
        public bool SafeArea { get; set; } = false;
        
        [DisplayInputField("SafeTimer")]
        public bool SafeTimer { get; set; } = false;
        
        [DisplayInputField("SoftStop")]
        public bool SoftStop { get; set; } = false;

        [DisplayOutputFieldKey("ErrorVariable")]
        public string ErrorVariableKey { get; set; }
        [OutputField("ErrorVariable")]
        public bool ErrorVariable { get; set; } = false;

        /// <summary>
        /// Errors are checked before time, so when both limits are reached the result is
        /// TooManyErrors, and a limit of 0 turns its check off. Example: MaximumErrors 5 with
        /// errorCount 5 stops; errorCount 4 at 200 s with MaximumSeconds 180 gives TimesUp.
        /// softStop always echoes SoftStop, and once ErrorVariable is true it is not cleared here.
        /// </summary>
        public TrailMakingStopType ShouldStop(double secondsElapsed, int errorCount, out bool softStop)
        {
            softStop = SoftStop;
            if (MaximumErrors > 0 && errorCount >= MaximumErrors)
            {
                ErrorVariable = true;
                return TrailMakingStopType.TooManyErrors;
            }

            if (MaximumSeconds > 0 && secondsElapsed >= MaximumSeconds)
            {
                ErrorVariable = true;
                return TrailMakingStopType.TimesUp;
            }

            return TrailMakingStopType.None;
        }
    }
}
