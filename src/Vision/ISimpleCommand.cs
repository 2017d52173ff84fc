/*
 * Command with Initialize and a TryExecute that reports success as a bool.
 */
namespace Vision
{
    public interface ISimpleCommand
    {
        void Initialize();
        bool TryExecute();
    }
}
