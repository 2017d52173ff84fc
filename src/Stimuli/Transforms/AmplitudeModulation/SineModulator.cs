/*
 * Builds a sinusoidal gain envelope scaled so its peak is 1, and converts cycle counts to seconds
 * at the selected rate.
 */
using System;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyChoiceTitle("Sine")]
    [PropertyChoiceInfo("Sinusoidal modulation starting at the midpoint of its range: (1 + d sin(2πrt)) / (1 + d).")]
    [DoubleFieldDisplay("Depth", "Modulation Depth", 1.0, 0.0, 1.0)]
    public class SineModulator : StimulusPropertyGroup, IAmplitudeModulator
    {
        [AppendSelection(typeof(FixedModulationRate))]
        public IModulationRate ModulationRate { get; set; }

        [DisplayInputField("Depth")]
        public double Depth { get; set; }

        IBGCEnvelopeStream IAmplitudeModulator.GetEnvelope()
        {
            double rate = ModulationRate.GetRate();
            double depth = Depth;
            // Dividing by 1 + d keeps the peak at 1: depth 1 swings from 0 to 1 around 0.5, and
            // depth 0.5 swings from 1/3 to 1.
            return new ModulationEnvelope(t => (1.0 + depth * Math.Sin(2.0 * Math.PI * rate * t)) / (1.0 + depth));
        }

        double IAmplitudeModulator.TimeToCycleCount(int cycles) => cycles / ModulationRate.GetRate();
    }
}
