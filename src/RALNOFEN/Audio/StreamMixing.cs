/*
 * Holds rules shared by composite streams. The output takes the widest channel count and the first
 * stream's sampling rate. CheckCompatible limits added streams to matching rates and widths.
 * ReadFrames widens mono input while copying or summing. CombineConstraints merges presentation
 * constraints channel by channel.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// Shared rules for streams built from several streams: the widest channel count wins, a mono stream feeds every channel.
    /// </summary>
    internal static class StreamMixing
    {
        public static int Channels(IReadOnlyList<IBGCStream> streams) =>
            streams.Count == 0 ? 1 : streams.Max(s => s.Channels);

        public static float SamplingRate(IReadOnlyList<IBGCStream> streams) =>
            streams.Count == 0 ? RALNOFENStream.DefaultSamplingRate : streams[0].SamplingRate;

        public static void CheckCompatible(IReadOnlyList<IBGCStream> streams, IBGCStream added)
        {
            if (streams.Count > 0 && streams[0].SamplingRate != added.SamplingRate)
            {
                throw new System.ArgumentException($"Streams of different sampling rates cannot be combined ({streams[0].SamplingRate} and {added.SamplingRate}).");
            }

            // Streams wider than stereo are refused. A non-mono stream must match every non-mono
            // stream already present, so a set holds only mono streams or mono plus stereo.
            if (added.Channels > 2 || (added.Channels != 1 && streams.Any(s => s.Channels != 1 && s.Channels != added.Channels)))
            {
                throw new System.ArgumentException($"A stream of {added.Channels} channels cannot be combined with these streams.");
            }
        }

        /// <summary>Reads frames of a stream into an output of outChannels, copying a mono stream to every channel.</summary>
        public static int ReadFrames(IBGCStream stream, int outChannels, float[] scratch, int frames, float[] output, int outputOffset, bool add)
        {
            int inChannels = stream.Channels;
            // Integer division drops a partial frame. scratch must hold frames·inChannels values,
            // and output needs room for frames·outChannels values from outputOffset.
            int readFrames = stream.Read(scratch, 0, frames * inChannels) / inChannels;
            for (int i = 0; i < readFrames; i++)
            {
                for (int c = 0; c < outChannels; c++)
                {
                    float value = scratch[i * inChannels + (inChannels == 1 ? 0 : c)];
                    int index = outputOffset + i * outChannels + c;
                    // With add set, values are summed into the output for mixing; otherwise they
                    // overwrite it, as concatenation needs.
                    output[index] = add ? output[index] + value : value;
                }
            }

            return readFrames;
        }

        public static IEnumerable<PresentationConstraints> CombineConstraints(IReadOnlyList<IBGCStream> streams, int channels)
        {
            PresentationConstraints[] combined = new PresentationConstraints[channels];
            foreach (IBGCStream stream in streams)
            {
                PresentationConstraints[] own = stream.GetPresentationConstraints().ToArray();
                for (int c = 0; c < channels && own.Length > 0; c++)
                {
                    // A one-entry list, as from a mono stream, applies to every channel; a null
                    // entry gives way to the other side in Combine.
                    combined[c] = PresentationConstraints.Combine(combined[c], own[own.Length == 1 ? 0 : c]);
                }
            }

            return combined;
        }
    }
}
