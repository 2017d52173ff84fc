namespace RALNOFEN.Localization
{
    /// <summary>
    /// Localization helpers. The task classes import its static members, but none of them calls one: the app shows its English texts as they are.
    /// </summary>
    public static class UILocalizer
    {
    }
}
