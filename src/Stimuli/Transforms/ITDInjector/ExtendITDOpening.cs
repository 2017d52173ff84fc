/*
 * Selects Extend opening, so ITDRendering.Render starts the output at sample zero and the lagging
 * ear begins after the delay.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    [PropertyChoiceTitle("Extend")]
    [PropertyChoiceInfo("The lagging ear's onset comes later by the ITD.")]
    public class ExtendITDOpening : StimulusPropertyGroup, IITDOpeningBehavior
    {
        EnvelopeOffsetBehavior IITDOpeningBehavior.GetBehavior() => EnvelopeOffsetBehavior.Extend;
    }
}
