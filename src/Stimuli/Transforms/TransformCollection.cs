using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// An ordered list of transforms applied in turn to a stimulus stream.
    /// </summary>
    [PropertyGroupTitle("Transforms", "")]
    [PropertyChoiceTitle("Transforms", "")]
    [PropertyChoiceInfo("Transforms applied in order to the stimulus.")]
    public class TransformCollection : StimulusPropertyGroup
    {
        [PropertyGroupList("Transforms", false)]
        [AppendAddition(
            typeof(LevelRegulatorTransform),
            typeof(AmplitudeModulationTransform),
            typeof(BiQuadFilterTransform),
            typeof(ButterworthFIRFilter),
            typeof(DelayTransform),
            typeof(ITDInjectorTransform),
            typeof(SpatializationTransform))]
        public List<TransformBase> Transforms { get; set; }

        /// <summary>The stream after each transform in order (those limited to target intervals only when target).</summary>
        public IBGCStream ApplyTransforms(IBGCStream inputStream, bool target)
        {
            IBGCStream stream = inputStream;
            if (Transforms == null)
            {
                return stream;
            }

            foreach (TransformBase transform in Transforms)
            {
                stream = transform.Apply(stream, target);
            }
            return stream;
        }

        /// <summary>True when a transform sets the stimulus level by the calibration.</summary>
        public bool HasLevelRegulation()
        {
            if (Transforms == null)
            {
                return false;
            }

            foreach (TransformBase transform in Transforms)
            {
                if (transform is LevelRegulatorTransform)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
