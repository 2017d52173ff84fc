using RALNOFEN.Parameters;

namespace Stimuli.Pod
{
    /// <summary>
    /// Interface for specifying stimulus timing adjustments.
    /// </summary>
    [PropertyGroupTitle("Stimulus Timing Adjustment")]
    public interface IStimulusTimingAdjustment : IPropertyGroup
    {
        /// <summary>
        /// The numbers of frames for padding before and after the sample, where one frame is based on nominalFrameRate.
        /// </summary>
        /// <param name="stimulusDuration">
        /// Milliseconds
        /// </param>
        /// <returns>
        /// PreStimulusPadding, PostStimulusPadding
        /// </returns>
        public (double, double) GetPadding(double stimulusDuration);
    }
}
