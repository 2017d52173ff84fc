using System.Collections.Generic;

namespace Study
{
    /// <summary>A study session: the elements run in it, in order, and the password that starts it (empty: none).</summary>
    public class Session
    {
        public List<SessionElementReference> sessionElements;
        public string password;

        public string GetPassword()
        {
            return password;
        }
    }
}
