using System;

namespace RALNOFEN.Parameters.Exceptions
{
    /// <summary>
    /// A key that must name a script variable was left blank.
    /// </summary>
    public class KeyEmptyException : Exception
    {
        public readonly string keyPath;

        public KeyEmptyException(string keyPath, string message)
            : base(message)
        {
            this.keyPath = keyPath;
        }
    }
}
