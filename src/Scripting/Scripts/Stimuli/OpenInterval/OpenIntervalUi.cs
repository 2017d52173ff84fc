namespace Stimuli.OpenInterval
{
    public enum IntervalDistribution
    {
        Linear = 0, // Linear spacing
        Exponential = 1, // Exponential spacing
        /// <summary>
        /// Linear is 0 and Exponential is 1, so MAX is 2.
        /// </summary>
        MAX
    }

    // False alarm warning
    [RALNOFEN.Parameters.PropertyGroupTitle("False Alarm Warning", "")]
    public interface IFalseAlarmWarning : RALNOFEN.Parameters.IPropertyGroup
    {
        string ErrorText { get; }
        double ErrorTextDuration { get; }
        /// <summary>
        /// These are the same three members as the false-alarm part of IOpenIntervalTask.
        /// </summary>
        int GetFalseAlarmsForgiven();
    }

    // Parameter group that returns the amount of time before the stimulus to start playing
    [RALNOFEN.Parameters.PropertyGroupTitle("PreStimulus Interval", "")]
    public interface IPreStimulusInterval : RALNOFEN.Parameters.IPropertyGroup
    {
        double GetDuration();
    }
}
