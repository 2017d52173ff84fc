// Stand-in for UnityEngine.Texture2D (Unity engine): an image held as a Color array, row 0 at the bottom as in Unity.
// Nothing is uploaded to a GPU; ImageConversion loads and encodes the pixels.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private static Texture2D red;
        private Color[] pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Resize(width, height, Color.clear);
        }

        // Blank 1x1 texture, for placeholder assets.
        internal Texture2D()
            : this(1, 1)
        {
        }

        internal TextureFormat format { get; private set; }

        // A small opaque red texture (the app returns it when an image fails to load).
        public static Texture2D redTexture
        {
            get
            {
                if (red == null)
                {
                    red = new Texture2D(4, 4);
                    red.name = "RedTexture";
                    red.Fill(Color.red);
                }
                return red;
            }
        }

        // The encoded file this texture was last loaded from (PNG or JPEG bytes), if any.
        internal byte[] EncodedBytes { get; set; }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels: array size must be at least width*height");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        // Pixels live in memory only; there is no GPU copy to update.
        public void Apply()
        {
        }

        // Copies a block of the screen into the texture. Nothing is drawn here, so the screen reads as opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int tx = destX + x;
                    int ty = destY + y;
                    if (tx >= 0 && ty >= 0 && tx < width && ty < height)
                    {
                        pixels[ty * width + tx] = Color.black;
                    }
                }
            }
        }

        internal void Resize(int newWidth, int newHeight, Color fill)
        {
            width = Math.Max(1, newWidth);
            height = Math.Max(1, newHeight);
            pixels = new Color[width * height];
            Fill(fill);
        }

        internal void Reformat(TextureFormat newFormat)
        {
            format = newFormat;
        }

        private void Fill(Color color)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }
        }
    }
}
