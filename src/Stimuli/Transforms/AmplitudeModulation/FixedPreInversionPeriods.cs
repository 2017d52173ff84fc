/*
 * Supplies the count of modulation periods before inversion, held as a single stored integer,
 * through IPreInversionPeriods.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyChoiceTitle("Fixed")]
    [IntFieldDisplay("Value", "Pre-Inversion Periods", 2, 0, 10000, "periods")]
    public class FixedPreInversionPeriods : SimpleValueStore<int>, IPreInversionPeriods
    {
        int IPreInversionPeriods.GetPeriodCount() => Value;
    }
}
