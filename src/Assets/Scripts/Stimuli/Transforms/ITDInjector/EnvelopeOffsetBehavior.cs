/*
 * Envelope offset choices Cut (0) and Extend (1); MAX implicitly equals 2.
 */
namespace Stimuli.Transforms.ITDInjector
{
    public enum EnvelopeOffsetBehavior : int
    {
        Cut = 0,
        Extend = 1,
        MAX
    }
}
