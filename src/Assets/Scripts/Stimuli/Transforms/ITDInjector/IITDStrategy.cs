using RALNOFEN.Audio;
using RALNOFEN.Parameters;


namespace Stimuli.Transforms.ITDInjector
{
    /// <summary>
    /// Different methods of applying an effective Interaural Time Difference.
    /// </summary>
    [PropertyGroupTitle("ITD Strategy", "")]
    [PropertyGroupInfo("Different methods of applying an effective Interaural Time Difference.")]
    public interface IITDStrategy : IPropertyGroup
    {
        /// <summary>
        /// The leading channel is passed in, so one strategy can serve either ear.
        /// </summary>
        IBGCStream ApplyITD(IBGCStream stream, AudioChannel leadingChannel);
    }
}
