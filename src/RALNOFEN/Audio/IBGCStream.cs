using System;
using System.Collections.Generic;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// A stream of interleaved audio samples. Streams are built from sources (clips, synthesis)
    /// and chained through filters; a player reads them from the start after <see cref="Reset"/>.
    /// </summary>
    public interface IBGCStream : IDisposable
    {
        int Channels { get; }

        /// <summary>Samples per channel, or <see cref="RALNOFENStream.Infinite"/> for an endless stream.</summary>
        int ChannelSamples { get; }

        /// <summary>Samples over all channels, or <see cref="RALNOFENStream.Infinite"/> for an endless stream.</summary>
        int TotalSamples { get; }

        float SamplingRate { get; }

        /// <summary>Reads up to count interleaved samples into data at offset; returns how many were read (0 at the end).</summary>
        int Read(float[] data, int offset, int count);

        /// <summary>Moves the stream back to its first sample.</summary>
        void Reset();

        /// <summary>The RMS of each channel.</summary>
        IEnumerable<double> GetChannelRMS();

        /// <summary>What each channel's content asks of the presentation hardware (null where nothing is asked).</summary>
        IEnumerable<PresentationConstraints> GetPresentationConstraints();
    }
}
