/*
 * Selects Cut opening, so ITDRendering.Render starts the output at the rounded delay and drops the
 * leading ear's first samples.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    [PropertyChoiceTitle("Cut")]
    [PropertyChoiceInfo("Both ears start together: the leading ear's first samples are cut.")]
    public class CutITDOpening : StimulusPropertyGroup, IITDOpeningBehavior
    {
        EnvelopeOffsetBehavior IITDOpeningBehavior.GetBehavior() => EnvelopeOffsetBehavior.Cut;
    }
}
