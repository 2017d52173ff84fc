/*
 * Regeneration choices None, Orientation and Contour are 0 to 2; MAX is 3.
 */
namespace Vision
{
    public enum ContourRegeneration : int
    {
        None = 0,
        Orientation = 1,
        Contour = 2,
        MAX
    }
}
