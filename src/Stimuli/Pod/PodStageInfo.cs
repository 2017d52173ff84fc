using System.Threading.Tasks;
using RALNOFEN.Parameters;

namespace Stimuli.Pod
{
    /// <summary>
    /// Base of the controlled battery stages whose stimulus the Pod presents.
    /// </summary>
    public abstract class PodStageInfo : ControlledStageInfo
    {
        [OverrideDefaultOrdering(10)]
        [AppendSelection(typeof(PodOscillatorTone))]
        public IPodOscillatorPresentationType PresentationType { get; set; }

        /// <summary>
        /// The level of the current trial's stimulus.
        /// </summary>
        public double PresentationLevel => PresentationType.PresentationLevel;

        /// <summary>
        /// The duration of the current trial's stimulus, in milliseconds.
        /// </summary>
        public double DurationMS => PresentationType.DurationMS;

        /// <summary>
        /// Sends the current trial's stimulus to the Pod and starts it; the task completes once it is playing.
        /// </summary>
        public Task PlayStimulusAsync(PodAwareClipPlayer clipPlayer)
        {
            return PresentationType.PlayStimulusAsync(clipPlayer);
        }
    }
}
