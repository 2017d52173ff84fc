using System.Collections.Generic;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Collects the script variables of a battery while its stages are checked from last to first:
    /// the keys read that no earlier stage writes (<see cref="unsatisfiedVariables"/>) and the type each key has.
    /// </summary>
    public class InputRectificationContainer
    {
        public readonly List<string> unsatisfiedVariables = new List<string>();
        public readonly Dictionary<string, KeyInfo> typeMapping = new Dictionary<string, KeyInfo>();
    }
}
