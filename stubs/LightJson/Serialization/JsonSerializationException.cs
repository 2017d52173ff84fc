// Stand-in for LightJson.Serialization.JsonSerializationException (LightJson library): thrown when a value
// cannot be written as JSON (a NaN or infinite number).
using System;

namespace LightJson.Serialization
{
    public sealed class JsonSerializationException : Exception
    {
        public JsonSerializationException(string message)
            : base(message)
        {
        }
    }
}
