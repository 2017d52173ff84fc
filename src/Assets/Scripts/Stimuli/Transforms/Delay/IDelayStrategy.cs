using RALNOFEN.Audio;
using RALNOFEN.Parameters;


namespace Stimuli.Transforms.Delay
{
    /// <summary>
    /// Different methods of applying a stimulus delay.
    /// </summary>
    [PropertyGroupTitle("Delay Strategy", "")]
    [PropertyGroupInfo("Different methods of applying a stimulus delay.")]
    public interface IDelayStrategy : IPropertyGroup
    {
        /// <summary>
        /// Callers use the returned stream as the delayed result, whatever the strategy.
        /// </summary>
        IBGCStream ApplyDelay(IBGCStream stream);
    }
}
