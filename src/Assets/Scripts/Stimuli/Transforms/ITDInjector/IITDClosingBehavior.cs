using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    /// <summary>
    /// How the ITD Injector handles the ending of the adjusted stimulus.
    /// </summary>
    [PropertyGroupTitle("Closing Behavior", "")]
    [PropertyGroupInfo("How the ITD Injector handles the ending of the adjusted stimulus.")]
    public interface IITDClosingBehavior : IPropertyGroup
    {
        /// <summary>
        /// Uses the same EnvelopeOffsetBehavior values as the opening behaviour, with Cut as 0.
        /// </summary>
        EnvelopeOffsetBehavior GetBehavior();
    }
}
