/*
 * Reads WAV files into in-memory clips and writes finite streams out as 16-bit PCM WAV.
 * LoadRALNOFENStream checks the path and opens the file, then hands the reader to Read. Read walks
 * the RIFF chunks, keeps the fmt fields, and on the data chunk passes the raw bytes to Decode,
 * which turns them into interleaved floats for a SimpleAudioClip. Read and Decode signal bad files
 * by throwing; the loader catches I/O, invalid-data and end-of-stream errors, logs them and
 * returns false. Any other exception propagates to the caller.
 */
using System;
using System.IO;
using System.Text;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// Reading and writing WAV files (RIFF): PCM of 8, 16, 24 or 32 bits and 32-bit float, any number of channels.
    /// </summary>
    public static class WaveEncoding
    {
        private const ushort FormatPCM = 1;
        private const ushort FormatFloat = 3;
        private const ushort FormatExtensible = 0xFFFE;

        /// <summary>Loads a WAV file as a stream; false (with the reason logged) when it is missing or unreadable.</summary>
        public static bool LoadRALNOFENStream(this string filepath, out IBGCStream stream)
        {
            stream = null;
            if (string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
            {
                UnityEngine.Debug.LogError($"Audio file not found: {filepath}");
                return false;
            }

            try
            {
                using (FileStream file = File.OpenRead(filepath))
                using (BinaryReader reader = new BinaryReader(file))
                {
                    stream = Read(reader);
                }

                return true;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is EndOfStreamException)
            {
                UnityEngine.Debug.LogError($"Unable to read audio file {filepath}: {e.Message}");
                return false;
            }
        }

        /// <summary>Writes a finite stream to a 16-bit PCM WAV file (samples clipped to full scale).</summary>
        public static bool SaveStream(string filepath, IBGCStream stream)
        {
            // An endless stream is refused before ReadAll, because the whole stream is buffered in
            // memory before the header is written.
            if (stream.ChannelSamples == RALNOFENStream.Infinite)
            {
                UnityEngine.Debug.LogError($"An endless stream cannot be saved to {filepath}");
                return false;
            }

            float[] samples = RALNOFENStream.ReadAll(stream);
            int channels = stream.Channels;
            // The header stores an integer rate, so a fractional sampling rate is rounded here.
            int sampleRate = (int)Math.Round(stream.SamplingRate);
            // Two bytes per 16-bit sample; for example, 1000 stereo frames give 2000 samples and
            // 4000 bytes.
            int dataBytes = samples.Length * 2;

            string directory = Path.GetDirectoryName(filepath);
            if (!string.IsNullOrEmpty(directory))
            {
                // GetDirectoryName is empty for a bare file name, in which case no directory is
                // created.
                Directory.CreateDirectory(directory);
            }

            using (FileStream file = File.Create(filepath))
            using (BinaryWriter writer = new BinaryWriter(file))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size covers everything after its own 8-byte header: 4 for WAVE, 24 for
                // the fmt chunk and 8 for the data header, so 4000 data bytes give 4036.
                writer.Write(36 + dataBytes);
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));
                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write(FormatPCM);
                writer.Write((ushort)channels);
                writer.Write(sampleRate);
                // Byte rate, then block align; 44100 Hz stereo gives 176400 and 4.
                writer.Write(sampleRate * channels * 2);
                writer.Write((ushort)(channels * 2));
                writer.Write((ushort)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataBytes);
                foreach (float sample in samples)
                {
                    // Scaling by 32768 maps -1.0 to -32768 exactly, while +1.0 gives 32768 and is
                    // clamped to 32767; 0.5 becomes 16384.
                    writer.Write((short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(sample * 32768.0))));
                }
            }

            return true;
        }

        private static IBGCStream Read(BinaryReader reader)
        {
            if (ReadTag(reader) != "RIFF")
            {
                throw new InvalidDataException("Not a RIFF file.");
            }

            // The RIFF size field is skipped, and the loop below relies on the real file length
            // instead.
            reader.ReadInt32();
            if (ReadTag(reader) != "WAVE")
            {
                throw new InvalidDataException("Not a WAVE file.");
            }

            ushort format = 0;
            int channels = 0;
            int sampleRate = 0;
            int bitsPerSample = 0;
            bool haveFormat = false;
            Stream input = reader.BaseStream;
            // Continues only while a full 8-byte chunk header (tag plus size) remains.
            while (input.Position + 8 <= input.Length)
            {
                string tag = ReadTag(reader);
                int size = reader.ReadInt32();
                // RIFF chunks are padded to an even length, so a chunk of size 5 is followed by 1
                // pad byte and the next chunk starts 6 bytes on.
                long next = input.Position + size + (size & 1);
                if (tag == "fmt ")
                {
                    format = reader.ReadUInt16();
                    channels = reader.ReadUInt16();
                    sampleRate = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadUInt16();
                    bitsPerSample = reader.ReadUInt16();
                    // For the extensible layout, the fields skipped next are cbSize, valid bits
                    // and channel mask; the first two bytes of the SubFormat GUID then give the
                    // real format code.
                    if (format == FormatExtensible && size >= 40)
                    {
                        reader.ReadUInt16();
                        reader.ReadUInt16();
                        reader.ReadInt32();
                        format = reader.ReadUInt16();
                    }

                    haveFormat = true;
                }
                else if (tag == "data")
                {
                    if (!haveFormat)
                    {
                        throw new InvalidDataException("The data chunk comes before the format chunk.");
                    }

                    // A truncated file yields only the bytes actually present, not the declared
                    // size.
                    int available = (int)Math.Min(size, input.Length - input.Position);
                    float[] samples = Decode(reader.ReadBytes(available), format, bitsPerSample);
                    return new SimpleAudioClip(samples, channels, sampleRate);
                }

                // Jumps past whatever part of the chunk was not read, including fmt extensions and
                // unknown chunks.
                input.Position = Math.Min(next, input.Length);
            }

            throw new InvalidDataException("No data chunk.");
        }

        private static float[] Decode(byte[] data, ushort format, int bitsPerSample)
        {
            int bytes = bitsPerSample / 8;
            // A trailing partial sample is dropped, and Math.Max keeps the division defined when
            // bitsPerSample is below 8.
            float[] samples = new float[data.Length / Math.Max(1, bytes)];
            for (int i = 0; i < samples.Length; i++)
            {
                int at = i * bytes;
                if (format == FormatFloat && bitsPerSample == 32)
                {
                    samples[i] = BitConverter.ToSingle(data, at);
                }
                else if (format == FormatPCM)
                {
                    switch (bitsPerSample)
                    {
                        case 8:
                            // 8-bit PCM is unsigned and centred on 128, so 0 maps to -1 and 255 to
                            // 0.9921875.
                            samples[i] = (data[at] - 128) / 128f;
                            break;
                        case 16:
                            samples[i] = BitConverter.ToInt16(data, at) / 32768f;
                            break;
                        case 24:
                            // The three little-endian bytes go into the top of an int, and the
                            // arithmetic shift right sign-extends them; bytes 00 00 80 give
                            // -8388608 and so -1.0.
                            samples[i] = ((data[at] << 8 | data[at + 1] << 16 | data[at + 2] << 24) >> 8) / 8388608f;
                            break;
                        case 32:
                            samples[i] = BitConverter.ToInt32(data, at) / 2147483648f;
                            break;
                        default:
                            throw new InvalidDataException($"Unsupported PCM sample size: {bitsPerSample} bits.");
                    }
                }
                else
                {
                    throw new InvalidDataException($"Unsupported WAV format {format} ({bitsPerSample} bits).");
                }
            }

            return samples;
        }

        /// <summary>
        /// Near the end of the stream fewer than 4 bytes may be read, giving a shorter string that
        /// matches no tag.
        /// </summary>
        private static string ReadTag(BinaryReader reader) => Encoding.ASCII.GetString(reader.ReadBytes(4));
    }
}
