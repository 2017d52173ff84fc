// Stand-in for LightJson.Serialization.JsonReader (LightJson library): parses JSON text into JsonValues.
// The parsing itself is System.Text.Json's JsonDocument; the result is converted to LightJson values.
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace LightJson.Serialization
{
    public static class JsonReader
    {
        // Strict JSON as LightJson reads it (no comments or trailing commas), nested deeper than the default 64.
        private static readonly JsonDocumentOptions Options = new JsonDocumentOptions { MaxDepth = 512 };

        public static JsonValue Parse(string source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // A byte-order mark left by Encoding.GetString is not part of the JSON text.
            source = source.TrimStart('\uFEFF');
            try
            {
                using (JsonDocument document = JsonDocument.Parse(source, Options))
                {
                    return Convert(document.RootElement);
                }
            }
            catch (JsonException e)
            {
                throw new JsonParseException(e.Message, e);
            }
        }

        public static JsonValue Parse(TextReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            return Parse(reader.ReadToEnd());
        }

        private static JsonValue Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        if (obj.ContainsKey(property.Name))
                        {
                            throw new JsonParseException("The object has the key \"" + property.Name + "\" twice.", null);
                        }
                        obj.Add(property.Name, Convert(property.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    var array = new JsonArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Add(Convert(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return double.Parse(element.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture);
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return JsonValue.Null;
            }
        }
    }
}
