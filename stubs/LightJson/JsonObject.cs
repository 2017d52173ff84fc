// Stand-in for LightJson.JsonObject (LightJson library): an unordered-by-contract set of named JSON values,
// kept in a Dictionary as the library does (enumeration follows insertion order until a key is removed).
using System.Collections;
using System.Collections.Generic;
using LightJson.Serialization;

namespace LightJson
{
    public sealed class JsonObject : IEnumerable<KeyValuePair<string, JsonValue>>
    {
        private readonly Dictionary<string, JsonValue> properties = new Dictionary<string, JsonValue>();

        public int Count
        {
            get { return properties.Count; }
        }

        // A missing key reads as JsonValue.Null.
        public JsonValue this[string key]
        {
            get
            {
                JsonValue value;
                return properties.TryGetValue(key, out value) ? value : JsonValue.Null;
            }
            set
            {
                properties[key] = value;
            }
        }

        // Throws ArgumentException when the key is already there.
        public JsonObject Add(string key, JsonValue value)
        {
            properties.Add(key, value);
            return this;
        }

        public bool Remove(string key)
        {
            return properties.Remove(key);
        }

        public bool ContainsKey(string key)
        {
            return properties.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            return properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public string ToString(bool pretty)
        {
            return JsonWriter.Serialize(this, pretty);
        }
    }
}
