// Stand-in for UnityEngine.ImageConversion (Unity engine): PNG/JPEG bytes to and from a Texture2D,
// decoded with StbImageSharp and encoded with StbImageWriteSharp. Texture rows run bottom-up as in Unity.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        /// <summary>
        /// markNonReadable is ignored in this stub and the pixels stay readable, whereas Unity
        /// drops the readable copy of the pixels when it is true.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null)
            {
                return false;
            }
            bool jpeg = data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (System.Exception)
            {
                return false;
            }
            int w = image.Width;
            int h = image.Height;
            tex.Resize(w, h, Color.clear);
            var pixels = new Color[w * h];
            byte[] bytes = image.Data;
            for (int row = 0; row < h; row++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = (row * w + x) * 4;
                    pixels[(h - 1 - row) * w + x] = new Color32(bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3]);
                }
            }
            tex.SetPixels(pixels);
            tex.Reformat(jpeg ? TextureFormat.RGB24 : TextureFormat.RGBA32);
            tex.EncodedBytes = data;
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width;
            int h = tex.height;
            Color[] pixels = tex.GetPixels();
            var raw = new byte[w * h * 4];
            int p = 0;
            for (int row = h - 1; row >= 0; row--)
            {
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
            new ImageWriter().WritePng(raw, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, output);
            return output.ToArray();
        }
    }
}
