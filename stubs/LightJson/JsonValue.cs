// Stand-in for LightJson.JsonValue (LightJson library): an immutable JSON value (null, boolean, number,
// string, object or array) with the library's conversions in and out.
using System;
using System.Globalization;
using LightJson.Serialization;

namespace LightJson
{
    public struct JsonValue
    {
        public static readonly JsonValue Null = default(JsonValue);

        private readonly JsonValueType type;
        private readonly double value;
        private readonly object reference;

        public JsonValue(bool? value)
        {
            type = value.HasValue ? JsonValueType.Boolean : JsonValueType.Null;
            this.value = value == true ? 1 : 0;
            reference = null;
        }

        public JsonValue(double? value)
        {
            type = value.HasValue ? JsonValueType.Number : JsonValueType.Null;
            this.value = value ?? 0;
            reference = null;
        }

        public JsonValue(string value)
        {
            type = value != null ? JsonValueType.String : JsonValueType.Null;
            this.value = 0;
            reference = value;
        }

        public JsonValue(JsonObject value)
        {
            type = value != null ? JsonValueType.Object : JsonValueType.Null;
            this.value = 0;
            reference = value;
        }

        public JsonValue(JsonArray value)
        {
            type = value != null ? JsonValueType.Array : JsonValueType.Null;
            this.value = 0;
            reference = value;
        }

        public JsonValueType Type
        {
            get { return type; }
        }

        public bool IsNull
        {
            get { return type == JsonValueType.Null; }
        }

        // A number that an int holds exactly.
        public bool IsInteger
        {
            get
            {
                return type == JsonValueType.Number && value >= int.MinValue && value <= int.MaxValue
                    && unchecked((int)value) == value;
            }
        }

        public bool IsJsonArray
        {
            get { return type == JsonValueType.Array; }
        }

        public bool AsBoolean
        {
            get
            {
                switch (type)
                {
                    case JsonValueType.Boolean:
                        return value == 1;
                    case JsonValueType.Number:
                        return value != 0;
                    case JsonValueType.String:
                        return (string)reference != "";
                    case JsonValueType.Object:
                    case JsonValueType.Array:
                        return true;
                    default:
                        return false;
                }
            }
        }

        // Truncates toward zero and clamps to the int range.
        public int AsInteger
        {
            get
            {
                double number = AsNumber;
                if (double.IsNaN(number))
                {
                    return 0;
                }
                if (number >= int.MaxValue)
                {
                    return int.MaxValue;
                }
                if (number <= int.MinValue)
                {
                    return int.MinValue;
                }
                return (int)number;
            }
        }

        // Booleans give 1 or 0, numeric strings their number, anything else 0.
        public double AsNumber
        {
            get
            {
                switch (type)
                {
                    case JsonValueType.Boolean:
                        return value == 1 ? 1 : 0;
                    case JsonValueType.Number:
                        return value;
                    case JsonValueType.String:
                        double number;
                        return double.TryParse((string)reference, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                            ? number
                            : 0;
                    default:
                        return 0;
                }
            }
        }

        // Numbers and booleans as their text; null for null, objects and arrays.
        public string AsString
        {
            get
            {
                switch (type)
                {
                    case JsonValueType.Boolean:
                        return value == 1 ? "true" : "false";
                    case JsonValueType.Number:
                        return value.ToString(CultureInfo.InvariantCulture);
                    case JsonValueType.String:
                        return (string)reference;
                    default:
                        return null;
                }
            }
        }

        public JsonObject AsJsonObject
        {
            get { return reference as JsonObject; }
        }

        public JsonArray AsJsonArray
        {
            get { return reference as JsonArray; }
        }

        public JsonValue this[string key]
        {
            get
            {
                return ObjectOrThrow()[key];
            }
            set
            {
                ObjectOrThrow()[key] = value;
            }
        }

        public JsonValue this[int index]
        {
            get
            {
                return ArrayOrThrow()[index];
            }
            set
            {
                ArrayOrThrow()[index] = value;
            }
        }

        public static JsonValue Parse(string text)
        {
            return JsonReader.Parse(text);
        }

        public static implicit operator JsonValue(bool? value)
        {
            return new JsonValue(value);
        }

        public static implicit operator JsonValue(double? value)
        {
            return new JsonValue(value);
        }

        public static implicit operator JsonValue(string value)
        {
            return new JsonValue(value);
        }

        public static implicit operator JsonValue(JsonObject value)
        {
            return new JsonValue(value);
        }

        public static implicit operator JsonValue(JsonArray value)
        {
            return new JsonValue(value);
        }

        public static implicit operator int(JsonValue jsonValue)
        {
            return jsonValue.IsInteger ? (int)jsonValue.value : 0;
        }

        public static implicit operator double(JsonValue jsonValue)
        {
            return jsonValue.type == JsonValueType.Number ? jsonValue.value : double.NaN;
        }

        public static implicit operator string(JsonValue jsonValue)
        {
            return jsonValue.reference as string;
        }

        public static implicit operator JsonObject(JsonValue jsonValue)
        {
            return jsonValue.reference as JsonObject;
        }

        public static implicit operator JsonArray(JsonValue jsonValue)
        {
            return jsonValue.reference as JsonArray;
        }

        public static bool operator ==(JsonValue a, JsonValue b)
        {
            return a.type == b.type && a.value == b.value && Equals(a.reference, b.reference);
        }

        public static bool operator !=(JsonValue a, JsonValue b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return IsNull;
            }
            return obj is JsonValue other && this == other;
        }

        public override int GetHashCode()
        {
            return IsNull ? 0 : value.GetHashCode() ^ (reference != null ? reference.GetHashCode() : 0);
        }

        // The value as compact JSON text (a string comes back quoted).
        public override string ToString()
        {
            return JsonWriter.Serialize(this);
        }

        private JsonObject ObjectOrThrow()
        {
            if (type != JsonValueType.Object)
            {
                throw new InvalidOperationException("This value does not represent a JsonObject.");
            }
            return (JsonObject)reference;
        }

        private JsonArray ArrayOrThrow()
        {
            if (type != JsonValueType.Array)
            {
                throw new InvalidOperationException("This value does not represent a JsonArray.");
            }
            return (JsonArray)reference;
        }
    }
}
