/*
 * Phase reencoding strategy. ApplyITD takes a stream, a time shift and the leading channel and
 * returns the reencoded stream. Unlike IITDStrategy.ApplyITD, this method also receives the shift.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;


namespace Stimuli.Transforms.ITDInjector
{
    /// <summary>
    /// Different methods of accomplishing the Phase Reencoding.
    /// </summary>
    [PropertyGroupTitle("Reencoder Strategy", "")]
    [PropertyGroupInfo("Different methods of accomplishing the Phase Reencoding.")]
    public interface IPhaseReencoderStrategy : IPropertyGroup
    {
        IBGCStream ApplyITD(IBGCStream stream, double timeShift, AudioChannel leadingChannel);
    }
}
