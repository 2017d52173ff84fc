/*
 * Supplies a stimulus level in dB HL from the base controlled double property. Its displayed
 * settings start at 60 dB HL, with a 0 dB HL convergence level, bounds of −10 and 90, and a 2 dB
 * base step.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Audiometry
{
    [PropertyChoiceTitle("Controlled")]
    [DoubleFieldDisplay("BaseValue", "Base Stimulus Level", 60.0, -20.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Stimulus Level", 0.0, -20.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("Min", "Minimum Stimulus Level", -10.0, -20.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("Max", "Maximum Stimulus Level", 90.0, -20.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 200.0)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 200.0)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 200.0, "dB")]
    public class ControlledAudiometricStimulusLevel : ControlledSimpleDoubleProperty, IAudiometricStimulusLevel
    {
        /// <summary>
        /// Returns GetValue unchanged, in dB HL.
        /// </summary>
        double IAudiometricStimulusLevel.GetStimulusLevel() => GetValue();
    }
}
