/*
 * Encodes interleaved float samples into an Ogg Vorbis stream written to output. The constructor
 * writes the three header packets, with the identification header alone on the first page.
 * CompressSamples splits incoming samples per channel into pending lists and encodes a block
 * whenever 256 samples are waiting; each block advances by 128, so blocks overlap by half. Encoded
 * packets collect in pagePackets until WritePage flushes them as one Ogg page. Dispose must be
 * called last to pad and encode the remaining samples and write the end-of-stream page. The static
 * tables are built once and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// Writes samples to a stream as Ogg Vorbis while they come in. A plain encoder: one short block size, a flat
    /// floor per block at the block's peak and the spectrum quantized against it with one Huffman codebook.
    /// </summary>
    public class OggCompressor : IDisposable
    {
        private const int BlockExponent = 8;
        private const int BlockSize = 1 << BlockExponent;
        private const int Half = BlockSize / 2;
        /// <summary>
        /// Spectrum partitions of 16 coefficients each, so a block's 128 coefficients make 8
        /// partitions.
        /// </summary>
        private const int PartitionSize = 16;
        /// <summary>
        /// A page is written once its waiting packets total at least this many bytes.
        /// </summary>
        private const int PagePacketBytes = 4096;

        private static readonly double[] window = new double[BlockSize];
        /// <summary>
        /// Half rows of BlockSize entries each; row k is the k-th transform basis vector.
        /// </summary>
        private static readonly double[] mdct = new double[Half * BlockSize];
        private static readonly double[] floorLevels = new double[256];
        private static readonly uint[] crcTable = new uint[256];

        private readonly Stream output;
        private readonly int channels;
        private readonly int maxResidue;
        private readonly int[] residueLengths;
        private readonly uint[] residueCodes;
        private readonly List<float>[] pending;
        private readonly List<byte[]> pagePackets = new List<byte[]>();
        private readonly int serial = Environment.TickCount;
        private int pageSequence;
        /// <summary>
        /// Frames given so far per channel; this becomes the granule position of the final page.
        /// </summary>
        private long samplesIn;
        /// <summary>
        /// Audio packets encoded so far; this sets the granule position of each flushed page.
        /// </summary>
        private long packetsOut;
        private bool finished;

        static OggCompressor()
        {
            for (int n = 0; n < BlockSize; n++)
            {
                // The window sin(π/2 · sin²((n + 0.5)π/N)) is symmetric, near 0 at both ends of
                // the block and 1 in the middle.
                double s = Math.Sin((n + 0.5) / BlockSize * Math.PI);
                window[n] = Math.Sin(Math.PI / 2 * s * s);
                for (int k = 0; k < Half; k++)
                {
                    // The basis is offset by N/4 + 1/2 samples within the block.
                    mdct[k * BlockSize + n] = Math.Cos(2 * Math.PI / BlockSize * (n + 0.5 + BlockSize / 4.0) * (k + 0.5));
                }
            }
            // Vorbis' floor1_inverse_dB_table: a geometric series up to 1.
            for (int i = 0; i < 256; i++)
            {
                floorLevels[i] = 1.0649863e-07 * Math.Pow(1.0649863, i);
            }
            for (uint i = 0; i < 256; i++)
            {
                // Each byte is shifted through eight steps, top bit first, to build the table that
                // WritePage folds the page bytes through.
                uint r = i << 24;
                for (int k = 0; k < 8; k++)
                {
                    r = (r & 0x80000000) != 0 ? (r << 1) ^ 0x04c11db7 : r << 1;
                }
                crcTable[i] = r;
            }
        }

        /// <param name="quality">0 (smallest) to 1 (finest quantization).</param>
        public OggCompressor(Stream output, int channels, int sampleRate, float quality)
        {
            this.output = output;
            this.channels = channels;
            // Quality is clamped to 0..1 and mapped linearly onto the largest residue magnitude: 0
            // gives 8, 0.5 gives 68 and 1 gives 128. The residue codebook then has 2 × maxResidue
            // + 1 entries.
            maxResidue = 8 + (int)(Math.Max(0f, Math.Min(1f, quality)) * 120);
            residueLengths = HuffmanLengths(maxResidue);
            residueCodes = Codewords(residueLengths);
            pending = new List<float>[channels];
            for (int c = 0; c < channels; c++)
            {
                // Half a block of silence first, so that the first decoded sample is the first sample given.
                pending[c] = new List<float>(new float[Half]);
            }

            pagePackets.Add(IdentificationHeader(sampleRate));
            // Flag 0x02 marks the first page of the stream, which holds only the identification
            // header; the other two headers share the next page. Both pages have granule 0.
            WritePage(0, 0x02);
            pagePackets.Add(CommentHeader());
            pagePackets.Add(SetupHeader());
            WritePage(0, 0);
        }

        /// <summary>
        /// Encodes samples (interleaved when there are several channels).
        /// </summary>
        public void CompressSamples(float[] samples)
        {
            // A trailing partial frame in samples is ignored.
            int frames = samples.Length / channels;
            for (int c = 0; c < channels; c++)
            {
                for (int i = 0; i < frames; i++)
                {
                    pending[c].Add(samples[i * channels + c]);
                }
            }
            samplesIn += frames;
            // Each block consumes only Half samples, so once 256 samples are waiting, another
            // block is encoded for every further 128.
            while (pending[0].Count >= BlockSize)
            {
                EncodeBlock();
            }
        }

        /// <summary>
        /// Encodes what is left and ends the Ogg stream. The stream itself stays open.
        /// </summary>
        public void Dispose()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            // Enough packets are encoded for the decoded output to cover every sample given, with
            // the blocks filled out with zeros. For example, 300 frames give (300 + 127) / 128 =
            // 3, so packets 0 to 3 are encoded; with no samples, none are.
            long lastPacket = samplesIn > 0 ? (samplesIn + Half - 1) / Half : -1;
            while (packetsOut <= lastPacket)
            {
                foreach (var buffer in pending)
                {
                    while (buffer.Count < BlockSize)
                    {
                        buffer.Add(0);
                    }
                }
                EncodeBlock();
            }
            // The last page carries flag 0x04 (end of stream) and granule samplesIn, which tells a
            // decoder where the real samples end inside the zero-padded last block.
            WritePage(samplesIn, 0x04);
            output.Flush();
        }

        private void EncodeBlock()
        {
            var bits = new BitWriter();
            // This first bit marks an audio packet; with a single mode and only short blocks, no
            // mode number or window flags follow.
            bits.Write(0, 1);
            var residues = new int[channels][];
            for (int c = 0; c < channels; c++)
            {
                var coefficients = new double[Half];
                double peak = 0;
                for (int k = 0; k < Half; k++)
                {
                    double sum = 0;
                    for (int n = 0; n < BlockSize; n++)
                    {
                        // Coefficient k is the windowed 256-sample block projected onto basis row
                        // k.
                        sum += mdct[k * BlockSize + n] * window[n] * pending[c][n];
                    }
                    coefficients[k] = sum * 2 / Half;
                    peak = Math.Max(peak, Math.Abs(coefficients[k]));
                }
                // Dropping Half samples leaves the second half of this block as the first half of
                // the next.
                pending[c].RemoveRange(0, Half);

                // An all-zero block sends only a floor-unused bit, and the channel gets no residue
                // in this packet.
                if (peak == 0)
                {
                    bits.Write(0, 1);
                    continue;
                }
                // y is the smallest floor index whose level times maxResidue reaches the peak, so
                // the largest coefficient quantizes to at most maxResidue. The clamp keeps y
                // within 8 bits, and the residue clamp below covers peaks beyond the table.
                int y = (int)Math.Ceiling(Math.Log(peak / maxResidue / floorLevels[0]) / Math.Log(1.0649863));
                y = Math.Max(0, Math.Min(255, y));
                bits.Write(1, 1);
                // The floor's two points get the same y, so the floor is flat across the block.
                bits.Write(y, 8);
                bits.Write(y, 8);
                residues[c] = new int[Half];
                for (int k = 0; k < Half; k++)
                {
                    // Each coefficient is divided by the flat floor level and rounded.
                    int r = (int)Math.Round(coefficients[k] / floorLevels[y]);
                    residues[c][k] = Math.Max(-maxResidue, Math.Min(maxResidue, r));
                }
            }

            // Residue type 1: per partition a class word for each channel (0 = silent, 1 = coded), then the values.
            for (int start = 0; start < Half; start += PartitionSize)
            {
                // A partition is coded for a channel only if one of its 16 residues is nonzero;
                // channels with no residue write no class word at all.
                var coded = new bool[channels];
                for (int c = 0; c < channels; c++)
                {
                    if (residues[c] == null)
                    {
                        continue;
                    }
                    for (int k = start; k < start + PartitionSize; k++)
                    {
                        coded[c] |= residues[c][k] != 0;
                    }
                    // Written as one raw bit, which matches the two one-bit codewords of codebook
                    // 0.
                    bits.Write(coded[c] ? 1 : 0, 1);
                }
                for (int c = 0; c < channels; c++)
                {
                    for (int k = start; coded[c] && k < start + PartitionSize; k++)
                    {
                        // The residue is shifted into 0..2·maxResidue: with maxResidue 8, a
                        // residue of -3 becomes entry 5.
                        int entry = residues[c][k] + maxResidue;
                        bits.WriteCode(residueCodes[entry], residueLengths[entry]);
                    }
                }
            }

            pagePackets.Add(bits.ToArray());
            packetsOut++;
            int size = 0;
            foreach (var packet in pagePackets)
            {
                size += packet.Length;
            }
            // A page is also flushed when 100 packets are waiting. Its granule is the index of its
            // last packet times Half, so after 10 packets it is 9 × 128 = 1152.
            if (size >= PagePacketBytes || pagePackets.Count >= 100)
            {
                WritePage((packetsOut - 1) * Half, 0);
            }
        }

        private byte[] IdentificationHeader(int sampleRate)
        {
            var bits = new BitWriter();
            // Packet type 1 and "vorbis", then version 0, channels, rate, three zero bitrate
            // fields, both block sizes as 2^8 = 256, and the framing bit.
            bits.Write(1, 8);
            bits.WriteAscii("vorbis");
            bits.Write(0, 32);
            bits.Write(channels, 8);
            bits.Write(sampleRate, 32);
            bits.Write(0, 32);
            bits.Write(0, 32);
            bits.Write(0, 32);
            bits.Write(BlockExponent, 4);
            bits.Write(BlockExponent, 4);
            bits.Write(1, 1);
            return bits.ToArray();
        }

        private static byte[] CommentHeader()
        {
            const string vendor = "RALNOFEN OggCompressor";
            var bits = new BitWriter();
            // Packet type 3, the vendor string preceded by its length, zero user comments and the
            // framing bit.
            bits.Write(3, 8);
            bits.WriteAscii("vorbis");
            bits.Write(vendor.Length, 32);
            bits.WriteAscii(vendor);
            bits.Write(0, 32);
            bits.Write(1, 1);
            return bits.ToArray();
        }

        private byte[] SetupHeader()
        {
            var bits = new BitWriter();
            bits.Write(5, 8);
            bits.WriteAscii("vorbis");
            bits.Write(1, 8); // two codebooks
            // Codebook 0: the residue class words, one bit each.
            bits.Write(0x564342, 24);
            // Codebook 0 has dimension 1 and 2 entries, is neither ordered nor sparse, stores both
            // lengths as 1 (written as length - 1) and has no value lookup.
            bits.Write(1, 16);
            bits.Write(2, 24);
            bits.Write(0, 2);
            bits.Write(0, 5);
            bits.Write(0, 5);
            bits.Write(0, 4);
            // Codebook 1: residue values -maxResidue..maxResidue.
            int entries = residueLengths.Length;
            bits.Write(0x564342, 24);
            bits.Write(1, 16);
            bits.Write(entries, 24);
            bits.Write(0, 2);
            foreach (int length in residueLengths)
            {
                // Code lengths are stored minus one, in 5 bits each.
                bits.Write(length - 1, 5);
            }
            bits.Write(1, 4);
            // Lookup type 1 with a minimum of -maxResidue and a delta of 1, both packed as Vorbis
            // floats, so entry i decodes to i - maxResidue.
            bits.Write(0x80000000L | (788L << 21) | (uint)maxResidue, 32);
            bits.Write((788L << 21) | 1, 32);
            int valueBits = 0;
            // valueBits is the bit count of entries - 1; for example, 17 entries need 5 bits.
            while ((entries - 1) >> valueBits != 0)
            {
                valueBits++;
            }
            bits.Write(valueBits - 1, 4);
            bits.Write(0, 1);
            for (int i = 0; i < entries; i++)
            {
                // Multiplicand i for entry i, so the values run evenly upward from the minimum.
                bits.Write(i, valueBits);
            }
            // Time domain transforms: one, unused.
            bits.Write(0, 6);
            bits.Write(0, 16);
            // Floor 1 without partitions: a line between X = 0 and X = Half.
            bits.Write(0, 6);
            // One floor of type 1 with no partitions. Multiplier 1 makes the Y values take 8 bits,
            // and 7 range bits put the end X at 2^7 = Half.
            bits.Write(1, 16);
            bits.Write(0, 5);
            bits.Write(0, 2);
            bits.Write(BlockExponent - 1, 4);
            // Residue type 1 over the whole spectrum; class 1 decodes pass 0 with codebook 1.
            bits.Write(0, 6);
            bits.Write(1, 16);
            // The residue begins at 0, ends at Half and uses partitions of PartitionSize, with two
            // classifications read from codebook 0. Class 0 has no passes; class 1 has only pass
            // 0, decoded with codebook 1.
            bits.Write(0, 24);
            bits.Write(Half, 24);
            bits.Write(PartitionSize - 1, 24);
            bits.Write(1, 6);
            bits.Write(0, 8);
            bits.Write(0, 4);
            bits.Write(1, 4);
            bits.Write(1, 8);
            // Mapping 0: one submap, no coupling.
            bits.Write(0, 6);
            bits.Write(0, 16);
            // Mapping type 0 with no submap or coupling flags, then floor 0 and residue 0 for its
            // single submap.
            bits.Write(0, 4);
            bits.Write(0, 24);
            // Mode 0: short blocks, mapping 0.
            bits.Write(0, 6);
            // Block flag 0 (short), window and transform types 0, mapping 0, then the framing bit.
            bits.Write(0, 1);
            bits.Write(0, 32);
            bits.Write(0, 8);
            bits.Write(1, 1);
            return bits.ToArray();
        }

        private void WritePage(long granule, byte flags)
        {
            var segments = new List<byte>();
            var body = new MemoryStream();
            foreach (var packet in pagePackets)
            {
                int length = packet.Length;
                // Ogg lacing: a 600-byte packet becomes segments 255, 255 and 90, and a packet of
                // exactly 255 bytes gets a closing 0 segment.
                for (; length >= 255; length -= 255)
                {
                    segments.Add(255);
                }
                segments.Add((byte)length);
                body.Write(packet, 0, packet.Length);
            }
            pagePackets.Clear();

            // A 27-byte header, then the segment table, then the packet bodies. The version byte
            // stays 0, and the checksum field stays 0 until the checksum over the whole page is
            // stored in it.
            var page = new byte[27 + segments.Count + body.Length];
            Encoding.ASCII.GetBytes("OggS").CopyTo(page, 0);
            page[5] = flags;
            BitConverter.GetBytes(granule).CopyTo(page, 6);
            BitConverter.GetBytes(serial).CopyTo(page, 14);
            BitConverter.GetBytes(pageSequence++).CopyTo(page, 18);
            page[26] = (byte)segments.Count;
            segments.CopyTo(page, 27);
            body.ToArray().CopyTo(page, 27 + segments.Count);
            uint crc = 0;
            foreach (byte b in page)
            {
                // Table-driven checksum over every page byte, top byte first.
                crc = (crc << 8) ^ crcTable[((crc >> 24) ^ b) & 0xff];
            }
            BitConverter.GetBytes(crc).CopyTo(page, 22);
            output.Write(page, 0, page.Length);
        }

        /// <summary>
        /// Huffman code lengths for the values -max..max, small values being the likeliest.
        /// </summary>
        private static int[] HuffmanLengths(int max)
        {
            var lengths = new int[2 * max + 1];
            var groups = new List<(double weight, List<int> leaves)>();
            for (int i = 0; i < lengths.Length; i++)
            {
                // Weight 1/(1 + |v|)² for value v = i - max, so small magnitudes get short codes.
                double magnitude = 1 + Math.Abs(i - max);
                groups.Add((1 / (magnitude * magnitude), new List<int> { i }));
            }
            while (groups.Count > 1)
            {
                // Huffman merging of the two lightest groups: each merge puts its leaves one level
                // deeper, so a leaf's code length is the number of merges it takes part in. With
                // max 1, ±1 weigh 1/4 and 0 weighs 1; ±1 merge first and then join 0, giving
                // lengths 2, 1, 2.
                groups.Sort((a, b) => a.weight.CompareTo(b.weight));
                var merged = groups[0].leaves;
                merged.AddRange(groups[1].leaves);
                foreach (int leaf in merged)
                {
                    lengths[leaf]++;
                }
                groups.Add((groups[0].weight + groups[1].weight, merged));
                groups.RemoveRange(0, 2);
            }
            return lengths;
        }

        /// <summary>
        /// The codewords that a Vorbis decoder assigns to these lengths: entry by entry, the lowest free leaf.
        /// </summary>
        private static uint[] Codewords(int[] lengths)
        {
            var codes = new uint[lengths.Length];
            // available[i] holds the next free codeword of length i, left-aligned in 32 bits.
            // Entry 0 takes the all-zero code and frees the sibling branch at each length up to
            // its own.
            var available = new uint[33];
            for (int i = 1; i <= lengths[0]; i++)
            {
                available[i] = 1u << (32 - i);
            }
            for (int e = 1; e < lengths.Length; e++)
            {
                int z = lengths[e];
                // The entry takes the deepest free node no longer than its own length.
                while (z > 0 && available[z] == 0)
                {
                    z--;
                }
                uint taken = available[z];
                available[z] = 0;
                codes[e] = (uint)((ulong)taken >> (32 - lengths[e]));
                // Taking a node shorter than the entry's length leaves its right-hand siblings
                // free at each deeper length. With lengths 2, 1, 2 the codes come out as 00, 1,
                // 01.
                for (int y = lengths[e]; y > z; y--)
                {
                    available[y] = taken + (1u << (32 - y));
                }
            }
            return codes;
        }

        /// <summary>
        /// Packs bits the Vorbis way: least significant bit first.
        /// </summary>
        private sealed class BitWriter
        {
            private readonly List<byte> bytes = new List<byte>();
            private int count;

            public void Write(long value, int bits)
            {
                // Bits go in lowest first, each into the lowest free bit of the current byte, with
                // a new byte started every 8 bits.
                for (int i = 0; i < bits; i++, count++)
                {
                    if (count % 8 == 0)
                    {
                        bytes.Add(0);
                    }
                    if (((value >> i) & 1) != 0)
                    {
                        bytes[bytes.Count - 1] |= (byte)(1 << (count % 8));
                    }
                }
            }

            /// <summary>A Huffman codeword, its first bit first.</summary>
            public void WriteCode(uint code, int length)
            {
                // Codewords go out first bit first, because a decoder walks the code tree one bit
                // at a time from its root.
                for (int i = length - 1; i >= 0; i--)
                {
                    Write((code >> i) & 1, 1);
                }
            }

            public void WriteAscii(string text)
            {
                foreach (char c in text)
                {
                    Write(c, 8);
                }
            }

            public byte[] ToArray() => bytes.ToArray();
        }
    }
}
