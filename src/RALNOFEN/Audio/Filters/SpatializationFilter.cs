/*
 * Turns a mono or stereo input into a stereo pair in which one ear gets the mixed input unchanged
 * and the other gets a delayed, attenuated copy. The constructor turns the azimuth into a delay in
 * samples and a gain once. Read then pushes each input frame through a circular delay line whose
 * oldest entry feeds the far ear. The delay line, its index and the output position form shared
 * state, which Reset clears together with the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Places a mono sound at an azimuth (degrees, positive to the right) by giving the far ear
    /// the interaural time difference of a spherical head (Woodworth) and a head-shadow attenuation.
    /// A stereo input is mixed to mono first.
    /// </summary>
    public class SpatializationFilter : SimpleFilter
    {
        private const double HeadRadius = 0.0875;
        private const double SpeedOfSound = 343.0;
        private const double MaxShadowDB = 10.0;

        private readonly int delaySamples;
        private readonly double farGain;
        private readonly bool rightIsFar;
        private readonly float[] delayLine;
        private float[] buffer = new float[0];
        private int delayIndex;
        private int position;

        public SpatializationFilter(IBGCStream stream, double azimuth)
            : base(stream)
        {
            if (stream.Channels > 2)
            {
                throw new ArgumentException("Only mono and stereo streams can be spatialized.", nameof(stream));
            }

            double theta = Math.PI * Math.Max(-90.0, Math.Min(90.0, azimuth)) / 180.0;
            double absTheta = Math.Abs(theta);
            // Azimuth is clamped to ±90 degrees. At 90 degrees and 44100 Hz the time difference is
            // 0.0875/343 × (π/2 + 1) ≈ 0.000656 s, rounded to 29 samples, and the far gain is
            // 10^(-10/20) ≈ 0.316.
            double itd = HeadRadius / SpeedOfSound * (absTheta + Math.Sin(absTheta));
            delaySamples = (int)Math.Round(itd * stream.SamplingRate);
            farGain = Math.Pow(10.0, -MaxShadowDB * Math.Sin(absTheta) / 20.0);
            // A negative azimuth makes the right ear the far ear; an azimuth of zero gives no
            // delay and a gain of 1.
            rightIsFar = theta < 0.0;
            // One slot more than the delay: the slot after the write index holds the value written
            // delaySamples frames earlier, and with no delay it holds the value just written.
            delayLine = new float[delaySamples + 1];
        }

        public override int Channels => 2;

        /// <summary>
        /// The output is longer than the input by the delay, so the far ear's delayed tail is
        /// played out.
        /// </summary>
        public override int ChannelSamples =>
            stream.ChannelSamples == Infinite ? Infinite : stream.ChannelSamples + delaySamples;

        public override int Read(float[] data, int offset, int count)
        {
            int inChannels = stream.Channels;
            // Frames are limited both by count/2 and by what remains of the lengthened output.
            int frames = Math.Min(count / 2, ChannelSamples == Infinite ? int.MaxValue : ChannelSamples - position);
            if (frames <= 0)
            {
                return 0;
            }

            if (buffer.Length < frames * inChannels)
            {
                buffer = new float[frames * inChannels];
            }

            int readFrames = stream.Read(buffer, 0, frames * inChannels) / inChannels;
            for (int i = 0; i < frames; i++)
            {
                float near = 0f;
                if (i < readFrames)
                {
                    // Past the input's end the near ear gets silence while the delay line keeps
                    // emptying into the far ear.
                    near = inChannels == 1 ? buffer[i] : 0.5f * (buffer[2 * i] + buffer[2 * i + 1]);
                }

                delayLine[delayIndex] = near;
                float far = (float)(farGain * delayLine[(delayIndex + 1) % delayLine.Length]);
                delayIndex = (delayIndex + 1) % delayLine.Length;

                data[offset + 2 * i] = rightIsFar ? near : far;
                data[offset + 2 * i + 1] = rightIsFar ? far : near;
            }

            position += frames;
            return frames * 2;
        }

        public override void Reset()
        {
            stream.Reset();
            Array.Clear(delayLine, 0, delayLine.Length);
            delayIndex = 0;
            position = 0;
        }

        public override IEnumerable<PresentationConstraints> GetPresentationConstraints()
        {
            // All input channels' constraints are combined into one and applied to both outputs,
            // since both carry the same mixed signal.
            PresentationConstraints merged = stream.GetPresentationConstraints().Aggregate((PresentationConstraints)null, PresentationConstraints.Combine);
            return new PresentationConstraints[] { merged, merged };
        }
    }
}
