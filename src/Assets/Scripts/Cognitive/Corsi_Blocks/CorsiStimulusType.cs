/*
 * Four stimulus sets for the Corsi task; MAX equals 4.
 */
namespace Cognitive.CorsiBlocks
{
    public enum CorsiStimulusType
    {
        Blocks,
        Gophers,
        DogsAndMonkeys,
        DogsAndGophers,
        MAX
    }
}
