/*
 * Gives each audio channel a display name. The three defined channels get fixed words, and any
 * other value falls back to its enum name.
 */
namespace RALNOFEN.Audio
{
    public static class AudioChannelExtensions
    {
        public static string ToPresentationName(this AudioChannel channel)
        {
            switch (channel)
            {
                case AudioChannel.Left: return "Left";
                case AudioChannel.Right: return "Right";
                case AudioChannel.Both: return "Both";
                default: return channel.ToString();
            }
        }
    }
}
