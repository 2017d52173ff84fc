/*
 * Staircase algorithm kinds after Unspecified (0); MAX implicitly equals 4.
 */
namespace Vision
{
    public enum AlgorithmType : int
    {
        Unspecified = 0,
        SimpleLinearStaircase = 1,
        LayeredLinearStaircase = 2,
        LogStaircase = 3,
        MAX
    }
}
