using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Delay
{
    /// <summary>
    /// The magnitude of the time delay.
    /// </summary>
    [PropertyGroupTitle("Time Delay", "")]
    [PropertyGroupInfo("The magnitude of the time delay.")]
    public interface ITimeDelay : IPropertyGroup
    {
        /// <summary>
        /// The delay is a double, so it can fall between sample boundaries.
        /// </summary>
        double GetDelay();
    }
}
