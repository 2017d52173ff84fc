/*
 * Receives integer progress values through SetValue.
 */
namespace Vision
{
    public interface IProgressListener
    {
        void SetValue(int value);
    }
}
