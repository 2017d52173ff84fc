using System;

namespace RALNOFEN.Scripting
{
    /// <summary>Script text that is not valid, with the 1-based line and column where the fault was found.</summary>
    public class ScriptParsingException : Exception
    {
        public readonly int line;
        public readonly int column;

        public ScriptParsingException(int line, int column, string message)
            : base(message)
        {
            this.line = line;
            this.column = column;
        }
    }
}
