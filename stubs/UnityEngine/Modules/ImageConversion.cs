// Stand-in for UnityEngine.ImageConversion (Unity engine): PNG/JPEG bytes to and from a Texture2D.
// PNG is fully decoded (8- and 16-bit, any colour type, not interlaced) and encoded as 8-bit RGBA;
// for JPEG and interlaced PNG only the size is read and the pixels are left mid-grey.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null)
            {
                return false;
            }
            if (StartsWith(data, PngSignature))
            {
                if (!DecodePng(tex, data))
                {
                    return false;
                }
                tex.Reformat(TextureFormat.RGBA32);
            }
            else if (data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF)
            {
                if (!ReadJpegSize(data, out int w, out int h))
                {
                    return false;
                }
                tex.Resize(w, h, new Color(0.5f, 0.5f, 0.5f, 1f));
                tex.Reformat(TextureFormat.RGB24);
            }
            else
            {
                return false;
            }
            tex.EncodedBytes = data;
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width;
            int h = tex.height;
            Color[] pixels = tex.GetPixels();
            var raw = new byte[(w * 4 + 1) * h];
            int p = 0;
            for (int row = h - 1; row >= 0; row--)
            {
                raw[p++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[row * w + x];
                    raw[p++] = c.r;
                    raw[p++] = c.g;
                    raw[p++] = c.b;
                    raw[p++] = c.a;
                }
            }
            var output = new MemoryStream();
            output.Write(PngSignature, 0, PngSignature.Length);
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)w);
            WriteBigEndian(header, 4, (uint)h);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(output, "IHDR", header);
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }
            WriteChunk(output, "IDAT", compressed.ToArray());
            WriteChunk(output, "IEND", Array.Empty<byte>());
            return output.ToArray();
        }

        private static bool DecodePng(Texture2D tex, byte[] data)
        {
            int width = 0, height = 0, bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null;
            byte[] paletteAlpha = null;
            var idat = new MemoryStream();
            int pos = PngSignature.Length;
            while (pos + 8 <= data.Length)
            {
                int length = (int)ReadBigEndian(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (length < 0 || start + length > data.Length)
                {
                    return false;
                }
                if (type == "IHDR" && length >= 13)
                {
                    width = (int)ReadBigEndian(data, start);
                    height = (int)ReadBigEndian(data, start + 4);
                    bitDepth = data[start + 8];
                    colorType = data[start + 9];
                    interlace = data[start + 12];
                }
                else if (type == "PLTE")
                {
                    palette = new byte[length];
                    Array.Copy(data, start, palette, 0, length);
                }
                else if (type == "tRNS")
                {
                    paletteAlpha = new byte[length];
                    Array.Copy(data, start, paletteAlpha, 0, length);
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, start, length);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos = start + length + 4;
            }
            if (width <= 0 || height <= 0)
            {
                return false;
            }
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || (colorType == 3 && palette == null))
            {
                return false;
            }
            if (interlace != 0)
            {
                tex.Resize(width, height, new Color(0.5f, 0.5f, 0.5f, 1f));
                return true;
            }
            byte[] raw;
            try
            {
                idat.Position = 0;
                using var zlib = new ZLibStream(idat, CompressionMode.Decompress);
                using var inflated = new MemoryStream();
                zlib.CopyTo(inflated);
                raw = inflated.ToArray();
            }
            catch (InvalidDataException)
            {
                return false;
            }
            int bitsPerPixel = channels * bitDepth;
            int stride = (width * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            if (raw.Length < (stride + 1) * height)
            {
                return false;
            }
            tex.Resize(width, height, Color.clear);
            var pixels = new Color[width * height];
            var previous = new byte[stride];
            var line = new byte[stride];
            for (int row = 0; row < height; row++)
            {
                int offset = row * (stride + 1);
                Unfilter(raw[offset], raw, offset + 1, line, previous, bpp);
                for (int x = 0; x < width; x++)
                {
                    pixels[(height - 1 - row) * width + x] = ReadPixel(line, x, colorType, bitDepth, channels, palette, paletteAlpha);
                }
                (previous, line) = (line, previous);
            }
            tex.SetPixels(pixels);
            return true;
        }

        private static void Unfilter(int filter, byte[] raw, int start, byte[] line, byte[] previous, int bpp)
        {
            for (int i = 0; i < line.Length; i++)
            {
                int a = i >= bpp ? line[i - bpp] : 0;
                int b = previous[i];
                int c = i >= bpp ? previous[i - bpp] : 0;
                int predictor = filter switch
                {
                    1 => a,
                    2 => b,
                    3 => (a + b) / 2,
                    4 => Paeth(a, b, c),
                    _ => 0,
                };
                line[i] = (byte)(raw[start + i] + predictor);
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static Color ReadPixel(byte[] line, int x, int colorType, int bitDepth, int channels, byte[] palette, byte[] paletteAlpha)
        {
            var s = new float[channels];
            for (int ch = 0; ch < channels; ch++)
            {
                s[ch] = Sample(line, x * channels + ch, bitDepth, out int index);
                if (colorType == 3)
                {
                    int i = index * 3;
                    float alpha = paletteAlpha != null && index < paletteAlpha.Length ? paletteAlpha[index] / 255f : 1f;
                    return i + 2 < palette.Length ? new Color(palette[i] / 255f, palette[i + 1] / 255f, palette[i + 2] / 255f, alpha) : Color.clear;
                }
            }
            return colorType switch
            {
                0 => new Color(s[0], s[0], s[0], 1f),
                2 => new Color(s[0], s[1], s[2], 1f),
                4 => new Color(s[0], s[0], s[0], s[1]),
                _ => new Color(s[0], s[1], s[2], s[3]),
            };
        }

        // One sample of the given bit depth, scaled to [0, 1]; 'raw' is its integer value (palette index).
        private static float Sample(byte[] line, int sampleIndex, int bitDepth, out int raw)
        {
            if (bitDepth == 8)
            {
                raw = line[sampleIndex];
                return raw / 255f;
            }
            if (bitDepth == 16)
            {
                raw = (line[sampleIndex * 2] << 8) | line[sampleIndex * 2 + 1];
                return raw / 65535f;
            }
            int bit = sampleIndex * bitDepth;
            int shift = 8 - bitDepth - bit % 8;
            raw = (line[bit / 8] >> shift) & ((1 << bitDepth) - 1);
            return raw / (float)((1 << bitDepth) - 1);
        }

        private static bool ReadJpegSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            int pos = 2;
            while (pos + 9 < data.Length)
            {
                if (data[pos] != 0xFF)
                {
                    pos++;
                    continue;
                }
                int marker = data[pos + 1];
                int length = (data[pos + 2] << 8) | data[pos + 3];
                bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (startOfFrame)
                {
                    height = (data[pos + 5] << 8) | data[pos + 6];
                    width = (data[pos + 7] << 8) | data[pos + 8];
                    return width > 0 && height > 0;
                }
                pos += 2 + length;
            }
            return false;
        }

        private static void WriteChunk(Stream output, string type, byte[] body)
        {
            var lengthBytes = new byte[4];
            WriteBigEndian(lengthBytes, 0, (uint)body.Length);
            output.Write(lengthBytes, 0, 4);
            var typed = new byte[4 + body.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
            Array.Copy(body, 0, typed, 4, body.Length);
            output.Write(typed, 0, typed.Length);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, Crc32.Compute(typed, 0, typed.Length));
            output.Write(crc, 0, 4);
        }

        private static uint ReadBigEndian(byte[] data, int offset)
        {
            return (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
        }

        private static void WriteBigEndian(byte[] data, int offset, uint value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        private static bool StartsWith(byte[] data, byte[] prefix)
        {
            if (data.Length < prefix.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
