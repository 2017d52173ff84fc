using UnityEngine;
using UnityEngine.UI;

namespace PL
{
    /// <summary>
    /// A patch of visual noise behind a stimulus: each pixel a random luminance around mean grey, drawn into its
    /// Image's sprite.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class NoiseZone : MonoBehaviour
    {
        private const int MaxTextureSize = 1024;

        private Texture2D texture;

        public RectTransform RectTransform
        {
            get { return (RectTransform)transform; }
        }

        /// <summary>
        /// Draws a new noise sample: pixel luminances spread evenly over 0.5 ± noiseContrast / 2 (0 gives plain mean grey).
        /// </summary>
        public void SetNewFeatures(float noiseContrast)
        {
            // Clamped so that every pixel luminance stays within 0–1.
            float contrast = Mathf.Clamp01(noiseContrast);
            Rect rect = RectTransform.rect;
            // The texture follows the rect in whole pixels, at least 1 and at most 1024 per side,
            // e.g. 1500.4 wide becomes 1024.
            int width = Mathf.Clamp(Mathf.RoundToInt(rect.width), 1, MaxTextureSize);
            int height = Mathf.Clamp(Mathf.RoundToInt(rect.height), 1, MaxTextureSize);

            Image image = GetComponent<Image>();
            // The texture is reused when its size is unchanged; otherwise the old sprite and
            // texture are destroyed before new ones replace them.
            if (texture == null || texture.width != width || texture.height != height)
            {
                if (texture != null)
                {
                    Destroy(image.sprite);
                    Destroy(texture);
                }
                texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                texture.name = "Noise";
                image.sprite = Sprite.Create(texture, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f));
            }

            // Seeded from Unity's generator, so that a run seeded there draws the same noise.
            System.Random random = new System.Random(Random.Range(int.MinValue, int.MaxValue));
            Color[] pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                // Contrast 0.4 gives luminances in [0.3, 0.7).
                float luminance = 0.5f + contrast * ((float)random.NextDouble() - 0.5f);
                pixels[i] = new Color(luminance, luminance, luminance, 1f);
            }
            texture.SetPixels(pixels);
            texture.Apply();
        }
    }
}
