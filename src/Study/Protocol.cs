using System.Collections.Generic;

namespace Study
{
    /// <summary>A study protocol: the sessions a user goes through, in order (a session may come more than once).</summary>
    public class Protocol
    {
        public List<ProtocolSession> sessions;
    }
}
