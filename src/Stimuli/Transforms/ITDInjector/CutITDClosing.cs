/*
 * Selects Cut closing, so ITDRendering.Render ends the output at the input length and drops the
 * lagging ear's delayed tail.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    [PropertyChoiceTitle("Cut")]
    [PropertyChoiceInfo("Both ears end together: the lagging ear's last samples are cut.")]
    public class CutITDClosing : StimulusPropertyGroup, IITDClosingBehavior
    {
        EnvelopeOffsetBehavior IITDClosingBehavior.GetBehavior() => EnvelopeOffsetBehavior.Cut;
    }
}
