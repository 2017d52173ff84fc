/*
 * Renders a PodCalibrationBand as random-phase noise between its LowerFrequency and UpperFrequency
 * for its Duration. The noise is scaled so the first channel's RMS matches TargetRMS. GetCarriers
 * reads the band edges from the stimulus and draws amplitudes and phases from the renderer's
 * Randomizer. BuildBuffer then routes the stream, adds the envelope and tags it.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.CustomCalibration
{
    public class PodCalibrationBandRenderer : SoundBase
    {
        private PodCalibrationBand Stimulus => stimBase as PodCalibrationBand;

        public PodCalibrationBandRenderer(PodCalibrationBand stimulus) : base(stimulus)
        {
            stimulus.InitializeRandomizers(() => Randomizer);
        }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            var bandStim = new SingleFrequencyDomainToneComposer(GetCarriers(Stimulus.Duration), Stimulus.Duration, TransformRMSBehavior.None);
            double bandUnitRMS = bandStim.GetChannelRMS().First();
            // The unit RMS comes from the unscaled composer; 0.5 with a TargetRMS of 0.02 gives a
            // gain of 0.04.
            double multiplier = Stimulus.TargetRMS / bandUnitRMS;
            // A NaN CenterFrequency tags the stream as broadband; any other value tags it as a
            // band at that frequency.
            var calibrationSet = double.IsNaN(Stimulus.CenterFrequency) ? AudiometricCalibration.CalibrationSet.Broadband : AudiometricCalibration.CalibrationSet.Band;

            return bandStim.SelectiveUpChannel(Stimulus.PresentationChannel)
                .Scale(multiplier)
                .ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(10.0.Milliseconds(), true), new ConstantEnvelope()), TransformRMSBehavior.BlockToRMS)
                .OverridePresentationConstraints(calibrationSet, Stimulus.CenterFrequency);
        }

        /// <summary>
        /// Line spacing is 44100 divided by Duration's sample count rounded up to a power of two,
        /// so a longer Duration gives finer lines. Stepping starts at the multiple at or below
        /// LowerFrequency and stops past UpperFrequency.
        /// </summary>
        private IEnumerable<ComplexCarrierTone> GetCarriers(double duration)
        {
            int length = GeneralMath.CeilingToPowerOfTwo((int)Math.Ceiling(duration * 44100.0));
            double baseFrequency = 44100.0 / length;

            for (double freq = baseFrequency * Math.Floor(Stimulus.LowerFrequency / baseFrequency); freq <= Stimulus.UpperFrequency; freq += baseFrequency)
                yield return new ComplexCarrierTone(freq, Complex64.FromPolarCoordinates(CustomRandom.RayleighDistribution(Randomizer.NextDouble()), 2.0 * Math.PI * Randomizer.NextDouble()));
        }
    }
}
