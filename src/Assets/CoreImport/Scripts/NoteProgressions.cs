/// <summary>
/// Types of note progression.
/// </summary>
public enum NoteProgression {
    Chromatic,
    Scale,
    Arpeggio,
    /// <summary>
    /// Chromatic is 0 and the default; MAX equals 3.
    /// </summary>
    MAX
}
