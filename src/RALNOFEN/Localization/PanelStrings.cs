namespace RALNOFEN.Localization
{
    /// <summary>
    /// The panels' shared strings. Named by ReadingSpeedTaskEngine's alias, which uses none of them.
    /// </summary>
    public static class PanelStrings
    {
    }
}
