namespace RALNOFEN
{
    /// <summary>
    /// The app's experiment definitions.
    /// </summary>
    public static class Experiments
    {
        public static class STMBlocks
        {
        }
    }
}
