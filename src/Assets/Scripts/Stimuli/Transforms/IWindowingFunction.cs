using RALNOFEN.Audio.Windowing;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// The ramping function applied to the beginning and end of the stimulus.
    /// </summary>
    [PropertyGroupTitle("Windowing Function", "")]
    [PropertyGroupInfo("The ramping function applied to the beginning and end of the stimulus.")]
    public interface IWindowingFunction : IPropertyGroup
    {
        /// <summary>
        /// The ramp shape and its skirt duration are supplied separately.
        /// </summary>
        Function GetWindowingFunction();
        /// <summary>
        /// Returns a double duration for the ramp, which is applied at the beginning and end.
        /// </summary>
        double GetWindowSkirtDuration();
    }
}
