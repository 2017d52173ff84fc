/*
 * None through SpatialJitter are 0 to 2; Count is 3 and MAX is 4.
 */
namespace Vision
{
    public enum ContourAdaptiveParameter : int
    {
        None = 0,
        OrientationJitter = 1,
        SpatialJitter = 2,
        Count,
        MAX
    }
}
