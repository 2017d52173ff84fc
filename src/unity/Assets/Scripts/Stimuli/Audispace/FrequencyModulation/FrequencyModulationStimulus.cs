/*
 * Holds the selectable parameters of a frequency-modulation stimulus: duration, per-ear
 * presentation, modulation rate, modulation range and carrier distribution. ConstructSound returns
 * a FrequencyModulationRenderer that reads them on each build. It passes the target flag when it
 * asks for the duration, rate, range and carriers, so an implementation can return different
 * values for target and reference intervals.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.FM
{
    [PropertyChoiceTitle("Frequency Modulation", "FM")]
    public class FrequencyModulationStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        [AppendSelection(typeof(OneEarFixedModulation), typeof(OneEarRandomizedModulation), typeof(BothEarsModulation))]
        public IModulationPresentation ModulationPresentation { get; set; }

        [AppendSelection(typeof(FixedFrequencyModulationRate), typeof(RovingFrequencyModulationRate), typeof(ControlledFrequencyModulationRate))]
        public IFrequencyModulationRate FrequencyModulationRate { get; set; }

        [AppendSelection(typeof(FixedFrequencyModulationRange), typeof(RovingFrequencyModulationRange), typeof(ControlledFrequencyModulationRange))]
        public IFrequencyModulationRange FrequencyModulationRange { get; set; }

        [AppendSelection(typeof(FixedSingleToneCarrierDistribution), typeof(RovingSingleToneCarrierDistribution), typeof(BandCarrierDistribution), typeof(NoiseCarrierDistribution), typeof(FixedHarmonicComplexCarrierDistribution), typeof(RovingHarmonicComplexCarrierDistribution))]
        public ICarrierDistribution CarrierDistribution { get; set; }

        public override SoundBase ConstructSound()
        {
            return new FrequencyModulationRenderer(this);
        }
    }
}
