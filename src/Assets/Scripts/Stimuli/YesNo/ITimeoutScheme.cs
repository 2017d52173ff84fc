/*
 * Timeout settings: an enable check, the timeout, and the timeout text with its duration.
 * NotifyTimeoutStats receives the count of timeouts.
 */
using RALNOFEN.Parameters;


namespace Stimuli.YesNo
{
    [PropertyGroupTitle("Timeout", "")]
    public interface ITimeoutScheme : IPropertyGroup
    {
        double Timeout { get; }
        string TimeoutText { get; }
        double TimeoutTextDuration { get; }

        bool IsEnabled();
        void NotifyTimeoutStats(int timeoutCount);
    }
}
