using RALNOFEN.Parameters;


namespace Stimuli.Transforms.ITDInjector
{
    /// <summary>
    /// The magnitude of the time delay.
    /// </summary>
    [PropertyGroupTitle("Time Delay", "")]
    [PropertyGroupInfo("The magnitude of the time delay.")]
    public interface ITimeDelay : IPropertyGroup
    {
        /// <summary>
        /// Same name and title as the Delay version; only the namespace tells them apart.
        /// </summary>
        double GetDelay();
    }
}
