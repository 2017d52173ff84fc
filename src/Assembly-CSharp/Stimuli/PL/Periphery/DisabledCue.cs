/*
 * Represents a switched-off cue: both cue types report None and both durations report zero, with
 * no selection or lookup involved.
 */
namespace Stimuli.PL.Periphery
{
    using RALNOFEN.Parameters;

    [PropertyChoiceTitle("Disabled")]
    public class DisabledCue : StimulusPropertyGroup, ICueProperties
    {
        #region public methods
        VisualCueType ICueProperties.VisualCueType => VisualCueType.None;
        AuditoryCueType ICueProperties.AuditoryCueType => AuditoryCueType.None;

        double ICueProperties.CueDuration => 0.0;

        double ICueProperties.PostCueHiddenDuration => 0.0;
        #endregion // public methods
    }
}
