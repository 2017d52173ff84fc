/// <summary>
/// Three interval display styles, with MAX valued 3 after them.
/// </summary>
public enum IntervalStyle
{
    Sterile,
    Cartoon,
    Stylish,
    MAX
}
