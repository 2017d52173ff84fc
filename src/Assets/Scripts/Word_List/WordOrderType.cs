namespace ACT.WordList
{
    /// <summary>
    /// Standard is 0 and the default; MAX equals 6.
    /// </summary>
    public enum RecognitionWordOrderType
    {
        Standard,                       // Corresponds to the standard trial.
        RandomWithinGroups,             // Randomizes words within groups.
        RandomGroupOrder,               // Randomizes group order.
        RandomGroupOrderAndWithinGroups,// Randomizes words AND group order.
        RandomFull,                     // Randomizes all words.
        Custom,                         // Use user input order.
        MAX
    }

    /// <summary>
    /// Trial1 is 0 and the default; MAX equals 5.
    /// </summary>
    public enum WordOrderType
    {
        Trial1,
        Trial2,
        Trial3,
        Random,
        Custom,
        MAX
    }
}
