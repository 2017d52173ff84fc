/// <summary>
/// StimulusType specifies which object is being referred to.
/// </summary>
public enum StimulusType
{
    NonTarget,
    Target,
    Lure,
    LessThanN,
    MAX
}
