// Part of the stand-in server: the data maker. `dotnet run --project stubs/Server -- --make DIR` writes into DIR
// the files that the app's libraries download (modules, images, word and question lists), each in its plainest
// working form (a blank image, a short tone or silence, JSON as the reader parses it), named as the app asks for
// them. Each task group's files are written by its own part of this partial class.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace StandInServer
{
    public static partial class DataMaker
    {
        public static void Make(string root)
        {
            WriteCognitive(root);
            WriteCognitive2(root);
            WriteMath(root);
            WriteAct(root);
            WriteAuditory(root);
            WriteVision(root);
            WritePod(root);
            WriteBattery(root);
            WriteFlow(root);
        }

        static partial void WriteCognitive(string root);
        static partial void WriteCognitive2(string root);
        static partial void WriteMath(string root);
        static partial void WriteAct(string root);
        static partial void WriteAuditory(string root);
        static partial void WriteVision(string root);
        static partial void WritePod(string root);
        static partial void WriteBattery(string root);
        static partial void WriteFlow(string root);

        private static void WriteFile(string root, string relative, byte[] bytes)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        private static void WriteText(string root, string relative, string text) =>
            WriteFile(root, relative, Encoding.UTF8.GetBytes(text));

        /// <summary>A 16-bit PCM WAV file: a sine tone of the given frequency, or silence for 0 Hz.</summary>
        private static void WriteWav(string root, string relative, double seconds, double frequency,
            int channels = 1, int sampleRate = 44100)
        {
            int frames = (int)(seconds * sampleRate);
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                int dataBytes = frames * channels * 2;
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataBytes);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataBytes);
                for (int i = 0; i < frames; i++)
                {
                    short sample = (short)(8000 * Math.Sin(2 * Math.PI * frequency * i / sampleRate));
                    for (int c = 0; c < channels; c++)
                    {
                        writer.Write(sample);
                    }
                }
                writer.Flush();
                WriteFile(root, relative, stream.ToArray());
            }
        }

        /// <summary>A blank (white) RGBA PNG image.</summary>
        private static void WritePng(string root, string relative, int width = 8, int height = 8)
        {
            byte[] raw = new byte[height * (1 + width * 4)];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = i % (1 + width * 4) == 0 ? (byte)0 : (byte)255;
            }
            byte[] compressed;
            using (var output = new MemoryStream())
            {
                using (var zlib = new ZLibStream(output, CompressionLevel.Optimal))
                {
                    zlib.Write(raw, 0, raw.Length);
                }
                compressed = output.ToArray();
            }

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                byte[] header = new byte[13];
                WriteBigEndian(header, 0, width);
                WriteBigEndian(header, 4, height);
                header[8] = 8;
                header[9] = 6;
                PngChunk(png, "IHDR", header);
                PngChunk(png, "IDAT", compressed);
                PngChunk(png, "IEND", new byte[0]);
                WriteFile(root, relative, png.ToArray());
            }
        }

        private static void PngChunk(Stream png, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, data.Length);
            png.Write(length, 0, 4);
            byte[] typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typed, 0);
            data.CopyTo(typed, 4);
            png.Write(typed, 0, typed.Length);
            uint crc = 0xffffffff;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            byte[] crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, (int)~crc);
            png.Write(crcBytes, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
