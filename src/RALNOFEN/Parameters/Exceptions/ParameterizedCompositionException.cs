using System;

namespace RALNOFEN.Parameters.Exceptions
{
    /// <summary>
    /// A parameter tree cannot be put together as configured; <see cref="path"/> is the group at fault.
    /// </summary>
    public class ParameterizedCompositionException : Exception
    {
        public readonly string path;

        public ParameterizedCompositionException(string message, string path)
            : base(message)
        {
            this.path = path;
        }
    }
}
