namespace Study
{
    /// <summary>A place in a protocol: the id of the session held there, and that session.</summary>
    public class ProtocolSession
    {
        public string id;
        public Session Session;
    }
}
