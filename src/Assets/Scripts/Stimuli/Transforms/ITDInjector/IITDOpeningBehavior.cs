using RALNOFEN.Parameters;


namespace Stimuli.Transforms.ITDInjector
{
    /// <summary>
    /// How the ITD Injector handles the onset of the adjusted stimulus.
    /// </summary>
    [PropertyGroupTitle("Opening Behavior", "")]
    [PropertyGroupInfo("How the ITD Injector handles the onset of the adjusted stimulus.")]
    public interface IITDOpeningBehavior : IPropertyGroup
    {
        /// <summary>
        /// Uses the same EnvelopeOffsetBehavior values as the closing behaviour, with Cut as 0.
        /// </summary>
        EnvelopeOffsetBehavior GetBehavior();
    }
}
