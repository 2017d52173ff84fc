namespace RALNOFEN.Study
{
    /// <summary>The outcome of loading a user's protocol or of running its next element.</summary>
    public enum ProtocolStatus
    {
        Uninitialized,
        InvalidProtocol,
        Ok,
        Finished,
        SessionFinished,
        SessionElementLimitExceeded
    }
}
