namespace RALNOFEN.Parameters
{
    /// <summary>
    /// How the editor shows a choice's title.
    /// </summary>
    public enum ChoiceRenderingModifier
    {
        Default = 0,
        Normal,
        None,
        Plural,
        Controlled
    }
}
