using System;
using System.Collections.Generic;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// Base of the project's streams: sample counts, cached channel RMS and presentation constraints.
    /// </summary>
    public abstract class RALNOFENStream : IBGCStream
    {
        public const float DefaultSamplingRate = 44100f;
        public const int Infinite = int.MaxValue;

        /// <summary>Seconds of an endless stream measured when its RMS has to be estimated.</summary>
        private const double InfiniteRMSBlockDuration = 5.0;

        private double[] channelRMS;

        public abstract int Channels { get; }

        public abstract int ChannelSamples { get; }

        public int TotalSamples => ChannelSamples == Infinite ? Infinite : ChannelSamples * Channels;

        public virtual float SamplingRate => DefaultSamplingRate;

        public abstract int Read(float[] data, int offset, int count);

        public abstract void Reset();

        public IEnumerable<double> GetChannelRMS()
        {
            if (channelRMS == null)
            {
                channelRMS = ComputeChannelRMS();
            }

            return channelRMS;
        }

        public virtual IEnumerable<PresentationConstraints> GetPresentationConstraints() => new PresentationConstraints[Channels];

        public virtual void Dispose()
        {
        }

        /// <summary>Forgets the cached RMS (for streams whose content changes after construction).</summary>
        protected void InvalidateRMS() => channelRMS = null;

        protected virtual double[] ComputeChannelRMS() => MeasureChannelRMS(this);

        /// <summary>
        /// Reads the stream from its start and returns the RMS of each channel; an endless stream is measured over its first seconds.
        /// The stream is left reset.
        /// </summary>
        public static double[] MeasureChannelRMS(IBGCStream stream)
        {
            int channels = stream.Channels;
            double[] sums = new double[channels];
            long frames = 0;
            long maxFrames = stream.ChannelSamples == Infinite ? (long)(InfiniteRMSBlockDuration * stream.SamplingRate) : long.MaxValue;
            float[] buffer = new float[4096 * channels];

            stream.Reset();
            int read;
            while (frames < maxFrames && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                int readFrames = read / channels;
                if (frames + readFrames > maxFrames)
                {
                    readFrames = (int)(maxFrames - frames);
                }

                for (int i = 0; i < readFrames; i++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        double v = buffer[i * channels + c];
                        sums[c] += v * v;
                    }
                }

                frames += readFrames;
            }

            stream.Reset();

            double[] rms = new double[channels];
            for (int c = 0; c < channels; c++)
            {
                rms[c] = frames == 0 ? 0.0 : Math.Sqrt(sums[c] / frames);
            }

            return rms;
        }

        /// <summary>Reads a finite stream from its start into one interleaved array; the stream is left reset.</summary>
        public static float[] ReadAll(IBGCStream stream)
        {
            if (stream.ChannelSamples == Infinite)
            {
                throw new InvalidOperationException("An endless stream cannot be read into a buffer.");
            }

            float[] samples = new float[stream.TotalSamples];
            stream.Reset();
            int offset = 0;
            int read;
            while (offset < samples.Length && (read = stream.Read(samples, offset, samples.Length - offset)) > 0)
            {
                offset += read;
            }

            stream.Reset();
            return samples;
        }
    }
}
