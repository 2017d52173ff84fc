/*
 * Three Corsi task variants, with MAX valued 3 after them.
 */
namespace Cognitive.CorsiBlocks
{
    public enum CorsiTask
    {
        SimpleCorsi,
        ComplexCorsi,
        SequencingCorsi,
        MAX
    }
}
