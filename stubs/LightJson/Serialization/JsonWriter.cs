// Stand-in for LightJson.Serialization.JsonWriter (LightJson library): writes a JsonValue as JSON text.
// Numbers use the shortest round-trip invariant form (3.0 -> "3"); NaN and infinities cannot be written.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LightJson.Serialization
{
    public static class JsonWriter
    {
        public static string Serialize(JsonValue value)
        {
            return Serialize(value, false);
        }

        // Pretty output puts each member on its own line, indented by a tab a level.
        internal static string Serialize(JsonValue value, bool pretty)
        {
            var builder = new StringBuilder();
            Write(builder, value, pretty, 0);
            return builder.ToString();
        }

        /// <summary>
        /// A container that holds itself recurses here until the stack overflows; LightJson's
        /// writer instead tracks the collections it is writing and throws a
        /// JsonSerializationException for a circular reference.
        /// </summary>
        private static void Write(StringBuilder builder, JsonValue value, bool pretty, int depth)
        {
            switch (value.Type)
            {
                case JsonValueType.Boolean:
                    builder.Append(value.AsBoolean ? "true" : "false");
                    break;
                case JsonValueType.Number:
                    double number = value.AsNumber;
                    if (double.IsNaN(number) || double.IsInfinity(number))
                    {
                        throw new JsonSerializationException("The value " + number + " is not a valid JSON number.");
                    }
                    builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case JsonValueType.String:
                    WriteString(builder, value.AsString);
                    break;
                case JsonValueType.Object:
                    WriteObject(builder, value.AsJsonObject, pretty, depth);
                    break;
                case JsonValueType.Array:
                    WriteArray(builder, value.AsJsonArray, pretty, depth);
                    break;
                default:
                    builder.Append("null");
                    break;
            }
        }

        private static void WriteObject(StringBuilder builder, JsonObject obj, bool pretty, int depth)
        {
            builder.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JsonValue> pair in obj)
            {
                NextItem(builder, ref first, pretty, depth + 1);
                WriteString(builder, pair.Key);
                builder.Append(pretty ? ": " : ":");
                Write(builder, pair.Value, pretty, depth + 1);
            }
            EndContainer(builder, first, pretty, depth);
            builder.Append('}');
        }

        private static void WriteArray(StringBuilder builder, JsonArray array, bool pretty, int depth)
        {
            builder.Append('[');
            bool first = true;
            foreach (JsonValue item in array)
            {
                NextItem(builder, ref first, pretty, depth + 1);
                Write(builder, item, pretty, depth + 1);
            }
            EndContainer(builder, first, pretty, depth);
            builder.Append(']');
        }

        private static void NextItem(StringBuilder builder, ref bool first, bool pretty, int depth)
        {
            if (!first)
            {
                builder.Append(',');
            }
            first = false;
            if (pretty)
            {
                builder.Append('\n').Append('\t', depth);
            }
        }

        private static void EndContainer(StringBuilder builder, bool empty, bool pretty, int depth)
        {
            if (pretty && !empty)
            {
                builder.Append('\n').Append('\t', depth);
            }
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"':
                        builder.Append("\\\"");
                        break;
                    case '\\':
                        builder.Append("\\\\");
                        break;
                    case '\b':
                        builder.Append("\\b");
                        break;
                    case '\f':
                        builder.Append("\\f");
                        break;
                    case '\n':
                        builder.Append("\\n");
                        break;
                    case '\r':
                        builder.Append("\\r");
                        break;
                    case '\t':
                        builder.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
