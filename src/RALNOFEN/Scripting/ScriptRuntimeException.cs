using System;

namespace RALNOFEN.Scripting
{
    /// <summary>A fault while a parsed script runs (division by zero, an unset battery variable, ...).</summary>
    public class ScriptRuntimeException : Exception
    {
        public ScriptRuntimeException(string message)
            : base(message)
        {
        }
    }
}
