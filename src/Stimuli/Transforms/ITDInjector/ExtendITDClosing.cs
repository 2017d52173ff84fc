/*
 * Selects Extend closing, so ITDRendering.Render lengthens the output by the delay rounded up and
 * keeps the lagging ear's tail.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    [PropertyChoiceTitle("Extend")]
    [PropertyChoiceInfo("The lagging ear's offset comes later by the ITD.")]
    public class ExtendITDClosing : StimulusPropertyGroup, IITDClosingBehavior
    {
        EnvelopeOffsetBehavior IITDClosingBehavior.GetBehavior() => EnvelopeOffsetBehavior.Extend;
    }
}
