/*
 * Padding strategy that builds a padded stream from an input stream and a TransformRMSBehavior
 * choice.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;


namespace Stimuli.Transforms
{
    [PropertyGroupTitle("Padding Strategy", "")]
    public interface IPaddingStrategy : IPropertyGroup
    {
        IBGCStream ApplyPadding(IBGCStream inputStream, TransformRMSBehavior rmsBehavior);
    }
}
