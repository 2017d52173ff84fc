/*
 * Builds a half-wave rectified sine envelope from the selected rate and the depth, and converts
 * cycle counts to seconds for callers such as the interaural inversion.
 */
using System;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyChoiceTitle("Sine-Modulated Envelope")]
    [PropertyChoiceInfo("A half-wave rectified sine envelope at the modulation rate, mixed with the unmodulated signal by the depth: 1 - d + d max(0, sin(2πrt)).")]
    [DoubleFieldDisplay("Depth", "Modulation Depth", 1.0, 0.0, 1.0)]
    public class SineModulatedEnvelopeModulator : StimulusPropertyGroup, IAmplitudeModulator
    {
        [AppendSelection(typeof(FixedModulationRate))]
        public IModulationRate ModulationRate { get; set; }

        [DisplayInputField("Depth")]
        public double Depth { get; set; }

        IBGCEnvelopeStream IAmplitudeModulator.GetEnvelope()
        {
            // Rate and depth are read once here, so the envelope keeps them even if the settings
            // change later; e.g. with depth 0.5 the gain runs from 0.5 up to 1.
            double rate = ModulationRate.GetRate();
            double depth = Depth;
            return new ModulationEnvelope(t => 1.0 - depth + depth * Math.Max(0.0, Math.Sin(2.0 * Math.PI * rate * t)));
        }

        double IAmplitudeModulator.TimeToCycleCount(int cycles) => cycles / ModulationRate.GetRate();
    }
}
