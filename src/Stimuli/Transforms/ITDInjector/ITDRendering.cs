using System;
using RALNOFEN.Audio;
using Stimuli.Transforms.Delay;

namespace Stimuli.Transforms.ITDInjector
{
    /// <summary>
    /// Renders a finite mono or stereo stream into a stereo one whose lagging ear is delayed against the leading ear.
    /// </summary>
    internal static class ITDRendering
    {
        private const int InterpolationRadius = 16;

        /// <summary>
        /// With the lagging ear delayed by delaySamples (fractions allowed): the output starts at the leading ear's
        /// onset (Extend) or the lagging ear's (Cut), and ends at the lagging ear's offset (Extend) or the leading ear's (Cut).
        /// </summary>
        public static IBGCStream Render(IBGCStream stream, AudioChannel leadingChannel, double delaySamples,
            EnvelopeOffsetBehavior opening, EnvelopeOffsetBehavior closing)
        {
            if (stream.ChannelSamples == RALNOFENStream.Infinite)
            {
                throw new ArgumentException("An ITD can only be injected into a stream of finite length.", nameof(stream));
            }
            if (stream.Channels > 2)
            {
                throw new ArgumentException($"An ITD can only be injected into mono or stereo streams, not {stream.Channels} channels.", nameof(stream));
            }

            float[] samples = RALNOFENStream.ReadAll(stream);
            int length = stream.ChannelSamples;
            int channels = stream.Channels;
            float[] left = new float[length];
            float[] right = new float[length];
            for (int i = 0; i < length; i++)
            {
                left[i] = samples[i * channels];
                right[i] = samples[i * channels + channels - 1];
            }

            if (leadingChannel == AudioChannel.Both)
            {
                delaySamples = 0.0;
            }

            float[] lead = leadingChannel == AudioChannel.Right ? right : left;
            float[] lag = leadingChannel == AudioChannel.Right ? left : right;

            int start = opening == EnvelopeOffsetBehavior.Cut ? (int)Math.Round(delaySamples) : 0;
            int end = closing == EnvelopeOffsetBehavior.Cut ? length : length + (int)Math.Ceiling(delaySamples);
            int outLength = Math.Max(0, end - start);

            float[] output = new float[outLength * 2];
            int leadOffset = leadingChannel == AudioChannel.Right ? 1 : 0;
            for (int i = 0; i < outLength; i++)
            {
                int t = i + start;
                output[2 * i + leadOffset] = t < length ? lead[t] : 0f;
                output[2 * i + 1 - leadOffset] = FractionalDelay.Interpolate(lag, t - delaySamples, InterpolationRadius);
            }

            return new SimpleAudioClip(output, 2, stream.SamplingRate);
        }
    }
}
