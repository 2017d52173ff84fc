/// <summary>
/// StimulusImage specifies the images for various objects.
/// </summary>
public enum StimulusImage
{
    Image1,
    Image2,
    Image3,
    Image4,
    Image5,
    Image6,
    Image7,
    Image8,
    /// <summary>
    /// Blank counts as an image below MAX, which is 9.
    /// </summary>
    Blank,
    MAX
}
