/*
 * Renders a PodCalibrationTone as a sine at Frequency on PresentationChannel whose RMS equals
 * TargetRMS, shaped by a 10 ms Hamming onset and tagged as a tone calibration at that frequency.
 */
using System;


using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.CustomCalibration
{
    public class PodCalibrationToneRenderer : SoundBase
    {
        private PodCalibrationTone Stimulus => stimBase as PodCalibrationTone;

        public PodCalibrationToneRenderer(PodCalibrationTone stimulus) : base(stimulus)
        {
            // The tone draws nothing random itself; this only gives the stimulus access to the
            // renderer's Randomizer.
            stimulus.InitializeRandomizers(() => Randomizer);
        }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            // √2 × TargetRMS is the peak that yields that RMS.
            return new SineWave(Math.Sqrt(2.0) * Stimulus.TargetRMS, Stimulus.Frequency)
                .SelectiveUpChannel(Stimulus.PresentationChannel)
                .ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(10.0.Milliseconds(), true), new ConstantEnvelope()), TransformRMSBehavior.BlockToRMS)
                .OverridePresentationConstraints(AudiometricCalibration.CalibrationSet.Tone, Stimulus.Frequency);
        }
    }
}
