/*
 * Practice and sequence stages in forward and reverse order; MAX equals 4.
 */
namespace Cognitive.CorsiBlocks
{
    public enum CorsiStage
    {
        ForwardPractice,    // Like Forward Sequence
        ForwardSequence,
        ReversePractice,
        ReverseSequence,
        MAX
    }
}
