/*
 * Keeps the battery's variables in two dictionaries keyed by name, one for each variable's
 * declared type and one for its value, plus a list of names in first-declaration order. Every
 * write passes the value through ScriptValues.ConvertTo with the declared type, and every read
 * converts it again to the type the caller asks for. Looking up an undeclared name throws
 * ScriptRuntimeException; VariableExists is the only lookup that does not throw, so callers use it
 * to test first. Serialize writes the values as one JSON object in declaration order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LightJson;

namespace RALNOFEN.Scripting
{
    /// <summary>
    /// The battery's variables, carried from stage to stage: scripts declare and read them, property groups
    /// write their outputs into them and read their keyed inputs from them.
    /// </summary>
    public class GlobalRuntimeContext
    {
        private readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// Names in the order they were first declared; only Serialize reads this list, so the JSON
        /// keys keep that order.
        /// </summary>
        private readonly List<string> order = new List<string>();

        public bool VariableExists(string key)
        {
            return types.ContainsKey(key);
        }

        public Type GetVariableType(string key)
        {
            if (!types.TryGetValue(key, out Type type))
            {
                throw new ScriptRuntimeException($"Battery variable \"{key}\" has not been set");
            }
            return type;
        }

        /// <summary>Creates the variable, or replaces the type and value of one that already exists.</summary>
        public void DeclareVariable(string key, Type valueType, object value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("A battery variable needs a name", nameof(key));
            }

            // A redeclaration keeps the name's first position in the order, while its type and
            // value are replaced.
            if (!types.ContainsKey(key))
            {
                order.Add(key);
            }
            types[key] = valueType;
            values[key] = ScriptValues.ConvertTo(value, valueType, key);
        }

        public T GetExistingValue<T>(string key)
        {
            if (!values.TryGetValue(key, out object value))
            {
                throw new ScriptRuntimeException($"Battery variable \"{key}\" has not been set");
            }
            // The stored value goes through ConvertTo again for T before the cast, so reading with
            // a T other than the declared type depends on what ConvertTo accepts.
            return (T)ScriptValues.ConvertTo(value, typeof(T), key);
        }

        /// <summary>Sets an existing variable, converting the value to the variable's type.</summary>
        public void SetExistingValue(string key, object value)
        {
            if (!types.TryGetValue(key, out Type type))
            {
                throw new ScriptRuntimeException($"Battery variable \"{key}\" has not been set");
            }
            // The declared type stays as it is; only the value changes.
            values[key] = ScriptValues.ConvertTo(value, type, key);
        }

        public JsonObject Serialize()
        {
            var result = new JsonObject();
            foreach (string key in order)
            {
                result.Add(key, ToJson(values[key]));
            }
            return result;
        }

        private static JsonValue ToJson(object value)
        {
            switch (value)
            {
                case null:
                    return JsonValue.Null;
                case bool b:
                    return b;
                case int i:
                    return i;
                case double d:
                    return d;
                // string has to be matched before IEnumerable, because a string is also an
                // enumerable of chars and would otherwise become an array.
                case string s:
                    return s;
                // Other formattable values, such as a float or a long, become invariant-culture
                // strings rather than JSON numbers.
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                // Collections become JSON arrays, and each element is converted by the same rules.
                case System.Collections.IEnumerable items:
                    var array = new JsonArray();
                    foreach (object item in items)
                    {
                        array.Add(ToJson(item));
                    }
                    return array;
                default:
                    return value.ToString();
            }
        }
    }
}
