namespace RALNOFEN.Study
{
    /// <summary>
    /// The logged-in user's place in their study protocol: which session they are in, and which element of it.
    /// Tasks log these with their results.
    /// </summary>
    public static class ProtocolManager
    {
        public static int SessionNumber
        {
            get => global::Study.RALNOFENScience.SessionNumber;
            set => global::Study.RALNOFENScience.SessionNumber = value;
        }

        public static int ElementNumber { get; set; }

        /// <summary>Whether the current session has begun and not yet finished.</summary>
        public static bool SessionInProgress => ElementNumber > 0;
    }
}
