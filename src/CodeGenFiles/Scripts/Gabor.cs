using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Gabor patch: a sinusoidal grating under a Gaussian envelope, drawn on mean grey into its Image's sprite. The
/// features live on the Image's own material (as the Gabor shader's inputs); the pixels are redrawn in the frame
/// after a feature or the size changes.
/// </summary>
[RequireComponent(typeof(Image))]
public class Gabor : VisualStimulus
{
    // Standard deviation of the Gaussian envelope, as a share of the patch's width and height.
    private const double EnvelopeSigma = 1.0 / 6.0;
    /// <summary>
    /// Caps each side at 512 pixels, since every pixel is computed on the CPU at each redraw; 512 ×
    /// 512 is 262,144 pixels.
    /// </summary>
    private const int MaxTextureSize = 512;

    private Texture2D texture;
    private bool dirty;

    public override float Contrast
    {
        get { return GetFeature(MaterialKeys.Contrast); }
        set { SetFeature(MaterialKeys.Contrast, value); }
    }

    /// <summary>The probability that a pixel of the patch shows the Gabor rather than mean grey.</summary>
    public override float Dither
    {
        get { return GetFeature(MaterialKeys.Dither); }
        set { SetFeature(MaterialKeys.Dither, value); }
    }

    /// <summary>Orientation in units of π: 0 gives horizontal bars, 0.5 vertical bars, turning clockwise.</summary>
    public override float Orientation
    {
        get { return GetFeature(MaterialKeys.Orientation); }
        set { SetFeature(MaterialKeys.Orientation, value); }
    }

    /// <summary>Phase in cycles: 0 puts a zero crossing at the centre, 0.25 a light peak, 0.75 a dark one.</summary>
    public override float Offset
    {
        get { return GetFeature(MaterialKeys.Offset); }
        set { SetFeature(MaterialKeys.Offset, value); }
    }

    /// <summary>Cycles across the width of the patch.</summary>
    public override float SpatialFrequency
    {
        get { return GetFeature(MaterialKeys.SpatialFrequency); }
        set { SetFeature(MaterialKeys.SpatialFrequency, value); }
    }

    public override void SetFeatures(float dither, float contrast, float orientation, float offset, float spatialFrequency)
    {
        // A new set of features draws a new sample of the dithered pixels.
        SetFeature(MaterialKeys.DitherSeed, UnityEngine.Random.value);
        base.SetFeatures(dither, contrast, orientation, offset, spatialFrequency);
    }

    protected override void Awake()
    {
        base.Awake();

        // Features are per patch: the material shared with the template is copied.
        Material material = Instantiate(Image.material);
        material.name = "Gabor";
        Image.material = material;
        dirty = true;
    }

    private void Update()
    {
        Vector2Int size = TextureSize();
        // Redraws at most once per frame, however many features changed, and also when the rect's
        // size changes.
        if (dirty || texture == null || texture.width != size.x || texture.height != size.y)
        {
            Redraw(size);
            dirty = false;
        }
    }

    private float GetFeature(string key)
    {
        return Image.material.GetFloat(key);
    }

    private void SetFeature(string key, float value)
    {
        Image.material.SetFloat(key, value);
        dirty = true;
    }

    private Vector2Int TextureSize()
    {
        Rect rect = RectTransform.rect;
        // Rounded and clamped to 1–512, so a collapsed rect still gives a valid texture. For
        // example, 700.4 × 0 becomes 512 × 1.
        int width = Mathf.Clamp(Mathf.RoundToInt(rect.width), 1, MaxTextureSize);
        int height = Mathf.Clamp(Mathf.RoundToInt(rect.height), 1, MaxTextureSize);
        return new Vector2Int(width, height);
    }

    private void Redraw(Vector2Int size)
    {
        if (texture == null || texture.width != size.x || texture.height != size.y)
        {
            // Unity objects aren't freed by garbage collection alone, so the old sprite and
            // texture are destroyed before they are replaced.
            if (texture != null)
            {
                Destroy(Image.sprite);
                Destroy(texture);
            }
            texture = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false);
            texture.name = "Gabor";
            Image.sprite = Sprite.Create(texture, new Rect(0f, 0f, size.x, size.y), new Vector2(0.5f, 0.5f));
        }

        float contrast = Contrast;
        float dither = Dither;
        double angle = Math.PI * Orientation;
        double sin = Math.Sin(angle);
        double cos = Math.Cos(angle);
        double offset = Offset;
        double spatialFrequency = SpatialFrequency;
        // Scales the seed in [0, 1] to 24 bits: 0.5 gives 8388608.
        uint seed = (uint)(GetFeature(MaterialKeys.DitherSeed) * 16777216f);

        Color[] pixels = new Color[size.x * size.y];
        for (int y = 0; y < size.y; y++)
        {
            // Pixel centres are mapped to −0.5…0.5. On a 4-pixel row, u is −0.375, −0.125, 0.125
            // and 0.375.
            double v = (y + 0.5) / size.y - 0.5;
            for (int x = 0; x < size.x; x++)
            {
                double u = (x + 0.5) / size.x - 0.5;
                float luminance = 0.5f;
                // A dither of 1 or more skips the hash and draws every pixel. A dither of 0 or
                // less draws none, since samples are never below 0.
                if (dither >= 1f || DitherSample(x, y, seed) < dither)
                {
                    // At orientation 0, sin is 0 and cos is 1, so the grating varies with v alone,
                    // giving horizontal bars.
                    double grating = Math.Sin(2.0 * Math.PI * (spatialFrequency * (u * sin + v * cos) + offset));
                    // With σ = 1/6, the envelope at the middle of an edge (r = 0.5 = 3σ) has
                    // fallen to exp(−4.5) ≈ 0.011.
                    double envelope = Math.Exp(-(u * u + v * v) / (2.0 * EnvelopeSigma * EnvelopeSigma));
                    // With contrast up to 1 the value already stays in [0, 1]; a higher contrast
                    // is clipped here.
                    luminance = (float)Math.Max(0.0, Math.Min(1.0, 0.5 + 0.5 * contrast * envelope * grating));
                }
                // SetPixels starts at the bottom-left, so y = 0 is the bottom row.
                pixels[y * size.x + x] = new Color(luminance, luminance, luminance, 1f);
            }
        }
        texture.SetPixels(pixels);
        // Apply uploads the pixels to the GPU; without it the new pixels wouldn't show.
        texture.Apply();
    }

    // A value in [0, 1) fixed by the pixel and the dither seed (a hash, so that a redraw keeps the same pixels drawn).
    private static float DitherSample(int x, int y, uint seed)
    {
        // Mixes the pixel and the seed so that the same seed always selects the same pixels.
        uint h = (uint)x * 0x8DA6B343u ^ (uint)y * 0xD8163841u ^ seed * 0xCB1AB31Fu;
        h ^= h >> 16;
        h *= 0x7FEB352Du;
        h ^= h >> 15;
        h *= 0x846CA68Bu;
        h ^= h >> 16;
        // The top 24 bits over 2^24 give a float in [0, 1): at most 16777215 / 16777216, which is
        // exactly representable.
        return (h >> 8) / 16777216f;
    }
}
