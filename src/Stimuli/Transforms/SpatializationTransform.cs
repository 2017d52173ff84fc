using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// Places the underlying stimulus at an azimuth (degrees, negative left, positive right) in a stereo stream.
    /// </summary>
    [PropertyChoiceTitle("Spatialization")]
    [PropertyChoiceInfo("Places the underlying stimulus at an angle around the listener.")]
    public class SpatializationTransform : TransformBase
    {
        public ISpatialOffset SpatialOffset { get; set; }

        protected override IBGCStream ApplyTransform(IBGCStream inputStream)
        {
            return inputStream.Spatialize(SpatialOffset.GetOffset());
        }
    }
}
