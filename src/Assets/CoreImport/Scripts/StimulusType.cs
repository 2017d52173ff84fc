/// <summary>
/// StimulusType specifies which object is being referred to.
/// </summary>
public enum StimulusType
{
    NonTarget,
    Target,
    Lure,
    MAX, // the n-back list generator draws the types before MAX; LessThanN marks the trials before the n-th
    /// <summary>
    /// LessThanN is 4, above MAX (3), so any 0..MAX-1 range skips it.
    /// </summary>
    LessThanN
}
