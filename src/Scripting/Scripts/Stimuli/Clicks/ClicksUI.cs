namespace Stimuli.Clicks
{
    /// <summary>
    /// Indicates what type of stimulus is leading
    /// </summary>
    public enum FollowingChannelBehavior
    {
        // Send to the originating channel
        Same,
        // Send to the opposite channel
        Opposite,
        // Send to both channels
        Both,
        /// <summary>
        /// Same is 0, Opposite 1 and Both 2, so MAX is 3, the count of behaviors.
        /// </summary>
        MAX
    }

    // ClickDuration property group
    [RALNOFEN.Parameters.PropertyGroupTitle("Click Duration", "ClickDuration")]
    public interface IClickDuration : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// The target flag picks the target or non-target click, so the two can differ in length.
        /// </summary>
        double GetDuration(bool target);
        // We need to know the maximum duration for smooth transitioning
        double GetMaxDuration();
    }

    // Dual click presentation options
    [RALNOFEN.Parameters.PropertyGroupTitle("Channel Options", "")]
    public interface IDoubleClickPresentationOptions : RALNOFEN.Parameters.IPropertyGroup
    {
        RALNOFEN.Audio.AudioChannel GetPrimaryAudioChannel();
        RALNOFEN.Audio.AudioChannel GetSecondaryAudioChannel();
    }

    // Parameter group that returns a InterAuralDelay for a given trial
    [RALNOFEN.Parameters.PropertyGroupTitle("InterAural Time Delay", "")]
    public interface IInterAuralDelay : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// Per stimulus, so the target and non-target clicks can carry different interaural delays.
        /// </summary>
        double GetDelay(bool target);
    }

    // Parameter group that returns a InterClickDelay for a given trial
    [RALNOFEN.Parameters.PropertyGroupTitle("InterClick Delay", "")]
    public interface IInterClickDelay : RALNOFEN.Parameters.IPropertyGroup
    {
        double GetDelay(bool target);
    }

    // Property group terminology for channel is an issue in auditory only dichotic and dual spatial location tasks
    [RALNOFEN.Parameters.PropertyGroupTitle("Leading Channel", "")]
    public interface ISingleClickPresentationOptions : RALNOFEN.Parameters.IPropertyGroup
    {
        RALNOFEN.Audio.AudioChannel GetLeadingAudioChannel();
    }
}
