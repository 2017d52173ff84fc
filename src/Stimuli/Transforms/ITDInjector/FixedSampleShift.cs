/*
 * An interaural shift in whole samples, 22 by default, which SampleShiftITDStrategy passes to
 * ITDRendering.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    [PropertyChoiceTitle("Fixed")]
    [IntFieldDisplay("Value", "Sample Shift", 22, 0, 100000, "samples")]
    public class FixedSampleShift : SimpleValueStore<int>, ISampleShift
    {
        int ISampleShift.GetSampleOffset() => Value;
    }
}
