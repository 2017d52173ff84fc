/*
 * Catch trial scheme for yes/no tasks. It supplies the next catch trial, the number of false
 * alarms forgiven and the error text with its duration, and it receives catch trial statistics.
 */
using RALNOFEN.Parameters;

namespace Stimuli.YesNo
{
    [PropertyGroupTitle("Catch Trials", "")]
    public interface ICatchTrialScheme : IPropertyGroup
    {
        string ErrorText { get; }
        double ErrorTextDuration { get; }

        bool HasCatchTrials();
        int GetNextCatchTrial();
        int GetFalseAlarmsForgiven();
        void NotifyCatchTrialStats(int catchTrialCount, int falseAlarmCount);
    }
}
