/*
 * The output channel a sound targets: left, right or both.
 */
namespace RALNOFEN.Audio
{
    public enum AudioChannel
    {
        Left = 0,
        Right,
        Both
    }
}
