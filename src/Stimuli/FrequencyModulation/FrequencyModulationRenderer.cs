/*
 * Synthesizes an interleaved two-channel frequency-modulated buffer for one interval. The
 * presentation object gives each ear's behavior, and the rate and range are fetched separately for
 * reference and target. Each ear then gets a gain, a modulation depth and a modulation speed.
 * Every carrier component from the distribution is summed into both ears with phase 2πf·t +
 * (range/rate)·(1 − cos(2π·rate·t)). That phase gives an instantaneous frequency of f +
 * range·sin(2π·rate·t). For example, f = 1000, range = 100 and rate = 2 sweep between 900 and 1100
 * twice per second. On non-target intervals every modulated ear uses the reference settings.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Synthesis;
using System;

namespace Stimuli.FM
{
    public class FrequencyModulationRenderer : SoundBase
    {
        private FrequencyModulationStimulus Stimulus => stimBase as FrequencyModulationStimulus;

        public FrequencyModulationRenderer(FrequencyModulationStimulus stimulus) : base(stimulus)
        {
        }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            double flucTime = Stimulus.StimulusDuration.GetStimulusDuration(target); 
            // The length is one sample more than duration times rate, multiplied by the channel
            // count. For example, 44100 Hz, 0.5 s and 2 channels give (22050 + 1) · 2 = 44102
            // entries.
            int flucSamples = (int)Math.Floor(Stimulus.SamplingRate * flucTime + 1) * Stimulus.Channels;
            float[] buffer = new float[flucSamples];

            FMBehavior[] behaviors = Stimulus.ModulationPresentation.GetBehavior();

            double refRate = Stimulus.FrequencyModulationRate.GetFrequencyModulationRate(false);
            double tarRate = Stimulus.FrequencyModulationRate.GetFrequencyModulationRate(true);

            double refRange = Stimulus.FrequencyModulationRange.GetFrequencyModulationRange(false);
            double tarRange = Stimulus.FrequencyModulationRange.GetFrequencyModulationRange(true);

            // A zero rate would divide range by zero below, so it is replaced by rate 1 with range
            // 0, which gives an unmodulated carrier.
            if (refRate == 0)
            {
                refRate = 1;
                refRange = 0;
            }
            if (tarRate == 0)
            {
                tarRate = 1;
                tarRange = 0;
            }

            // Per ear: ear_factor is the gain, where 0 silences the ear; form_factor is
            // range/rate, which scales the cosine term; and phase_velocity_factor is the
            // modulation rate in radians per second.
            double[] ear_factor = new double[2];
            double[] form_factor = new double[2];
            double[] phase_velocity_factor = new double[2];

            for(int e = 0; e < 2; ++e)
            {
                ear_factor[e] = 1.0;
                form_factor[e] = 0.0;
                phase_velocity_factor[e] = 0.0;

                switch (behaviors[e])
                {
                    case FMBehavior.Silence:
                        ear_factor[e] = 0;
                        break;
                    case FMBehavior.Reference:
                        form_factor[e] = refRange / refRate;
                        phase_velocity_factor[e] = 2 * Math.PI * refRate;
                        break;
                    case FMBehavior.Modulated:
                        // On a non-target interval the modulated ears jump to the reference case,
                        // so reference and target ears sound alike.
                        if (!target)
                            goto case FMBehavior.Reference;
                        form_factor[e] = tarRange / tarRate;
                        phase_velocity_factor[e] = 2 * Math.PI * tarRate;
                        break;
                    case FMBehavior.InverseModulated:
                        if (!target)
                            goto case FMBehavior.Reference;
                        // The negative factor mirrors the sweep, so this ear's frequency falls
                        // while the ordinary modulated ear's rises.
                        form_factor[e] = -tarRange / tarRate;
                        phase_velocity_factor[e] = 2 * Math.PI * tarRate;
                        break;
                    default:
                        UnityEngine.Debug.LogError($"Unexpected FMBehavior: {behaviors[e]}");
                        break;
                }
            }

            var components = Stimulus.CarrierDistribution.GetCarrierTones(target);
            foreach (var componentOriginal in components)
            {
                ComplexCarrierTone component = componentOriginal;
                double carrierVelocity = 2 * Math.PI * component.frequency;
                for (int sample = 0; sample < flucSamples; sample += 2)
                {
                    // The sample index counts interleaved entries, so dividing by twice the
                    // sampling rate gives the frame time shared by both ears. For example, entry
                    // 88200 at 44100 Hz is at 1.0 s.
                    double angularTime = ((double)sample / (Stimulus.SamplingRate * 2));
                    for (int e = 0; e < 2; ++e)
                    {
                        buffer[sample + e] += (float)(ear_factor[e] * component.amplitude.RealRotation(carrierVelocity * angularTime + form_factor[e] * (1 - Math.Cos(phase_velocity_factor[e] * angularTime))));
                    }
                }
            }

            // The result is always returned as two channels, matching the pairwise writes above.
            return new SimpleAudioClip(buffer, 2);
        }
    }
}
