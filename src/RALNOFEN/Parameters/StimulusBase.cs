using RALNOFEN.Audio;
using Stimuli.Transforms;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// The base of the sound stimuli: an item of a stimulus list, titled by the user, with transforms of its own.
    /// Each stimulus builds the renderer (<see cref="SoundBase"/>) that turns its parameters into streams of
    /// <see cref="Channels"/> interleaved channels at <see cref="SamplingRate"/>.
    /// </summary>
    [BoolDisplay("ApplyToTargetInterval", "Apply To Target Interval", true)]
    public abstract class StimulusBase : StimulusPropertyGroup
    {
        [PropertyGroupItemTitle("ItemTitle")]
        public string ItemTitle { get; set; }

        /// <summary>Whether the stimulus is presented in the target interval (read by the renderer of the stimulus list).</summary>
        [DisplayInputField("ApplyToTargetInterval")]
        public bool ApplyToTargetInterval { get; set; }

        [AppendSelection(typeof(TransformCollection))]
        [OverrideDefaultOrdering(1000)]
        public TransformCollection TransformCollection { get; set; }

        /// <summary>The stimuli are stereo.</summary>
        public int Channels => 2;

        public int SamplingRate => (int)RALNOFENStream.DefaultSamplingRate;

        public abstract SoundBase ConstructSound();

        /// <summary>True when the stimulus's own transforms set its level by the calibration.</summary>
        public virtual bool HasLevelRegulation()
        {
            return TransformCollection != null && TransformCollection.HasLevelRegulation();
        }

        /// <summary>Whether the downloaded modules the stimulus plays from are present; a synthesized stimulus needs none.</summary>
        public virtual bool GetHasRequiredModules()
        {
            return true;
        }
    }
}
