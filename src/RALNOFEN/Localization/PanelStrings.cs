namespace RALNOFEN.Localization
{
    /// <summary>
    /// The panels' shared strings.
    /// </summary>
    public static class PanelStrings
    {
    }
}
