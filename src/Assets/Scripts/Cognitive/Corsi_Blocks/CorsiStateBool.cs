/*
 * SplitActive is the only flag, so MAX equals 1.
 */
namespace Cognitive.CorsiBlocks
{
    public enum CorsiStateBool
    {
        SplitActive,
        MAX
    }
}
