using System;

namespace RALNOFEN.Parameters.Exceptions
{
    /// <summary>
    /// A script variable is used with a type other than the one it already has.
    /// </summary>
    public class KeyMismatchException : Exception
    {
        public readonly string keyName;
        public readonly string keyPath;

        public KeyMismatchException(string keyName, string keyPath, Type keyType, Type existingType, string message)
            : base(message)
        {
            this.keyName = keyName;
            this.keyPath = keyPath;
        }
    }
}
