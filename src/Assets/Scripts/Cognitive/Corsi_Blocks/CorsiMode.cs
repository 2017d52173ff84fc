namespace Cognitive.CorsiBlocks
{
    public enum CorsiMode
    {
        Full,               // Standard mode, travels through all stimuli
        Basic,              // Skips most practice stimuli
        BasicBackwards,     // Like basic but backwards (primarily just granted backward span)
        /// <summary>
        /// Full is 0 and the default mode; MAX equals 3.
        /// </summary>
        MAX
    }
}
