// Stand-in for LightJson.JsonArray (LightJson library), with the (IEnumerable<JsonValue>) constructor
// that the app's modified copy of the library had.
using System.Collections;
using System.Collections.Generic;
using LightJson.Serialization;

namespace LightJson
{
    public sealed class JsonArray : IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items;

        public JsonArray()
        {
            items = new List<JsonValue>();
        }

        public JsonArray(params JsonValue[] values)
        {
            items = new List<JsonValue>(values);
        }

        public JsonArray(IEnumerable<JsonValue> values)
        {
            items = new List<JsonValue>(values);
        }

        public int Count
        {
            get { return items.Count; }
        }

        // An index out of range reads as JsonValue.Null.
        public JsonValue this[int index]
        {
            get
            {
                return index >= 0 && index < items.Count ? items[index] : JsonValue.Null;
            }
            set
            {
                items[index] = value;
            }
        }

        public JsonArray Add(JsonValue value)
        {
            items.Add(value);
            return this;
        }

        public JsonArray Clear()
        {
            items.Clear();
            return this;
        }

        public IEnumerator<JsonValue> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return JsonWriter.Serialize(this);
        }
    }
}
