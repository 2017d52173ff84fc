/// <summary>
/// Types of contour interaction. Should be exhaustive for all possibilities.
/// Order is the same as the NBack contour script.
/// 
/// Used by stimulus presenter.
/// </summary>
public enum ContourInteraction
{
    /// <summary>
    /// Values are positional from TimedOut = 0; inserting a member shifts every later value and
    /// MAX.
    /// </summary>
    TimedOut,       // The user didn't touch the stimulus within the allotted time.
    Target,         // The target shape selected by the user.
    Distractor,     // A distractor shape selected by the user.
    Field,          // The user touched the background field, rather than a target or distractor shape.
    MAX
}
