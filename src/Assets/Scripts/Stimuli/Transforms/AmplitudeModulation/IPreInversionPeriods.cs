using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    /// <summary>
    /// The number of full modulator periods prior to interaural inversion.
    /// </summary>
    [PropertyGroupTitle("Pre-Inversion Periods", "")]
    [PropertyGroupInfo("The number of full modulator periods prior to interaural inversion.")]
    public interface IPreInversionPeriods : IPropertyGroup
    {
        /// <summary>
        /// The count is an int, so only whole modulator periods can be expressed here.
        /// </summary>
        int GetPeriodCount();
    }
}
