using UnityEngine;

/// <summary>
/// The display color of each StimulusColor, both ways.
/// </summary>
public static class StimulusColors
{
    private static readonly Color[] colors =
    {
        Color.red,
        Color.blue,
        Color.green,
        Color.yellow,
        new Color(0.5f, 0f, 0.5f),
        new Color(0.53f, 0.81f, 0.98f),
        new Color(0.6f, 0.4f, 0.2f),
        Color.white,
        Color.gray
    };

    public static Color GetStimulusColor(StimulusColor stimulusColor)
    {
        return colors[(int)stimulusColor];
    }

    /// <summary>The StimulusColor shown as this color, or MAX when none is.</summary>
    public static StimulusColor ToStimulusColor(Color color)
    {
        for (int i = 0; i < colors.Length; i++)
        {
            if (colors[i] == color)
            {
                return (StimulusColor)i;
            }
        }
        return StimulusColor.MAX;
    }
}
