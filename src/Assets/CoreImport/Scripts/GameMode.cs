/// <summary>
/// Game modes starting with None; MAX's value, 7, counts the members before it.
/// </summary>
public enum GameMode
{
    None,
    Span,
    NBack,
    JalveMex,
    NBackSkinned,
    MovieBreak,
    AudioBreak,
    MAX
}
