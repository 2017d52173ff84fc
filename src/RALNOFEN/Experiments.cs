namespace RALNOFEN
{
    /// <summary>
    /// The app's experiment definitions. STMTask imports STMBlocks with `using static` and calls none of its
    /// members, so none are written.
    /// </summary>
    public static class Experiments
    {
        public static class STMBlocks
        {
        }
    }
}
