/*
 * Two options for the softer ear's level: disabled, which returns NaN, or a fixed stored value.
 * Both ignore the targetLevel argument.
 */
using System;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyChoiceTitle("Disabled")]
    public class DisabledSofterEarLevel : StimulusPropertyGroup, ISofterEarLevel
    {
        double ISofterEarLevel.GetLevel(double targetLevel) => Double.NaN;
    }

    [DoubleFieldDisplay("Value", "Softer Tone Level", 50.0, -100.0, 200.0, "dB")]
    public class FixedSofterEarLevel : SimpleValueStore<double>, ISofterEarLevel
    {
        double ISofterEarLevel.GetLevel(double targetLevel) => Value;
    }
}
