/*
 * Builds the calibration signal that a CalibrationStimulus describes, scaled so its RMS equals
 * StimulusRMS: a sine tone, a narrow random-phase noise band around a calibration frequency, or a
 * fixed 2 kHz to 14 kHz noise. BuildBuffer picks the branch from StimulusType. The two noise
 * branches take their spectral lines from GetBandCarriers, which draws from the renderer's
 * Randomizer. Every branch sends the signal to PresentationChannel, adds a 10 ms Hamming onset
 * before a constant envelope, and tags the stream with its calibration set and frequency.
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
    public class CalibrationRenderer : SoundBase
    {
        /// <summary>
        /// Null when stimBase holds some other stimulus type.
        /// </summary>
        private CalibrationStimulus Stimulus => stimBase as CalibrationStimulus;

        public CalibrationRenderer(CalibrationStimulus stimulus) : base(stimulus)
        {
            // Passes a delegate rather than the randomizer itself, so the stimulus reads this
            // renderer's Randomizer whenever it needs one.
            stimulus.InitializeRandomizers(() => Randomizer);
        }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            double centerFrequency = Calibration.GetFrequency(Stimulus.StimulusFrequency);

            switch (Stimulus.StimulusType)
            {
                case AudiometricCalibration.CalibrationSet.Tone:
                    // The peak amplitude is √2 times the RMS, since a sine's RMS is its peak
                    // divided by √2; a StimulusRMS of 0.1 gives a peak of about 0.1414.
                    return new SineWave(Math.Sqrt(2.0) * Stimulus.StimulusRMS, centerFrequency)
                        .SelectiveUpChannel(Stimulus.PresentationChannel)
                        .ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(10.0.Milliseconds(), true), new ConstantEnvelope()), TransformRMSBehavior.BlockToRMS)
                        .OverridePresentationConstraints(AudiometricCalibration.CalibrationSet.Tone, centerFrequency);
                case AudiometricCalibration.CalibrationSet.Band:
                    // Band will be from centerFreq / centerStep to centerFreq * centerStep.

                    double centerStep = centerFrequency < 8.kHz() ? Math.Pow(2.0, 1.0 / 6.0) : Math.Pow(2.0, 1.0 / 12.0);
                    // Below 8 kHz the step is 2^(1/6), so the band spans a third of an octave;
                    // from 8 kHz up it is 2^(1/12), a sixth of an octave. A 1000 Hz center gives
                    // about 890.9 Hz to 1122.5 Hz.
                    double lowerFrequencyBand = centerFrequency / centerStep;
                    double upperFrequencyBand = centerFrequency * centerStep;
                    // The 30 seconds also set the spacing of the carrier lines in GetBandCarriers.
                    double duration = 30.0;

                    var bandStim = new SingleFrequencyDomainToneComposer(GetBandCarriers(duration, lowerFrequencyBand, upperFrequencyBand), duration, TransformRMSBehavior.None);
                    // The composer is built unscaled, so its measured first-channel RMS sets the
                    // gain; a unit RMS of 2.0 and a StimulusRMS of 0.05 give a multiplier of
                    // 0.025.
                    double bandUnitRMS = bandStim.GetChannelRMS().First();
                    double multiplier = Stimulus.StimulusRMS / bandUnitRMS;
                    return bandStim.SelectiveUpChannel(Stimulus.PresentationChannel)
                        .Scale(multiplier)
                        .ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(10.0.Milliseconds(), true), new ConstantEnvelope()), TransformRMSBehavior.BlockToRMS)
                        .OverridePresentationConstraints(AudiometricCalibration.CalibrationSet.Band, centerFrequency);

                case AudiometricCalibration.CalibrationSet.Broadband:
                    // From 2kHz to 14kHz

                    double lowerFrequencyBb = 2000.0;
                    double upperFrequencyBb = 14000.0;
                    double durationBb = 30.0;

                    // This is the same construction as the band branch over fixed edges; the NaN
                    // passed below marks that there is no single center frequency.
                    var bbStim = new SingleFrequencyDomainToneComposer(GetBandCarriers(durationBb, lowerFrequencyBb, upperFrequencyBb), durationBb, TransformRMSBehavior.None);
                    double bbUnitRMS = bbStim.GetChannelRMS().First();
                    double bbmultiplier = Stimulus.StimulusRMS / bbUnitRMS;
                    return bbStim.SelectiveUpChannel(Stimulus.PresentationChannel)
                        .Scale(bbmultiplier)
                        .ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(10.0.Milliseconds(), true), new ConstantEnvelope()), TransformRMSBehavior.BlockToRMS)
                        .OverridePresentationConstraints(AudiometricCalibration.CalibrationSet.Broadband, double.NaN);
                default:
                    // An unknown calibration set produces no stream, and the caller gets null.
                    Debug.LogError(string.Format("Unexpected CalibrationSet: {0}", Stimulus.StimulusType));
                    return null;
            }
        }

        /// <summary>
        /// Yields one carrier per spectral line between the two edges. Line spacing is 44100 over
        /// the sample count rounded up to a power of two: 30 s gives 1,323,000 samples, 2,097,152
        /// after rounding, so lines are about 0.021 Hz apart. As an iterator, it draws from
        /// Randomizer only while the sequence is enumerated.
        /// </summary>
        private IEnumerable<ComplexCarrierTone> GetBandCarriers(double duration, double lowerFrequency, double upperFrequency)
        {
            int length = GeneralMath.CeilingToPowerOfTwo((int)Math.Ceiling(duration * 44100.0));
            double baseFrequency = 44100.0 / length;

            // The first line is the multiple at or below lowerFrequency, and the last is at or
            // below upperFrequency. Each line gets a Rayleigh amplitude and a phase spread evenly
            // over 0 to 2π.
            for (double freq = baseFrequency * Math.Floor(lowerFrequency / baseFrequency); freq <= upperFrequency; freq += baseFrequency)
                yield return new ComplexCarrierTone(freq, Complex64.FromPolarCoordinates(CustomRandom.RayleighDistribution(Randomizer.NextDouble()), 2.0 * Math.PI * Randomizer.NextDouble()));
        }
    }
}
