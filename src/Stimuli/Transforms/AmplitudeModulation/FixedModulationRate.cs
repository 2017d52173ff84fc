/*
 * Supplies a modulation rate in hertz, held as a single stored double, to modulators through
 * IModulationRate.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Modulation Rate", 10.0, 0.01, 10000.0, "Hz")]
    public class FixedModulationRate : SimpleValueStore<double>, IModulationRate
    {
        double IModulationRate.GetRate() => Value;
    }
}
