using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Delay
{
    /// <summary>
    /// The magnitude of the sample shift used to create the Delay.
    /// </summary>
    [PropertyGroupTitle("Sample Shift", "")]
    [PropertyGroupInfo("The magnitude of the sample shift used to create the Delay.")]
    public interface ISampleShift : IPropertyGroup
    {
        /// <summary>
        /// The offset is an int count of samples, unlike ITimeDelay's double delay.
        /// </summary>
        int GetSampleOffset();
    }
}
