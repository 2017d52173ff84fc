// Stand-in for LightJson.Serialization.JsonParseException (LightJson library): thrown when text is not valid JSON.
using System;

namespace LightJson.Serialization
{
    public sealed class JsonParseException : Exception
    {
        public JsonParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
