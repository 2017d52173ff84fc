/// <summary>
/// The plots the visualization screen draws of an interval; <c>count</c> ends the list.
/// </summary>
public enum PlotType
{
    word,
    /// <summary>
    /// Keep count last: the plot dropdown adds one option per value below it.
    /// </summary>
    count
}

public static class PlotTypeExtensions
{
    public static string ToDisplayName(this PlotType plotType)
    {
        switch (plotType)
        {
            case PlotType.word: return "Waveform";
            // Reached by count or any value without a name here.
            default: throw new System.ArgumentException($"Unexpected PlotType: {plotType}", nameof(plotType));
        }
    }
}
