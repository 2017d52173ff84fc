/*
 * Builds sprites filled with Perlin noise. Each call samples a fresh random region of the noise
 * plane, so repeated calls differ. The scratchy variant averages a normal field with a second
 * field stretched along x and compressed along y.
 */
using UnityEngine;

namespace Vision
{
    public static class PerlinNoiseCreator
    {
        public static Sprite GetNewSprite(int w, int h, float scaler = 20)
        {
            // Linear color space and no mipmaps. Each pixel stores the noise value in red, with
            // green and blue nudged by a small constant in opposite directions.
            var tex = new Texture2D(w, h, TextureFormat.RGB24, false, true);
            var colors = new Color[w * h];
            var offset_x = Random.Range(-100 * scaler, 100 * scaler);
            var offset_y = Random.Range(-100 * scaler, 100 * scaler);

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Dividing by w and h makes the texture span scaler noise units whatever its
                    // size. For example, w 256, scaler 20 and x 128 sample 10 units past offset_x.
                    float xCoord = offset_x + scaler * x / w;
                    float yCoord = offset_y + scaler * y / h;
                    var s = Mathf.PerlinNoise(xCoord, yCoord);
                    const float pe = -0.0013071896f;
                    colors[y * w + x] = new Color(s, s - pe, s + pe);
                }
            }
            tex.SetPixels(colors);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2());
        }

        public static Sprite GetNewScratchySprite(int w, int h, float scalerBase = 20, float stretch = 0.25f, float squeeze = 4f)
        {
            var tex = new Texture2D(w, h, TextureFormat.RGB24, false, true);
            var colors = new Color[w * h];
            var offset1x = UnityEngine.Random.Range(-100 * scalerBase, 100 * scalerBase);
            var offset1y = UnityEngine.Random.Range(-100 * scalerBase, 100 * scalerBase);
            var offset2x = UnityEngine.Random.Range(-100 * scalerBase, 100 * scalerBase);
            var offset2y = UnityEngine.Random.Range(-100 * scalerBase, 100 * scalerBase);

            const float pe = -0.0013071896f;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float rot1x = offset1x + scalerBase * x / w;
                    float rot1y = offset1y + scalerBase * y / h;
                    // With stretch 0.25 and squeeze 4, the second field changes four times slower
                    // along x and four times faster along y, which gives horizontal streaks.
                    float rot2x = offset2x + stretch * scalerBase * x / w;
                    float rot2y = offset2y + squeeze * scalerBase * y / h;
                    var s = 0.5f * (Mathf.PerlinNoise(rot1x, rot1y) + Mathf.PerlinNoise(rot2x, rot2y));
                    colors[y * w + x] = new Color(s, s - pe, s + pe);
                }
            }
            tex.SetPixels(colors);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2());
        }
    }

}
