using RALNOFEN.Parameters;


namespace Stimuli.Transforms.ITDInjector
{
    /// <summary>
    /// The magnitude of the sample shift used to create the ITD.
    /// </summary>
    [PropertyGroupTitle("Sample Shift", "")]
    [PropertyGroupInfo("The magnitude of the sample shift used to create the ITD.")]
    public interface ISampleShift : IPropertyGroup
    {
        /// <summary>
        /// Same name and title as the Delay version; only the namespace tells them apart.
        /// </summary>
        int GetSampleOffset();
    }
}
