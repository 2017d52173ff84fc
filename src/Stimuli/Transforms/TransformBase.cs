using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// The base of the stimulus transforms: a property group that reshapes a stream (filters, delays, modulation,
    /// level). A transform may be limited to target intervals.
    /// </summary>
    [PropertyGroupTitle("Transform", "")]
    [BoolDisplay("TargetIntervalOnly", "Apply To Target Interval Only", false)]
    public abstract class TransformBase : StimulusPropertyGroup
    {
        [PropertyGroupItemTitle("ItemTitle")]
        public string ItemTitle { get; set; }

        [DisplayInputField("TargetIntervalOnly")]
        public bool TargetIntervalOnly { get; set; }

        /// <summary>The transform's output for the stream of a target (or non-target) interval.</summary>
        internal IBGCStream Apply(IBGCStream inputStream, bool target)
        {
            if (TargetIntervalOnly && !target)
            {
                return inputStream;
            }
            return ApplyTransform(inputStream);
        }

        protected abstract IBGCStream ApplyTransform(IBGCStream inputStream);
    }
}
