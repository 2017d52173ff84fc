using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Windowing;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// The operations chained on streams. Each returns a new stream over its input; nothing is rendered until it is read.
    /// </summary>
    public static class StreamOperations
    {
        /// <summary>Level (dB SPL) of <see cref="Normalize"/> when none is given.</summary>
        public const double DefaultPresentationLevel = 80.0;

        /// <summary>RMS of <see cref="StandardizeRMS"/> when none is given.</summary>
        public const double DefaultRMS = 1.0 / 128.0;

        /// <summary>Ramp length of a window cut to a total duration.</summary>
        public const double DefaultRampDuration = 0.01;

        /// <summary>Length in seconds (positive infinity for an endless stream).</summary>
        public static double Duration(this IBGCStream stream) =>
            stream.ChannelSamples == RALNOFENStream.Infinite ? double.PositiveInfinity : stream.ChannelSamples / (double)stream.SamplingRate;

        /// <summary>Fades the stream in over its first rampSamples and out over its last.</summary>
        public static IBGCStream Window(this IBGCStream stream, Function function, int rampSamples) =>
            new WindowFilter(stream, function, rampSamples);

        /// <summary>Cuts the stream to totalDuration seconds and fades it in and out with ramps of rampDuration.</summary>
        public static IBGCStream Window(this IBGCStream stream, double totalDuration, Function function = Function.Hann, double rampDuration = DefaultRampDuration) =>
            new WindowFilter(stream, function, (int)Math.Round(rampDuration * stream.SamplingRate), (int)Math.Round(totalDuration * stream.SamplingRate));

        /// <summary>Adds preSamples of silence before the stream and postSamples after it.</summary>
        public static IBGCStream Center(this IBGCStream stream, int preSamples, int postSamples) =>
            new PaddingFilter(stream, preSamples, postSamples);

        /// <summary>Pads the stream evenly with silence to last totalDuration seconds; a longer stream is left as it is.</summary>
        public static IBGCStream Center(this IBGCStream stream, double totalDuration)
        {
            int missing = (int)Math.Round(totalDuration * stream.SamplingRate) - stream.ChannelSamples;
            if (stream.ChannelSamples == RALNOFENStream.Infinite || missing <= 0)
            {
                return stream;
            }

            return new PaddingFilter(stream, missing / 2, missing - missing / 2);
        }

        /// <summary>Centers every stream in the same length: the longest stream's, or minDuration seconds if that is longer.</summary>
        public static IEnumerable<IBGCStream> EqualizeAndCenter(this IEnumerable<IBGCStream> streams, double minDuration)
        {
            List<IBGCStream> list = streams.ToList();
            double duration = list.Select(s => s.Duration()).DefaultIfEmpty(0.0).Max();
            duration = Math.Max(duration, minDuration);
            return list.Select(s => s.Center(duration)).ToList();
        }

        public static IBGCStream Scale(this IBGCStream stream, double factor) => new ScaleFilter(stream, factor);

        /// <summary>Sets the stream to play at presentationLevel dB SPL through the headphone calibration.</summary>
        public static IBGCStream Normalize(this IBGCStream stream, double presentationLevel = DefaultPresentationLevel, bool safetyLimit = true) =>
            new NormalizerFilter(stream, presentationLevel, Calibration.Source.Custom, safetyLimit);

        /// <summary>Scales the stream so that its loudest channel has the given RMS.</summary>
        public static IBGCStream StandardizeRMS(this IBGCStream stream, double rms = DefaultRMS)
        {
            double loudest = stream.GetChannelRMS().Where(x => !double.IsNaN(x)).DefaultIfEmpty(0.0).Max();
            return loudest > 0.0 ? new ScaleFilter(stream, rms / loudest) : stream;
        }

        /// <summary>Ends the stream after sampleCount samples per channel.</summary>
        public static IBGCStream Truncate(this IBGCStream stream, int sampleCount) => new TruncationFilter(stream, sampleCount);

        /// <summary>Filters each channel with a finite impulse response (e.g. the taps of a FIR filter).</summary>
        public static IBGCStream Convolve(this IBGCStream stream, float[] coefficients) => new ConvolutionFilter(stream, coefficients);

        public static IBGCStream BiQuadLowpassFilter(this IBGCStream stream, double criticalFrequency, double qFactor, TransformRMSBehavior rmsBehavior = TransformRMSBehavior.None) =>
            new BiQuadFilter(stream, BiQuadFilter.Kind.Lowpass, criticalFrequency, qFactor, rmsBehavior);

        public static IBGCStream BiQuadHighpassFilter(this IBGCStream stream, double criticalFrequency, double qFactor, TransformRMSBehavior rmsBehavior = TransformRMSBehavior.None) =>
            new BiQuadFilter(stream, BiQuadFilter.Kind.Highpass, criticalFrequency, qFactor, rmsBehavior);

        public static IBGCStream BiQuadBandpassFilter(this IBGCStream stream, double criticalFrequency, double qFactor, TransformRMSBehavior rmsBehavior = TransformRMSBehavior.None) =>
            new BiQuadFilter(stream, BiQuadFilter.Kind.Bandpass, criticalFrequency, qFactor, rmsBehavior);

        public static IBGCStream BiQuadNotchFilter(this IBGCStream stream, double criticalFrequency, double qFactor, TransformRMSBehavior rmsBehavior = TransformRMSBehavior.None) =>
            new BiQuadFilter(stream, BiQuadFilter.Kind.Notch, criticalFrequency, qFactor, rmsBehavior);

        /// <summary>
        /// Sets the stream to play at levelHL (dB HL) for a stimulus of the calibration set at the frequency, through the
        /// audiometric calibration of each ear. The loudest channel gets the ear's RMS and the others keep their balance to it.
        /// </summary>
        public static IBGCStream AudiometricRegulate(this IBGCStream stream, double levelHL, AudiometricCalibration.CalibrationSet calibrationSet, double frequency, bool safetyLimit = true)
        {
            (double left, double right) = AudiometricCalibration.GetLevelRMS(levelHL, calibrationSet, frequency);
            return new ScaleFilter(stream, NormalizerFilter.LevelScaling(stream, left, right, safetyLimit));
        }

        /// <summary>Multiplies the stream by the envelope; the result ends with the shorter of the two.</summary>
        public static IBGCStream ApplyEnvelope(this IBGCStream stream, IBGCEnvelopeStream envelope, TransformRMSBehavior rmsBehavior = TransformRMSBehavior.None) =>
            new EnvelopeFilter(stream, envelope, rmsBehavior);

        /// <summary>Starts the stream at the given fraction of its length and wraps the skipped part round to the end.</summary>
        public static IBGCStream CyclicalRotateRatio(this IBGCStream stream, double ratio) =>
            new CyclicalRotationFilter(stream, (int)Math.Round(ratio * stream.ChannelSamples));

        /// <summary>Places the sound at an azimuth in degrees (negative left, positive right) in a stereo stream.</summary>
        public static IBGCStream Spatialize(this IBGCStream stream, double azimuth) => new SpatializationFilter(stream, azimuth);

        /// <summary>Makes a stereo stream carrying the sound in the chosen channel only (or in both).</summary>
        public static IBGCStream SelectiveUpChannel(this IBGCStream stream, AudioChannel channel) => new ChannelSelectionFilter(stream, channel);

        /// <summary>Declares the calibration set and frequency of the stream's content for every channel.</summary>
        public static IBGCStream OverridePresentationConstraints(this IBGCStream stream, AudiometricCalibration.CalibrationSet calibrationSet, double frequency) =>
            new ConstraintOverrideFilter(stream, calibrationSet, frequency);
    }
}
