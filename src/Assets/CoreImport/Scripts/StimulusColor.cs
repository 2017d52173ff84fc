/// <summary>
/// StimulusColor specifies the colors for various objects
/// </summary>
public enum StimulusColor
{
    Red,
    Blue,
    Green,
    Yellow,
    Purple,
    LightBlue,
    Brown,
    White,
    Gray,
    /// <summary>
    /// Red is 0 and the default; MAX equals 9.
    /// </summary>
    MAX
}
