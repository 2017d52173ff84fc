/*
 * Supplies a stimulus level in dB HL from the base randomizing double property. Its displayed
 * defaults centre on 60 dB HL and rove within 57 to 63, with a 3 dB radius.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Audiometry
{
    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Stimulus Level Lower Bound", 57, -20.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("UpperBound", "Stimulus Level Upper Bound", 63, -20.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("CentralValue", "Stimulus Level Central Value", 60, -20.0, 120.0, "dB HL")]
    [DoubleFieldDisplay("RovingRadius", "Stimulus Level Roving Radius", 3, 0.0, 100.0, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Stimulus Level Roving Radial Factor", 2, 1.0, 100000.0)]
    public class RovingAudiometricStimulusLevel : RandomizingDoubleProperty, IAudiometricStimulusLevel
    {
        /// <summary>
        /// Returns the base property's DoubleValue unchanged, in dB HL.
        /// </summary>
        double IAudiometricStimulusLevel.GetStimulusLevel() => DoubleValue;
    }
}
