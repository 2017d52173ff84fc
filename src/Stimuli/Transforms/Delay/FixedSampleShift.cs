/*
 * A whole-sample delay stored as an int: 441 by default, and up to ten million.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Delay
{
    [PropertyChoiceTitle("Fixed")]
    [IntFieldDisplay("Value", "Sample Shift", 441, 0, 10000000, "samples")]
    public class FixedSampleShift : SimpleValueStore<int>, ISampleShift
    {
        int ISampleShift.GetSampleOffset() => Value;
    }
}
